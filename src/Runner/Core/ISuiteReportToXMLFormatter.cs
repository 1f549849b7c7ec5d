using Runner.Core.Suites;

namespace Runner.Core
{
    /// <summary>
    /// Turns a suite report into the lines of an NUnit-style XML report.
    /// </summary>
    public interface ISuiteReportToXMLFormatter
    {
        string[] GenerateReport(TestSuite suite, TestSuiteReport suiteReport);
    }
}
