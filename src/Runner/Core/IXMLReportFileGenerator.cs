using Runner.Core.Suites;

namespace Runner.Core
{
    /// <summary>
    /// Writes a suite report to the XML report file the settings name.
    /// </summary>
    public interface IXMLReportFileGenerator
    {
        void CreateXMLFile(TestSuiteReport report, TestExecutionSettings settings, TestSuite suite);
    }
}
