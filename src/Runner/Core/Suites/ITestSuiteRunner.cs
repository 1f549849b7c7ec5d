/*
 * Links one suite run to the code that watches it. RunSuite returns the totals as a report with
 * getters only, while listeners follow suite and per-test progress, cancellation, simulator tool
 * loading and unloading, tool log lines and each test file's pre-run and post-run through events;
 * the tool events share ToolLogEventArgs with ITestRunner and ISimulatorRunner.
 */
using System;
using Runner.Core.PlatformRunners;

namespace Runner.Core.Suites
{
    /// <summary>
    /// Runs every test of a suite and raises progress and tool events on the way.
    /// </summary>
    public interface ITestSuiteRunner
    {
        ITestSuiteReadableReport RunSuite(TestSuite suite, TestExecutionSettings settings);

        event EventHandler<SuiteStatusEventArgs> SuiteExecutionStarted;
        event EventHandler<SuiteStatusEventArgs> SuiteExecutionCompleted;
        event EventHandler<SuiteStatusEventArgs> TestExecutionStarted;
        event EventHandler<SuiteStatusEventArgs> TestExecutionCompleted;
        event EventHandler<SuiteStatusEventArgs> SuiteExecutionCancelled;

        event EventHandler<ToolLogEventArgs> ToolLoadedEvent;
        event EventHandler<ToolLogEventArgs> ToolUnloadedEvent;
        event EventHandler<ToolLogEventArgs> ToolLogEvent;
        event EventHandler<ToolLogEventArgs> ToolTestFilePreRunEvent;
        event EventHandler<ToolLogEventArgs> ToolTestFilePostRunEvent;
    }
}
