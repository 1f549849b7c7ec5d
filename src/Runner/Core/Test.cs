/*
 * Describes one discovered test. It holds the test's name, target, variant and platform, its CPU
 * details, its namespace paths, the paths of its ghost and simulator executables, their timeouts,
 * its test cases and expectations, and the runners that execute it.
 */
using System;
using BelreNor;
using BelreNor.Parsers;
using Runner.Core.PlatformRunners;
using SystemWrapper.IO;

namespace Runner.Core
{
	public class Test
	{
		#region Properties

		public string Name { get; set; }
		public string Target { get; set; }
		public string Variant { get; set; }
		public string Platform { get; set; }

		public string NativeCPU { get; set; }
		public string NativeCPUMake { get; set; }
		public int NativeCPUFreq { get; set; }
		
		public string TestFullName { get; set; }
		public string TestFileGhostFullName { get; set; }
		public string TestFileSimulatorFullName { get; set; }
        public string NameSpace { get; set; }
		public string RelativeNameSpace { get; set; }

		public int GhostTimeoutPeriod { get; set; }
		public int SimulatorTimeoutPeriod { get; set; }

		/// <summary>
		/// Backslash is the separator that TestFinder uses to build and split every namespace
		/// string.
		/// </summary>
		public static char NameSpaceSeperator
		{
			get { return '\\'; }
		}

		public string[] TestCases { get; set; }
		public TestCaseExpectation[] Expectations { get; set; }

		public IPlatformRunner GhostRunner { get; set; }
		public ISimulatorRunner SimulatorRunner { get; set; }
		public Object SimulatorOptions { get; set; }

		#endregion

		/// <summary>
		/// Starts TestCases and Expectations as empty arrays so a new instance can be iterated
		/// without null checks.
		/// </summary>
		public Test()
		{
			TestCases = new string[0];
			Expectations = new TestCaseExpectation[0];
		}
	}
}
