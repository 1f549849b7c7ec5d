/*
 * Turns the text lines a Unity test executable prints into a TestReport. GetReport expects
 * complete output: case lines until a line starting with "-----", then a summary line and an OK or
 * FAIL line. It throws an ArgumentException with the damaged-format message when any part fails to
 * parse or the counts disagree. TryGetReport handles output cut short: it keeps the case lines
 * that parse up to the first that does not, then appends a Timedout entry and a summary counted
 * from the entries. Both share ParseUnityTestCaseFromLine, which splits a line on ':' into file,
 * line number, function, status and message.
 */
using Runner.Core.TestOutputParsers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace Runner.Core.TestOutputParsers
{
    public class UnityTestOutputParser : ITestOutputParser
    {
        /// <summary>
        /// Message of the ArgumentExceptions raised for output that does not fit the expected
        /// layout.
        /// </summary>
        const string _inputDamagedExceptionMessage = "Unity Result Format Damaged";

        public TestReport GetReport(string TestExecutableName, string[] TestOutput)
        {
            if (string.IsNullOrEmpty(TestExecutableName))
                throw new ArgumentException("TestExecutableName passed null.");

            if (TestOutput == null)
                throw new ArgumentException("TestOutput passed null.");

            if (TestOutput.Length == 0)
                throw new ArgumentException("TestOutput passed empty.");

            //split test output into into tokens.
            //create actual test report from the tokens.
            //return the test report.

            var Report = new TestReport(TestExecutableName);
            Report.TestCaseReports = ParseUnityTestCases(TestOutput);
            ParseUnityTestReport(TestOutput, ref Report);
            CheckReport(ref Report);
            return Report;
        }

        /// <summary>
        /// The number of Passed entries must equal run minus failed minus ignored from the summary.
        /// Example: "5 Tests 1 Failures 1 Ignored" needs exactly 3 passed case lines; 2 or 4 throw.
        /// </summary>
        private void CheckReport(ref TestReport report)
        {
            uint passed = 0;
            foreach (var caseReport in report.TestCaseReports)
            {
                if (caseReport.Status == TestCaseStatus.Passed)
                    passed++;
            }
            if (TestReportNumbersDontAdd(ref report, passed))
                throw new ArgumentException(_inputDamagedExceptionMessage);
        }

        private static bool TestReportNumbersDontAdd(ref TestReport report, uint passed)
        {
            return passed != report.TestSummary.CasesRun - report.TestSummary.CasesFailed - report.TestSummary.CasesIgnored;
        }

        /// <summary>
        /// Every non-blank line before the separator must be a valid case line; a stray line of
        /// other output throws the damaged-format exception instead of being skipped.
        /// </summary>
        private TestCaseReport[] ParseUnityTestCases(string[] lines)
        {
            //Keep adding case reports as much as the lines follow the test case pattern.
            var reports = new List<TestCaseReport>();
            foreach (var line in lines)
            {
                //skip bad line
                if (string.IsNullOrEmpty(line) || string.IsNullOrWhiteSpace(line))
                {
                    continue;
                }

                //break when at the end of the file.
                if (TestCaseSectionIsOver(line))
                    break;

                //add new report.
                reports.Add(ParseUnityTestCaseFromLine(line));
            }
            return reports.ToArray();
        }

        private TestCaseReport ParseUnityTestCaseFromLine(string line)
        {
            var report = new TestCaseReport();
            // Failures while splitting or filling the fields are turned into the damaged-format
            // exception.
            try
            {
                string[] testFunctionBreakDown = GetTestCaseFieldElements(line);
                report = FillTestCaseReport(report, testFunctionBreakDown);
            }
            catch (Exception)
            {
                throw new ArgumentException(_inputDamagedExceptionMessage);
            }
            return report;
        }

        private static bool TestCaseSectionIsOver(string line)
        {
            return line.StartsWith("-----");
        }

        /// <summary>
        /// Expects at least four elements: file, line number, function and status. Fewer elements,
        /// or a non-numeric line number, throw, and the caller turns that into the damaged-format
        /// exception. Status "PASS" gives Passed, "FAIL" gives Failed, and any other text gives
        /// Ignored.
        /// </summary>
        private static TestCaseReport FillTestCaseReport(TestCaseReport testCaseReport, string[] elements)
        {
            testCaseReport.FileName = elements[0];
            testCaseReport.LineNumber = int.Parse(elements[1]);
            testCaseReport.TestFunction = elements[2];
            if (TestCasePassed(elements))
                testCaseReport.Status = TestCaseStatus.Passed;
            else if (TestCaseFailed(elements))
                testCaseReport.Status = TestCaseStatus.Failed;
            else
                testCaseReport.Status = TestCaseStatus.Ignored;

            // Elements from index 4 on are rejoined with ':' because the message may itself
            // contain colons. Example: "t.c:12:test_x:FAIL:Expected 1:Was 2" gives the message
            // "Expected 1:Was 2". With exactly four elements the message stays null.
            if (TestCaseContainsMessageField(elements))
            {
                string message = string.Empty;
                for (int i = 4; i < elements.Length; i++)
                    message += ":" + elements[i];
                testCaseReport.Message = message.TrimStart(':');
            }

            return testCaseReport;
        }

        private static bool TestCaseFailed(string[] elements)
        {
            return string.Equals(elements[3], "FAIL");
        }

        private static bool TestCasePassed(string[] elements)
        {
            return string.Equals(elements[3], "PASS");
        }

        private static bool TestCaseContainsMessageField(string[] elements)
        {
            return elements.Length > 4;
        }

        /// <summary>
        /// Keeps a path with a drive colon followed by '/' as one field. Example: in
        /// "C:/src/t.c:12:test_x:PASS", ":/" is at 1, which is also the first ':', so the file name
        /// runs to the next ':' at 10, giving C:/src/t.c, 12, test_x and PASS. If no ':' follows
        /// the path, Substring gets -1 and throws.
        /// </summary>
        private static string[] GetTestCaseFieldElements(string line)
        {
            int index = line.IndexOf(":/");
            // Index 0 is excluded, so a line starting with ":/" is split plainly on every ':', and
            // so is a line whose first ':' is not the one before the '/', as in a message's address.
            if (index > 0 && index == line.IndexOf(':'))
            {
                List<string> tokens = new List<string>();
                int pos = line.IndexOf(':', index + 1);
                string filename = line.Substring(0, pos);

                tokens.Add(filename);
                line = line.Substring(pos + 1);
                tokens.AddRange(line.Split(':'));
                return tokens.ToArray();
            }
            else
            {
                return line.Split(':');
            }
        }

        /// <summary>
        /// The summary is the line right after the separator and the result is the line after that;
        /// any later lines are not read.
        /// </summary>
        private void ParseUnityTestReport(string[] lines, ref TestReport testReport)
        {
            //descriptions are not needed to be reported for the summary
            //let us just skip this section.
            int startOfLine = SkipTestCasesSegment(lines);
            // Output cut off before the summary or the result line is damaged.
            if (startOfLine + 1 >= lines.Length)
                throw new ArgumentException(_inputDamagedExceptionMessage);

            //read summary report.
            testReport = ParseTestSummaryReport(lines[startOfLine], testReport);

            //read test result.
            testReport = ParseTestResult(lines[startOfLine + 1], testReport);

            //do a quick check before returning the report.
            if (IsTestSummaryReportDamaged(lines, ref testReport))
                throw new ArgumentException(_inputDamagedExceptionMessage);
        }

        /// <summary>
        /// Output shorter than four lines has no room for a case line, so it is accepted only as an
        /// empty run with all counts zero and OK, as in "-----", "0 Tests 0 Failures 0 Ignored",
        /// "OK". Blank lines count toward the length.
        /// </summary>
        private static bool IsTestSummaryReportDamaged(string[] lines, ref TestReport testReport)
        {
            return (lines.Length < 4 &&
                    (testReport.TestSummary.CasesRun != 0 ||
                     testReport.TestSummary.CasesIgnored != 0 ||
                     testReport.TestSummary.CasesFailed != 0 || !testReport.TestPassed));
        }

        /// <summary>
        /// Compared exactly and case-sensitively, so "ok", or "OK" with a trailing space, throws.
        /// </summary>
        private static TestReport ParseTestResult(string line, TestReport testReport)
        {
            if (string.Equals(line, "OK"))
                testReport.TestPassed = true;
            else if (string.Equals(line, "FAIL"))
                testReport.TestPassed = false;
            else
                throw new ArgumentException(_inputDamagedExceptionMessage);

            return testReport;
        }

        /// <summary>
        /// Split on single spaces, so "3 Tests 1 Failures 0 Ignored" has numbers at positions 0, 2
        /// and 4 and labels at 1, 3 and 5; a doubled space shifts them and throws.
        /// </summary>
        private static TestReport ParseTestSummaryReport(string line, TestReport testReport)
        {
            var tokens = line.Split(' ');
            TestSummary testSummaryReport = new TestSummary();

            try
            {
                testSummaryReport.CasesRun = int.Parse(tokens[0]);
                testSummaryReport.CasesFailed = int.Parse(tokens[2]);
                testSummaryReport.CasesIgnored = int.Parse(tokens[4]);
                testReport.TestSummary = testSummaryReport;
            }
            catch (Exception)
            {
                throw new ArgumentException(_inputDamagedExceptionMessage);
            }
            // Labels are checked after the numbers; fewer than six tokens are damaged too.
            if (SummaryReportLabelsAreDamaged(tokens))
                throw new ArgumentException(_inputDamagedExceptionMessage);

            return testReport;
        }

        private static bool SummaryReportLabelsAreDamaged(string[] tokens)
        {
            return tokens.Length < 6 || !string.Equals(tokens[1], "Tests") || !string.Equals(tokens[3], "Failures") || !string.Equals(tokens[5], "Ignored");
        }

        /// <summary>
        /// Returns the index just after the first line starting with "-----"; with no such line it
        /// returns lines.Length + 1, which the caller's length check rejects.
        /// </summary>
        private static int SkipTestCasesSegment(string[] lines)
        {
            int startOfLine = 0;
            while (startOfLine < lines.Length)
            {
                if (TestCaseSectionIsOver(lines[startOfLine]))
                {
                    break;
                }
                startOfLine++;
            }
            return startOfLine + 1;
        }

        #region ITestOutputParser Members

        /// <summary>
        /// Empty output is allowed here, unlike in GetReport, and yields only the timed-out entry.
        /// </summary>
        public TestReport TryGetReport(string testExecutableName, string[] testOutput)
        {
            if (string.IsNullOrEmpty(testExecutableName))
                throw new ArgumentException("testExecutableName passed null.");

            if (testOutput == null)
                throw new ArgumentException("testOutput passed null.");

            var testCaseReports = new List<TestCaseReport>();

            ParseReportsForProperlyExecutedCases(testOutput, testCaseReports);

            //fake the timedout case report
            var timedout = GenerateCaseReportForTimedOutCase(testExecutableName, testCaseReports);

            testCaseReports.Add(timedout);

            //now we have all the case reports, now attempt to produce a test report.
            TestReport report = new TestReport(testExecutableName);

            report.TestCaseReports = testCaseReports.ToArray();
            report.TestPassed = false; //This is a timed out case, we do not evaluate the whole test passed status from execution time.
            // CasesRun counts every entry, the timed-out one and ignored ones included, and the
            // Timedout entry counts as neither failed nor ignored. Example: two passed lines give
            // 3 run, 0 failed and 0 ignored.
            report.TestSummary = new TestSummary(report.TestCaseReports.Length, report.FailedCases.Length, report.IgnoredCases.Length);

            return report;
        }

        /// <summary>
        /// Blank lines are not skipped here: the first line that fails to parse, a blank one or the
        /// separator included, ends the scan, and the lines after it are dropped.
        /// </summary>
        private void ParseReportsForProperlyExecutedCases(string[] testOutput, List<TestCaseReport> testCaseReports)
        {
            foreach (var testOutputLine in testOutput)
            {
                try
                {
                    var caseReport = ParseUnityTestCaseFromLine(testOutputLine);
                    testCaseReports.Add(caseReport);
                }
                catch
                {
                    break;
                }
            }
        }

        private static TestCaseReport GenerateCaseReportForTimedOutCase(string testExecutableName, List<TestCaseReport> testCaseReports)
        {
            TestCaseReport testCaseReport = new TestCaseReport();
            if (testCaseReports.Count > 0)
            {
                //generate the timedout case report from the last case report.
                TestCaseReport lastCompletedCase = testCaseReports[testCaseReports.Count - 1];
                testCaseReport.FileName = lastCompletedCase.FileName;
                testCaseReport.LineNumber = lastCompletedCase.LineNumber;
                testCaseReport.TestFunction = lastCompletedCase.TestFunction;
                testCaseReport.Message = "Timedout after '" + lastCompletedCase.TestFunction + "'";
            }
            else
            {
                //here we don't have case reports in the output
                string filepath = System.IO.Path.GetDirectoryName(testExecutableName);
                string filename = System.IO.Path.GetFileNameWithoutExtension(testExecutableName) + ".c";
                testCaseReport.FileName = System.IO.Path.Combine(filepath, filename);
                testCaseReport.LineNumber = 1;
                testCaseReport.TestFunction = "Unknown";
                testCaseReport.Message = "Test Timedout at very first case.";
            }
            testCaseReport.Status = TestCaseStatus.Timedout;
            return testCaseReport;
        }

        #endregion
    }
}
