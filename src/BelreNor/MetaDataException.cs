/*
 * Exception subclass with a parameterless constructor and one that forwards a message to
 * Exception.
 */
using System;

namespace BelreNor
{
    public class MetaDataException : Exception
    {
        public MetaDataException()
        {
        }

        public MetaDataException(string message) : base(message)
        {
        }
    }
}
