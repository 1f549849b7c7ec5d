/*
 * Runs a suite's tests one at a time through the injected ITestRunner, storing each
 * CompositeTestReport in a TestSuiteReport and raising events through
 * ThreadSafeEvents.RaiseEventOnUIThread. The order is: the suite-started event, hooking the tool
 * log events onto the test runner, and loading simulator tools. Then, for each test, come a
 * started event, the run, storing the report and a completed event. Last come the suite-completed
 * event, unloading the tools and removing the hooks. A handler of the started or per-test events
 * can set Cancelled to stop the run; the cancelled event is then raised, tools are unloaded, hooks
 * removed and null returned.
 */
using System;
using Runner.Core.TestOutputParsers;
using Runner.Core.PlatformRunners;

namespace Runner.Core.Suites
{
    public class TestSuiteRunner : ITestSuiteRunner
    {
        /// <summary>
        /// Kept across runs; its tool events stay hooked only while a RunSuite call is in progress.
        /// </summary>
        private ITestRunner _testRunner;
        public TestSuiteRunner(ITestRunner testRunner)
        {
            this._testRunner = testRunner;
        }

        #region ITestSuiteRunner Members

        public event EventHandler<SuiteStatusEventArgs> SuiteExecutionStarted;
        public event EventHandler<SuiteStatusEventArgs> SuiteExecutionCompleted;
        public event EventHandler<SuiteStatusEventArgs> TestExecutionStarted;
        public event EventHandler<SuiteStatusEventArgs> TestExecutionCompleted;
        public event EventHandler<SuiteStatusEventArgs> SuiteExecutionCancelled;

        public event EventHandler<ToolLogEventArgs> ToolLoadedEvent;
        public event EventHandler<ToolLogEventArgs> ToolUnloadedEvent;
        public event EventHandler<ToolLogEventArgs> ToolLogEvent;
        public event EventHandler<ToolLogEventArgs> ToolTestFilePreRunEvent;
        public event EventHandler<ToolLogEventArgs> ToolTestFilePostRunEvent;

        protected virtual void OnToolLoadedEvent(ToolLogEventArgs e)
        {
            RaiseEventOnUIThreadWrapper(this.ToolLoadedEvent, e);
        }
        protected virtual void OnToolUnloadedEvent(ToolLogEventArgs e)
        {
            RaiseEventOnUIThreadWrapper(this.ToolUnloadedEvent, e);
        }

        protected virtual void OnSuiteExecutionCancelledEvent(SuiteStatusEventArgs e)
        {
            RaiseEventOnUIThreadWrapper(this.SuiteExecutionCancelled, e);
        }

        protected virtual bool OnSuiteExecutionStartedEvent(SuiteStatusEventArgs e)
        {
            return RaiseEventOnUIThreadWrapper(this.SuiteExecutionStarted, e);
        }
        protected virtual void OnSuiteExecutionCompletedEvent(SuiteStatusEventArgs e)
        {
            RaiseEventOnUIThreadWrapper(this.SuiteExecutionCompleted, e);
        }
        protected virtual bool OnTestExecutionStartedEvent(SuiteStatusEventArgs e)
        {
            return RaiseEventOnUIThreadWrapper(this.TestExecutionStarted, e);
        }
        protected virtual bool OnTestExecutionCompletedEvent(SuiteStatusEventArgs e)
        {
            return RaiseEventOnUIThreadWrapper(this.TestExecutionCompleted, e);
        }
        /// <summary>
        /// Returns the Cancelled flag read after the raise call returns, so a handler's setting
        /// counts only if it has run by then. With no subscribers, or args whose exact type is not
        /// SuiteStatusEventArgs, it returns false and the run goes on.
        /// </summary>
        private bool RaiseEventOnUIThreadWrapper(Delegate theEvent, EventArgs e)
        {
            if (theEvent != null)
            {
                ThreadSafeEvents.RaiseEventOnUIThread(theEvent, new object[] { this, e });
                if (e.GetType() == typeof(SuiteStatusEventArgs))
                    return ((SuiteStatusEventArgs)e).Cancelled;
            }
            return false;
        }
        public ITestSuiteReadableReport RunSuite(TestSuite suite, TestExecutionSettings settings)
        {
            if (suite == null)
                throw new ArgumentException("suite passed null.");

            if (settings == null)
                throw new ArgumentException("settings passed null.");

            Test[] tests = suite.Tests;
            if (tests == null || tests.Length == 0)
                throw new InvalidOperationException("No tests to run.");

            //Start of test-suite
            TestSuiteReport testSuiteReport = new TestSuiteReport();

            // Local time.
            testSuiteReport.ExecutionDateTimeStamp = DateTime.Now;
            testSuiteReport.ProjectName = suite.ProjectName;

            // A cancel here stops the run before hooks or tools are set up; the caller gets null,
            // not a report.
            if (OnSuiteExecutionStartedEvent(new SuiteStatusEventArgs(SuiteStatus.Unknown)))
            {
                OnSuiteExecutionCancelledEvent(new SuiteStatusEventArgs(SuiteStatus.Cancelled));
                this.UnloadSimulatorTools(suite, settings);
                this.RemoveEventHooksFromTestRunner();
                return null;
            }

            this.HookEventsToTestRunner();
            // A run or a tool load that throws still unloads the tools and removes the hooks.
            try
            {
                this.LoadSimulatorTools(suite, settings);

                foreach (var test in tests)
                {
                    // The status passed is that of the reports stored so far, which is Unknown
                    // before the first test.
                    if (OnTestExecutionStartedEvent(new SuiteStatusEventArgs(testSuiteReport.SuiteStatus, test)))
                    {
                        OnSuiteExecutionCancelledEvent(new SuiteStatusEventArgs(SuiteStatus.Cancelled));
                        this.UnloadSimulatorTools(suite, settings);
                        this.RemoveEventHooksFromTestRunner();
                        return null;
                    }

                    //Actual Run
                    CompositeTestReport report = _testRunner.RunTest(test, settings);

                    // Stored before the completed event, so the status passed with that event
                    // already includes this test.
                    testSuiteReport.StoreReport(report);

                    // Cancelling after a test drops the reports already gathered, because the
                    // method returns null.
                    if (OnTestExecutionCompletedEvent(
                        new SuiteStatusEventArgs(testSuiteReport.SuiteStatus, test, report)))
                    {
                        OnSuiteExecutionCancelledEvent(new SuiteStatusEventArgs(SuiteStatus.Cancelled));
                        this.UnloadSimulatorTools(suite, settings);
                        this.RemoveEventHooksFromTestRunner();
                        return null;
                    }
                }

                //Finish of test-suite
                OnSuiteExecutionCompletedEvent(
                    new SuiteStatusEventArgs(testSuiteReport.SuiteStatus, null, null, testSuiteReport));

                this.UnloadSimulatorTools(suite, settings);
                this.RemoveEventHooksFromTestRunner();

                return testSuiteReport;
            }
            catch
            {
                this.UnloadSimulatorTools(suite, settings);
                this.RemoveEventHooksFromTestRunner();
                throw;
            }
        }

        /// <summary>
        /// Adds this runner's current subscriber delegates to the test runner's events, so tool
        /// output reaches the same handlers without forwarding code; events with no subscribers are
        /// skipped.
        /// </summary>
        private void HookEventsToTestRunner()
        {
            if (this.ToolLogEvent != null)
                this._testRunner.ToolLogEvent += this.ToolLogEvent;
            if (this.ToolTestFilePreRunEvent != null)
                this._testRunner.ToolTestFilePreRunEvent += this.ToolTestFilePreRunEvent;
            if (this.ToolTestFilePostRunEvent != null)
                this._testRunner.ToolTestFilePostRunEvent += this.ToolTestFilePostRunEvent;
        }
        /// <summary>
        /// Takes off the delegates read from this runner's events now, undoing
        /// HookEventsToTestRunner.
        /// </summary>
        private void RemoveEventHooksFromTestRunner()
        {
            if (this.ToolLogEvent != null)
                this._testRunner.ToolLogEvent -= this.ToolLogEvent;
            if (this.ToolTestFilePreRunEvent != null)
                this._testRunner.ToolTestFilePreRunEvent -= this.ToolTestFilePreRunEvent;
            if (this.ToolTestFilePostRunEvent != null)
                this._testRunner.ToolTestFilePostRunEvent -= this.ToolTestFilePostRunEvent;
        }

        /// <summary>
        /// Acts only when RunOnSimulator is set and the suite lists tools. Tools already loaded are
        /// left as they are, with no event raised for them. If a load throws, the catch in RunSuite
        /// unloads the tools loaded before it.
        /// </summary>
        private void LoadSimulatorTools(TestSuite suite, TestExecutionSettings settings)
        {
            if (settings.RunOnSimulator)
                if (suite.SimulationTools != null)
                    foreach (var tool in suite.SimulationTools)
                        if (!tool.ToolLoaded)
                        {
                            tool.LoadTool(suite.PossibleToolPaths);
                            this.OnToolLoadedEvent(new ToolLogEventArgs(tool.ToolName, "Tool Loaded."));
                        }
        }

        /// <summary>
        /// Unloads only tools that report ToolLoaded and raises one unloaded event for each; tools
        /// not loaded are skipped, so this is also called on the early cancel path.
        /// </summary>
        private void UnloadSimulatorTools(TestSuite suite, TestExecutionSettings settings)
        {
            if (settings.RunOnSimulator)
                if (suite.SimulationTools != null)
                    foreach (var tool in suite.SimulationTools)
                        if (tool.ToolLoaded)
                        {
                            tool.UnloadTool();
                            this.OnToolUnloadedEvent(new ToolLogEventArgs(tool.ToolName, "Tool Unloaded." + Environment.NewLine));
                        }
        }

        #endregion
    }
}
