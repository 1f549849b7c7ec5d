/*
 * Exception subclass whose only constructor passes its message string to the base Exception.
 */
using System;

namespace BelreNor
{
    public class ArtifactGenerationException : Exception
    {
        public ArtifactGenerationException(string message) : base(message)
        {
        }
    }
}
