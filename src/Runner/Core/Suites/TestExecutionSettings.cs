/*
 * Per-run options; RunOnSimulator decides whether the suite runner loads and unloads simulator
 * tools.
 */
namespace Runner.Core.Suites
{
    public class TestExecutionSettings
    {
        public bool RunOnGhost { get; set; }
        public bool RunOnSimulator { get; set; }
        public bool CreateXMLReport { get; set; }
        public string XMLReportFileName { get; set; }
    }
}
