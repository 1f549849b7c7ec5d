namespace Runner.Core.TestOutputParsers
{
    /// <summary>
    /// Reads a test's text output into a report; TryGetReport reads what a timed-out run left.
    /// </summary>
    public interface ITestOutputParser
    {
        TestReport GetReport(string TestExecutableName, string[] TestOutput);
        TestReport TryGetReport(string testExecutableName, string[] testOutput);
    }
}
