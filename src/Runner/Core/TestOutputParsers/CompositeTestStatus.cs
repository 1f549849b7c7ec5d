namespace Runner.Core.TestOutputParsers
{
    /// <summary>
    /// A greater value is a worse outcome; reports take the maximum.
    /// </summary>
    public enum CompositeTestStatus
    {
        Unknown,
        Passed,
        Ignored,
        Inconclusive,
        Timedout,
        Failed
    }
}
