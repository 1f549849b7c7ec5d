/*
 * Validates parsed command-line switches, then builds execution settings and filter criteria from
 * them. It loads the project named by "arg0", filters its master suite, runs it, and prints
 * progress, statistics and failures to the injected console. BootingClass calls
 * CheckDiscoveredSwitches before ServiceSwitches, and the latter parses values such as
 * run_on_ghost without its own checks. Progress marks come from the runner's completion event;
 * when "toollog" is present they are buffered while tool output is printed directly.
 * TotalTestsFailedCount is filled only while the failure summary prints.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BelreNor;
using Ninject;
using Runner.Core;
using Runner.Core.PlatformRunners;
using Runner.Core.ProjectManagement;
using Runner.Core.Suites;
using Runner.Core.TestOutputParsers;
using SystemInterface;

namespace Runner.CUI
{
    public class SwitchServices
    {
        private IConsole                            _console;
        private IProjectManager                     _projectManager;
        private ITestSuiteRunner                    _suiteRunner;
        private ITestFinder                         _finder;
        private IXMLReportFileGenerator             _xmlReportFileGenerator;
        /// <summary>
        /// Progress marks collected during the run when the tool log is on, printed in one piece by
        /// PrintStats.
        /// </summary>
        private string                              _TestsProgress;
        /// <summary>
        /// Set in ServiceSwitches from the presence of "toollog", and read by the progress handler
        /// and PrintStats.
        /// </summary>
        private bool                                _ToolLogEnabled { get; set; }


        /// <summary>
        /// Number of composite reports that were neither passed nor ignored. BootingClass uses it
        /// as the exit code.
        /// </summary>
        public int  TotalTestsFailedCount { get; set; }
        // =========================================

        public SwitchServices(IConsole console, IProjectManager projectManager, ITestSuiteRunner runner, ITestFinder finder, IXMLReportFileGenerator generator)
        {
            _console    = console;
            _projectManager = projectManager;
            _suiteRunner    = runner;
            _finder         = finder;
            _xmlReportFileGenerator = generator;
            _TestsProgress  = string.Empty;
        }

        public void CheckDiscoveredSwitches(Dictionary<string, string[]> Switches)
        {
            // Empty input throws the usage text. Every later check reads item.Value[0], so each
            // value array needs at least one element.
            if (Switches == null) throw new ArgumentException("Switches passed null");
            if (Switches.Count == 0) ThrowUsageInformation();
            if (!Switches.ContainsKey("arg0")) throw new InvalidOperationException("No Project file provided.");

            foreach (var item in Switches)
                switch (item.Key)
                {
                    case "glob"             :   if (string.IsNullOrEmpty(item.Value[0])) throw new ArgumentException("No value provided for 'glob'."); break;
                    // The project path must name an existing file, checked directly with
                    // File.Exists.
                    case "arg0"             :   var ProjectPath  = item.Value[0]; if (!File.Exists(ProjectPath)) throw new ArgumentException("Project '" + ProjectPath + "' does not exists."); break;
                    // bool.Parse accepts "true" or "false" in any case. Anything else becomes an
                    // ArgumentException naming the switch.
                    case "run_on_ghost"     :   try { bool.Parse(item.Value[0]); } catch { throw new ArgumentException("Invalid value for run_on_ghost. Valid values = true/false"); } break;
                    case "run_on_simulator" :   try { bool.Parse(item.Value[0]); } catch { throw new ArgumentException("Invalid value for run_on_simulator. Valid values = true/false"); } break;
                    case "target"           :
                    case "variant"          :
                    case "test"             :
                    case "namespace"        :
                    case "platform"         :   
                                                // IsNullOrWhiteSpace already covers the empty case,
                                                // so a value of only spaces is rejected too.
                                                if (string.IsNullOrEmpty(item.Value[0]) || string.IsNullOrWhiteSpace(item.Value[0]))
                                                    throw new ArgumentException("Invalid value for '" + item.Key + "' = '" + item.Value[0] + "'");
                                                break;
                    // IndexOfAny returns -1 when no invalid file-name character is present, so
                    // only a hit past index 0 throws.
                    case "xml_report"       :   if (item.Value[0].IndexOfAny(Path.GetInvalidFileNameChars()) > 0)
                                                    throw new ArgumentException("Invalid filename for '" + item.Key + "' = '" + item.Value[0] + "'");
                                                    break;
                    // delta is not checked here. Its value is parsed later by DateTime.Parse in
                    // CreateFilterCriteria, which throws FormatException on text it cannot read.
                    case "delta"            :   break;
                    case "toollog"          :   break;
                    // Keys are compared exactly, so any key outside this list stops the run.
                    default                 :   throw new ArgumentException("Switch not recognized: " + item.Key);
                }
        }

        private static void ThrowUsageInformation()
        {
            // Always throws. The usage text travels as the exception message and is printed by the
            // caller's catch.
            throw new InvalidOperationException(
                  "Usage:" + Environment.NewLine
                + "<file>:\tLoads the project file and runs all the tests found."                            + Environment.NewLine
                + Environment.NewLine
                + "Optional Switches:"                                                                      + Environment.NewLine
                + "--run_on_ghost     = true/false"                                                         + Environment.NewLine
                + "--run_on_simulator = true/false"                                                         + Environment.NewLine
                + "--xml_report = <file> : Saves suite report into nUnit compatible xml report"             + Environment.NewLine
                + "                        format"                                                          + Environment.NewLine
                + "--toolLog          = Displays raw output from each tool run onto the console"            + Environment.NewLine
                + Environment.NewLine
                + "Test Filtering: (combinations are also supported)"                                       + Environment.NewLine
                + "--test      = <name>  : Runs only those tests whose name match <name>"                   + Environment.NewLine
                + "--target    = <name>  : Runs tests for the 'name'd target"                               + Environment.NewLine
                + "--variant   = <name>  : Runs tests for the 'name'd variant"                              + Environment.NewLine
                + "--platform  = <name>  : Runs tests for the 'name'd platform"                             + Environment.NewLine
                + "--namespace = <value> : Runs only those tests whose namespace contains matching value"    + Environment.NewLine
                + "--delta     = <timestamp> : Runs only those tests which are older than passed timestamp."+ Environment.NewLine
                + "--glob      = <value> : Runs tests which match the given <value>."                       + Environment.NewLine);
        }

        public void ServiceSwitches(Dictionary<string, string[]> switches)
        {
            if (switches == null) throw new ArgumentException("Switches passed null");
            
            // Settings and criteria are built before the project is read, so an unparsable
            // run_on_ghost, run_on_simulator or delta value fails before any project loading. Only
            // the filtered suite is run and counted.
            var settings    = CreateSettings(switches);
            var criteria    = CreateFilterCriteria(switches);
            var project     = _projectManager.Read(switches["arg0"][0]);
            var suite       = FilterSuite(criteria, project);

            // The assignment inside the condition stores whether "toollog" was given. It must
            // happen before the run, because the progress handler reads it during execution. Each
            // call adds the handlers again.
            if (_ToolLogEnabled = (switches.ContainsKey("toollog"))) HookToolEvents();

            _suiteRunner.TestExecutionCompleted += SuiteRunnerEventHandler;
            _console.WriteLine(""); PrintExecutionContext(project, suite); _console.WriteLine("");

            TimeSpan timeConsumed;
            var suitReport  = RunSuite(settings, suite, out timeConsumed);

            // The cast requires the runner to have returned a TestSuiteReport; any other report
            // type throws InvalidCastException here.
            if (settings.CreateXMLReport) _xmlReportFileGenerator.CreateXMLFile((TestSuiteReport) suitReport, settings, suite);

            PrintSummary    (suitReport, timeConsumed);
        }

        private void HookToolEvents()
        {
            _suiteRunner.ToolLoadedEvent            += OnToolLoadingUnLoadingEvents;
            _suiteRunner.ToolUnloadedEvent          += OnToolLoadingUnLoadingEvents;
            _suiteRunner.ToolTestFilePreRunEvent    += OnToolTestFilePrePostEvents;
            _suiteRunner.ToolTestFilePostRunEvent   += OnToolTestFilePrePostEvents;
            _suiteRunner.ToolLogEvent               += OnToolLogEvent;
        }

        private ITestSuiteReadableReport RunSuite(TestExecutionSettings settings, TestSuite suite, out TimeSpan timeConsumed)
        {
            // Wall-clock time measured with DateTime.Now around the runner call only, so project
            // loading and filtering are excluded.
            var timeStarted     = DateTime.Now;
            var suitReport      = _suiteRunner.RunSuite(suite, settings);
            var timeCompleted   = DateTime.Now;
            timeConsumed        = timeCompleted - timeStarted;
            return suitReport;
        }

        private TestSuite FilterSuite(FilterCriteria criteria, BelreNor.TestFixtures.ProjectInfo project)
        {
            // Builds the full suite for the project first, then lets the finder narrow it with the
            // criteria.
            var totalSuite  = _projectManager.CreateMasterSuite(project);
            return _finder.FilterTests(project, totalSuite, criteria);
        }

        private static FilterCriteria CreateFilterCriteria(Dictionary<string, string[]> switches)
        {
            string[] value;
            // A switch that was not given leaves its criterion null.
            var criteria    = new FilterCriteria
                {
                    TargetName          = (switches.TryGetValue("target", out value))   ? value[0] : null
                    , VariantName       = (switches.TryGetValue("variant", out value))  ? value[0] : null
                    , PlatformName      = (switches.TryGetValue("platform", out value)) ? value[0] : null
                    , RelativeNamespace = (switches.TryGetValue("namespace", out value))? value[0] : null
                    , TestName          = (switches.TryGetValue("test", out value))     ? value[0] : null
                    , Glob              = (switches.TryGetValue("glob", out value))     ? value[0] : null
                };

            // Without delta, DeltaRun is DateTime.MinValue.
            if (switches.TryGetValue("delta", out value))
                criteria.DeltaRun = DateTime.Parse(value[0]);
            else
                criteria.DeltaRun = DateTime.MinValue;
            return criteria;
        }

        private static TestExecutionSettings CreateSettings(Dictionary<string, string[]> switches)
        {
            string[] value;
            var settings    = new TestExecutionSettings
                {
                      RunOnGhost        = (switches.TryGetValue("run_on_ghost", out value))     ? bool.Parse(value[0]) : true
                    , RunOnSimulator    = (switches.TryGetValue("run_on_simulator", out value)) ? bool.Parse(value[0]) : false
                };

            // The presence of xml_report alone turns the report on, and its value becomes the file
            // name.
            if (switches.TryGetValue("xml_report", out value))
            {
                settings.CreateXMLReport    = true;
                settings.XMLReportFileName  = value[0];
            }
            return settings;
        }

        private void PrintExecutionContext(BelreNor.TestFixtures.ProjectInfo project, TestSuite suite)
        {
            _console.WriteLine("Project : " + project.Name);
            // A null Tests array is shown as 0.
            var count   = 0; if (suite.Tests != null) count = suite.Tests.Length;
            _console.WriteLine("Tests   : " + count);
        }

        private void PrintSummary(ITestSuiteReadableReport suitReport, TimeSpan timeConsumed)
        {
            PrintStats(suitReport, timeConsumed);

            // The failure summary, and with it TotalTestsFailedCount, runs only when the report
            // says the suite failed.
            if (!suitReport.SuiteFailed)    PrintPassingSummary ();
            else                            PrintFailureSummary(suitReport);
        }

        private void PrintFailureSummary(ITestSuiteReadableReport suitReport)
        {
            _console.WriteLine("Failures:"); _console.WriteLine("");
            // The foreach casts each entry to CompositeTestReport. Example: reports Passed,
            // Ignored and Failed raise TotalTestsFailedCount by 1 and print one failure header and
            // one IGNORED line.
            foreach (CompositeTestReport report in suitReport.Reports)
            {
                if (report.CompositeStatus != CompositeTestStatus.Passed)
                {
                    // Namespace separators are shown as dots.
                    string nameSpace    = report.NameSpace.Replace(Test.NameSpaceSeperator, '.');
                    // Ignored reports are listed but not counted. Their line is written without a
                    // line break, so any case lines continue on it until the closing blank line.
                    if (report.CompositeStatus != CompositeTestStatus.Ignored)
                    {
                        TotalTestsFailedCount++;
                        _console.WriteLine(nameSpace + " :");
                    }
                    else _console.Write(nameSpace + " " + ": IGNORED");

                    // Only failed and timed-out cases are printed, as file(line):function :
                    // message indented four spaces.
                    foreach (var testCaseFailure in report.GetCases(TestCaseStatus.Failed, null))
                    {
                        var output      = testCaseFailure.FileName + "(" + testCaseFailure.LineNumber + "):" +
                                          testCaseFailure.TestFunction + " : " + testCaseFailure.Message;
                        _console.WriteLine("    " + output);
                    }

                    foreach (var timedoutCase in report.GetCases(TestCaseStatus.Timedout, null))
                    {
                        var output  = timedoutCase.FileName + "(" + timedoutCase.LineNumber + "):" +
                                      timedoutCase.TestFunction + " : " + timedoutCase.Message;
                        _console.WriteLine("    " + output);
                    }

                    _console.WriteLine("");
                }
            }
        }

        private void PrintPassingSummary()
        {
            _console.Write("OK");
            _console.WriteLine();
            _console.WriteLine();
        }

        private void PrintStats(ITestSuiteReadableReport suitReport, TimeSpan timeConsumed)
        {
            // PadRight keeps the columns aligned. For example, 12 runs becomes "12  " in a
            // four-character field.
            string ignored      = suitReport.TotalIgnoredCases  .ToString().PadRight(5);
            string runs         = suitReport.TotalRuns          .ToString().PadRight(4);
            string failed       = suitReport.TotalFailed        .ToString().PadRight(5);
            string timedout     = suitReport.TotalTimedout      .ToString().PadRight(4);
            string inconclusive = suitReport.TotalInconclusive  .ToString().PadRight(5);
            string runLine      = "Run      : " + runs      + " Failures     : " + failed;
            string timedoutLine = "Timedout : " + timedout  + " Inconclusive : " + inconclusive;

            _console.WriteLine("");_console.WriteLine("");
            // With the tool log on, the buffered progress marks are printed here as one block
            // after all tool output.
            if (_ToolLogEnabled) {_console.WriteLine(_TestsProgress); _console.WriteLine("");_console.WriteLine("");}
            // Write followed by WriteLine puts two columns on one line, e.g. "Run      : 12
            // Failures     : 3    Ignored : 0    ".
            _console.Write(runLine); _console.WriteLine("Ignored : " + ignored);
            _console.Write(timedoutLine); _console.WriteLine("Time    : " + timeConsumed);
            _console.WriteLine("");
        }

        private void SuiteRunnerEventHandler(object sender, SuiteStatusEventArgs args)
        {
            // Adds one mark per completed composite report: . passed, i ignored, ? inconclusive, t
            // timed out, F failed; other statuses add nothing. With the tool log on, marks are
            // buffered instead of written, so they do not fall between tool output lines.
            if (_ToolLogEnabled)
                switch (args.Report.CompositeStatus)
                {
                    case CompositeTestStatus.Passed         :   _TestsProgress+=("."); break;
                    case CompositeTestStatus.Ignored        :   _TestsProgress+=("i"); break;
                    case CompositeTestStatus.Inconclusive   :   _TestsProgress+=("?"); break;
                    case CompositeTestStatus.Timedout       :   _TestsProgress+=("t"); break;
                    case CompositeTestStatus.Failed         :   _TestsProgress+=("F"); break;
                }
            else
                switch (args.Report.CompositeStatus)
                {
                    case CompositeTestStatus.Passed         :   _console.Write('.'); break;
                    case CompositeTestStatus.Ignored        :   _console.Write('i'); break;
                    case CompositeTestStatus.Inconclusive   :   _console.Write('?'); break;
                    case CompositeTestStatus.Timedout       :   _console.Write('t'); break;
                    case CompositeTestStatus.Failed         :   _console.Write('F'); break;
                }
        }
        
        /// <summary>
        /// Tool load and unload lines are unindented, per-file pre-run and post-run lines are
        /// indented four spaces, and raw tool log lines eight.
        /// </summary>
        private void OnToolLoadingUnLoadingEvents(object sender, ToolLogEventArgs args) { _console.WriteLine(args.ToolName + ": " + args.Data); }
        private void OnToolTestFilePrePostEvents(object sender, ToolLogEventArgs args)  { _console.WriteLine("    " + args.ToolName + ": " + args.Data); }
        private void OnToolLogEvent(object sender, ToolLogEventArgs args)               { _console.WriteLine("        " + args.Data); }
    }
}
