namespace Runner.Core.TestOutputParsers
{
    /// <summary>
    /// How a runner's run of a test file ended.
    /// </summary>
    public enum ExecutionStatus
    {
        ExecutedProperly,
        Inconclusive,
        Timedout
    }
}
