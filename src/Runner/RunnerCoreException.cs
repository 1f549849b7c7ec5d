/*
 * Exception that carries only a message, passed to the base Exception.
 */
using System;
using System.Xml.Serialization;
using Runner.Core;
using Runner.Core.Suites;

namespace Runner
{
	public class RunnerCoreException : Exception
	{
		public RunnerCoreException(string message) : base(message)
		{}
	}
}
