/*
 * Runs one test on the ghost runner, the simulator runner or both, as the settings ask, and
 * combines the results into a CompositeTestReport. For each platform it times the runner call,
 * turns the output into a TestReport through the injected parser, and tags it with the platform
 * name. It keeps both that raw report and a version adjusted by the test's expectations, which can
 * turn an expected failure or timeout into a pass and an unexpected outcome into a failure.
 * Simulator runs are wrapped in pre-run and post-run events and forward the runner's log events to
 * this object's subscribers; ghost runs raise none of these.
 */
using System;
using System.Collections.Generic;
using BelreNor.Parsers;
using Runner.Core.PlatformRunners;
using Runner.Core.Suites;
using Runner.Core.TestOutputParsers;

namespace Runner.Core
{    
    public class TestRunner: ITestRunner
    {
  
        public TestRunner(ITestOutputParser parser)
        {
            _parser = parser;
        }
        /// <summary>
        /// Null arguments raise ArgumentException. The platform runs are sequential, ghost first; a
        /// disabled platform, or one whose runner is null, adds nothing to either list.
        /// </summary>
        public CompositeTestReport RunTest(Test test, TestExecutionSettings settings)
        {
            if (test == null)
                throw new ArgumentException("test passed null.");
            if (settings == null)
                throw new ArgumentException("settings passed null.");
            CompositeTestReport composite_report = new CompositeTestReport();
            List<TestReport> list_altered_reports = new List<TestReport>();
            List<TestReport> list_raw_reports = new List<TestReport>();
            TestReport report_temp;

            if( settings.RunOnGhost)
            {
                // The ghost run goes straight to RunTestOnRunner with no parameters, so no pre-run
                // or post-run events are raised for it.
                report_temp = RunTestOnRunner(test.GhostRunner, test.TestFileGhostFullName,
                                                    null, test.GhostTimeoutPeriod);
                tag_and_add_report(list_raw_reports, report_temp, "ghost");

                // With no expectations, apply_expectations returns the same report object, so the
                // raw and adjusted lists can hold one shared instance.
                TestReport report_altered = apply_expectations(report_temp, test.Expectations);
                tag_and_add_report(list_altered_reports, report_altered, "ghost");                
            }
            if ( settings.RunOnSimulator)
            {
                    report_temp = RunTestOnSimulator(test.SimulatorRunner, test.TestFileSimulatorFullName,
                                                    test.SimulatorOptions, test.SimulatorTimeoutPeriod);
                    tag_and_add_report(list_raw_reports, report_temp, "simulator");

                    TestReport report_altered = apply_expectations(report_temp, test.Expectations);
                    tag_and_add_report(list_altered_reports, report_altered, "simulator"); 
            }                    
            // The adjusted reports drive the composite's status, time and totals; the raw ones are
            // stored alongside them.
            composite_report.IndividualReports = list_altered_reports.ToArray();
            composite_report.IndividualReportsRaw = list_raw_reports.ToArray();
            composite_report.TestFullName = test.TestFullName;
            composite_report.NameSpace = test.NameSpace;
            return composite_report;
        }

        /// <summary>
        /// Tags and stores a report; a null report, which comes from a missing runner, is skipped.
        /// </summary>
        private static void tag_and_add_report(List<TestReport> runnerReports, TestReport testReport, string tag)
        {
            if (testReport != null)
            {
                TagReport(testReport, tag);
                runnerReports.Add(testReport);
            }
        }

        #region function to check for expected results and transform reponses

     
        /// <summary>
        /// Returns the input unchanged when there is nothing to apply, including a null report.
        /// Otherwise it builds a new TestReport from the input and gives it a new case array, so
        /// the raw report's case array is not modified.
        /// </summary>
        private static TestReport apply_expectations(TestReport testReport, TestCaseExpectation[] expectations)
        {
            if (expectations == null || testReport == null || testReport.TestCaseReports == null)
                return testReport;
            
            
            TestReport test_report_altered = new TestReport(testReport);
            
            List<TestCaseReport> test_case_reports = new List<TestCaseReport>(testReport.TestCaseReports.Length);
            foreach (TestCaseReport case_report in testReport.TestCaseReports)
            {
                TestCaseExpectation case_expectation = find_expectation(expectations, case_report);
                TestCaseReport current_case_report;
                // Ignored cases, and cases without a matching expectation, pass through unchanged.
                if (case_report.Status == TestCaseStatus.Ignored || case_expectation == null)
                {
                    current_case_report = case_report;
                }
                else
                {
                    switch (case_expectation.ExpectedResult)
                    {
                        // PASS, and any value not listed, keeps the case as reported.
                        case TestCaseResult.PASS:
                        default:
                            current_case_report = case_report;
                            break;
                        case TestCaseResult.FAIL:
                            current_case_report = transform_failed_case(case_report, case_expectation);
                            break;
                        case TestCaseResult.TIMED_OUT:
                            current_case_report = transform_timed_out_case(case_report);
                            break;
                    }
                }
                test_case_reports.Add(current_case_report);
            }

            // TestPassed is recomputed from the adjusted cases: it is true only if every case is
            // Passed or Ignored, and also true for an empty list.
            bool test_passed = true; //at least one failed
            foreach (TestCaseReport current_case_report in test_case_reports)
            {
                if (current_case_report.Status != TestCaseStatus.Passed && current_case_report.Status != TestCaseStatus.Ignored)
                {
                    test_passed = false;
                    break;
                }
            }
            
            test_report_altered.TestCaseReports = test_case_reports.ToArray();
            test_report_altered.TestPassed = test_passed;
            return test_report_altered;
        }

        /// <summary>
        /// returns the expectation that matches the given report
        /// </summary>
        /// <param name="expectations"></param>
        /// <param name="case_report"></param>
        /// <returns></returns>
        private static TestCaseExpectation find_expectation(TestCaseExpectation[] expectations, TestCaseReport case_report)
        {
            // Compares an expectation's Name with the case's test function exactly and
            // case-sensitively; the first match wins.
            foreach (TestCaseExpectation exp in expectations)
                if (exp.Name == case_report.TestFunction)
                    return exp;
            return null;
        }

        /// <summary>
        /// returns the transformed report if expectation was met
        /// </summary>
        /// <param name="report"></param>
        private static TestCaseReport transform_failed_case(TestCaseReport case_report, TestCaseExpectation case_expectation)
        {
            //case should pass was fail
            if (case_report.Status != TestCaseStatus.Failed)
            {

                // A case that passed, timed out or is Unknown becomes Failed, with its actual
                // status named, for example "Expected Failure but Passed.".
                string msg = "Expected Failure but " + case_report.Status.ToString() + ".";
                return fill_report(case_report, msg);
            }
            else //check message
            {
                // An empty or null expected message accepts any failure message.
                if (!string.IsNullOrEmpty(case_expectation.ExpectedMessage))
                {
                    // Example: the expected message "Out of range " and the actual "out of range"
                    // match after trimming and lower-casing, so the case becomes Passed; any other
                    // text fails with both messages quoted.
                    if (string.IsNullOrEmpty(case_report.Message) == true &&
                        string.IsNullOrEmpty(case_expectation.ExpectedMessage) == false)
                    {
                        string msg = "Failed without a message. Expected message: \"" + case_expectation.ExpectedMessage + "\".";
                        return fill_report(case_report, msg);
                    }
                    else if (case_expectation.ExpectedMessage.ToLower().Trim() != case_report.Message.ToLower().Trim())
                    {
                        string msg = "Failed with wrong message: Expected \"" + case_expectation.ExpectedMessage + "\" but was \"" + case_report.Message + "\".";
                        return fill_report(case_report, msg);
                    }
                    else //expectation was met
                    {
                        // The new case is built as Failed and then set to Passed; its original
                        // message is replaced by an empty one.
                        TestCaseReport report_altered = fill_report(case_report, string.Empty);
                        report_altered.Status = TestCaseStatus.Passed;
                        return report_altered;
                    }
                }
                else
                {
                    TestCaseReport report_altered = fill_report(case_report, string.Empty);
                    report_altered.Status = TestCaseStatus.Passed;
                    return report_altered;
                }
            }
        }



        /// <summary>
        /// Turns a case expected to time out into a pass only if it did time out; a passed or
        /// failed case becomes Failed, with a message naming what happened instead.
        /// </summary>
        private static TestCaseReport transform_timed_out_case(TestCaseReport case_report)
        {
            if (case_report.Status != TestCaseStatus.Timedout)
            {
                string msg = "Expected Timedout but ";
                if (case_report.Status == TestCaseStatus.Passed)
                    msg += "Passed.";
                else if (case_report.Status == TestCaseStatus.Failed)
                    msg += "Failed.";
                return fill_report(case_report, msg);
            }
            else
            {
                TestCaseReport report_altered = fill_report(case_report, string.Empty);
                report_altered.Status = TestCaseStatus.Passed;
                return report_altered;
            }
        }
  
        /// <summary>
        /// Returns a new Failed case with the file name, line number and test function of the
        /// original and the given message; callers that want a pass change the status afterwards.
        /// </summary>
        private static TestCaseReport fill_report(TestCaseReport case_report, string message)
        {
            return new TestCaseReport(case_report.FileName, case_report.LineNumber, case_report.TestFunction,
                                    TestCaseStatus.Failed, message);
        }
        #endregion

        /// <summary>
        /// Sets the tag for the runners.
        /// </summary>
        /// <param name="reportTemp"></param>
        /// <param name="tag"></param>
        private static void TagReport(TestReport reportTemp, string tag)
        {
            reportTemp.Tag = tag;
        }

        #region Event Codes  and Running on Simulator
        /// <summary>
        /// Runs the test on simulator, fires off appropriate events if monitoring the process
        /// </summary>
        /// <param name="runner"></param>
        /// <param name="testFile"></param>
        /// <param name="parameters"></param>
        /// <param name="timeOutPeriod"></param>
        /// <returns></returns>
        protected TestReport RunTestOnSimulator(ISimulatorRunner runner, string testFile, 
                                                 object parameters, int timeOutPeriod)
        {
            if (runner != null)
            {
                OnToolTestFilePreRunEvent(new ToolLogEventArgs(runner.ToolName,
                                                         "Running file '" + testFile + "'."));
                // Subscribes the handlers attached to this object's ToolLogEvent at this moment,
                // so the tool's log messages reach them during the run; with no subscribers this
                // adds nothing, and the same delegate is removed after the run.
                runner.ToolLogEvent += this.ToolLogEvent;
            }
            
            TestReport report = RunTestOnRunner(runner, testFile, parameters, timeOutPeriod);   
           
            if (runner != null)
            {
                OnToolTestFilePostRunEvent(new ToolLogEventArgs(runner.ToolName,
                                                         "File Run over: '" + testFile + "'."));
                runner.ToolLogEvent -= this.ToolLogEvent;
            }
           
            return report;
        }
        
        /// <summary>
        /// runs on the given runner
        /// </summary>
        /// <param name="runner"></param>
        /// <param name="testFile"></param>
        /// <param name="parameters"></param>
        /// <param name="timeOutPeriod"></param>
        /// <returns></returns>
        private TestReport RunTestOnRunner(IPlatformRunner runner, string testFile,
                                                 object parameters, int timeOutPeriod)
        {

            // A null runner gives a null report, which the callers skip.
            if (runner == null)
                return null;
            TestReport test_report = new TestReport(testFile);
            runner.TimeoutPeriod = timeOutPeriod;
            // Wall-clock time around the whole runner call, measured with DateTime.Now, becomes
            // the report's execution time in every outcome.
            DateTime start_time = DateTime.Now;
            string[] test_output = runner.RunTest(testFile, parameters);
            TimeSpan execution_time = DateTime.Now - start_time;

            // On a timeout, whatever output exists is still parsed with TryGetReport; any other
            // failure to execute keeps the report created from the file name, with no parsed
            // output, and marks it Inconclusive; a proper run is parsed with GetReport.
            if (runner.ExecutedProperly == false)
            {
                if (runner.Timedout)
                {
                    test_report = _parser.TryGetReport(testFile, test_output);
                    test_report.ExecutionStatus = ExecutionStatus.Timedout;
                }
                else
                {
                    test_report.ExecutionStatus = ExecutionStatus.Inconclusive;
                }
            }
            else
            {
                test_report = _parser.GetReport(testFile, test_output);
                test_report.ExecutionStatus = ExecutionStatus.ExecutedProperly;
            }
            test_report.ExecutionTime = execution_time;
            return test_report;
        }

        #region Handling Events

        protected virtual void OnToolTestFilePreRunEvent(ToolLogEventArgs e)
        {
            // Raised through ThreadSafeEvents, so handlers owned by a synchronizing object run on
            // that object's thread.
            RaiseEventOnUIThreadWrapper(ToolTestFilePreRunEvent, e);
        }

        protected virtual void OnToolTestFilePostRunEvent(ToolLogEventArgs e)
        {            
            RaiseEventOnUIThreadWrapper(ToolTestFilePostRunEvent, e);
        }

        /// <summary>
        /// The event field is null when nobody has subscribed, and then nothing is raised; handlers
        /// receive this object as the sender.
        /// </summary>
        private void RaiseEventOnUIThreadWrapper(Delegate theEvent, ToolLogEventArgs e)
        {
            if (theEvent != null)
                ThreadSafeEvents.RaiseEventOnUIThread(theEvent, new Object[] { this, e });
        }
        #endregion

        #endregion

        #region Events
       
        
        public event EventHandler<ToolLogEventArgs> ToolTestFilePreRunEvent;
        public event EventHandler<ToolLogEventArgs> ToolTestFilePostRunEvent;
        public event EventHandler<ToolLogEventArgs> ToolLogEvent;

        #endregion

        #region Private Data members
        /// <summary>
        /// Turns a runner's output lines into TestReports; set once in the constructor.
        /// </summary>
        private ITestOutputParser _parser;
        #endregion

    }
}
