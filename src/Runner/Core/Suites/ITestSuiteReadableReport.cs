using Runner.Core.TestOutputParsers;

namespace Runner.Core.Suites
{
    /// <summary>
    /// The totals of a suite run, as the console summary reads them.
    /// </summary>
    public interface ITestSuiteReadableReport
    {
        CompositeTestReport[] Reports { get; }
        int TotalRuns { get; }
        int TotalFailed { get; }
        int TotalTimedout { get; }
        int TotalInconclusive { get; }
        int TotalIgnoredCases { get; }
        bool SuiteFailed { get; }
    }
}
