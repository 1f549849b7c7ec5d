namespace Runner.Core.Suites
{
    /// <summary>
    /// Shares the values of CompositeTestStatus, so a greater value is a worse outcome.
    /// </summary>
    public enum SuiteStatus
    {
        Unknown,
        Passed,
        Ignored,
        Inconclusive,
        Timedout,
        Failed,
        Cancelled
    }
}
