namespace Runner.Core.TestOutputParsers
{
    /// <summary>
    /// A greater value is a worse outcome; reports take the maximum.
    /// </summary>
    public enum TestCaseStatus
    {
        Unknown,
        Passed,
        Ignored,
        Timedout,
        Failed
    }
}
