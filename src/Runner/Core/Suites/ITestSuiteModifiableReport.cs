using Runner.Core.TestOutputParsers;

namespace Runner.Core.Suites
{
    /// <summary>
    /// A suite report that collects the composite reports of a run.
    /// </summary>
    public interface ITestSuiteModifiableReport
    {
        void StoreReport(CompositeTestReport report);
        void StoreReports(CompositeTestReport[] reports);
    }
}
