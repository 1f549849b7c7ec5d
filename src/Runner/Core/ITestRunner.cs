using System;
using Runner.Core.PlatformRunners;
using Runner.Core.Suites;
using Runner.Core.TestOutputParsers;

namespace Runner.Core
{
    /// <summary>
    /// Runs one test on the runners the settings ask for.
    /// </summary>
    public interface ITestRunner
    {
        CompositeTestReport RunTest(Test test, TestExecutionSettings settings);

        event EventHandler<ToolLogEventArgs> ToolTestFilePreRunEvent;
        event EventHandler<ToolLogEventArgs> ToolTestFilePostRunEvent;
        event EventHandler<ToolLogEventArgs> ToolLogEvent;
    }
}
