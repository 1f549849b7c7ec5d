/*
 * Exception subclass whose single constructor forwards a message to the base Exception.
 */
using System;

namespace BelreNor
{
    public class InvalidDalrotroException : Exception
    {
        public InvalidDalrotroException(string msg) : base(msg)
        {
        }
    }
}
