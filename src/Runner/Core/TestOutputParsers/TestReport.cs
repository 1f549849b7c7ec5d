/*
 * Holds the result of one test executable. TestCaseReport stands for each case line, TestSummary
 * for the counts the output states, and TestReport ties them together with the pass flag,
 * execution status and time. TestReport's case counts are worked out from TestCaseReports on every
 * read, so they can differ from the stated TestSummary. The Tag set on a TestReport is pushed onto
 * its case reports. FindTestCaseReport looks a case up by function name, falling back to the
 * timed-out entry UnityTestOutputParser.TryGetReport appends.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Runner.Core.TestOutputParsers
{
    public class TestCaseReport
    {
        public string FileName { get; set; }
        public int LineNumber { get; set; }
        public string TestFunction { get; set; }
        public TestCaseStatus Status { get; set; }
        public string Message { get; set; }
        public string Tag { get; set; }

        public TestCaseReport()
        {
        }
        public TestCaseReport(string filename, int lineNumber, string testFunctionName, TestCaseStatus status, string message)
        {
            this.FileName = filename;
            this.LineNumber = lineNumber;
            this.TestFunction = testFunctionName;
            this.Status = status;
            this.Message = message;
        }

        /// <summary>
        /// Compares file, line, message and function only, so two reports that differ just in
        /// Status or Tag are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var report = obj as TestCaseReport;
            if (report == null)
                return false;

            if (this.FileName == report.FileName &&
                 this.LineNumber == report.LineNumber &&
                 this.Message == report.Message &&
                 this.TestFunction == report.TestFunction)
                return true;
            return false;
        }

    }

    public class TestSummary
    {
        public int CasesRun { get; set; }
        public int CasesFailed { get; set; }
        public int CasesIgnored { get; set; }

        public TestSummary()
        {
        }

        public TestSummary(int casesRun, int casesFailed, int casesIgnored)
        {
            this.CasesRun = casesRun;
            this.CasesFailed = casesFailed;
            this.CasesIgnored = casesIgnored;
        }
    }

    public class TestReport
    {
        private string _tag;

        //runner file or test file
        public string Tag
        {
            get
            {
                return _tag;
            }
            // Copies the value onto the case reports present now; case reports assigned later keep
            // their own Tag, so TestCaseReports has to be set first.
            set
            {
                if (this.TestCaseReports != null)
                {
                    foreach (TestCaseReport caseReport in this.TestCaseReports)
                        caseReport.Tag = value;
                }
                _tag = value;
            }
        }
        public string ExecutableName { get; set; }
        public TestCaseReport[] TestCaseReports { get; set; }
        public TestSummary TestSummary { get; set; }
        public bool TestPassed { get; set; }
        public ExecutionStatus ExecutionStatus { get; set; }
        public TimeSpan ExecutionTime { get; set; }

        /// <summary>
        /// Builds a new array on each read; it is empty, not null, when there are no case reports.
        /// </summary>
        public TestCaseReport[] FailedCases
        {
            get
            {
                List<TestCaseReport> failedReports = new List<TestCaseReport>();
                if (TestCaseReports != null && TestCaseReports.Length != 0)
                {
                    foreach (var caseReport in TestCaseReports)
                        if (caseReport.Status == TestCaseStatus.Failed)
                            failedReports.Add(caseReport);
                }
                return failedReports.ToArray();
            }
        }
        public TestCaseReport[] IgnoredCases
        {
            get
            {
                List<TestCaseReport> ignoredReports = new List<TestCaseReport>();
                if (TestCaseReports != null && TestCaseReports.Length != 0)
                {
                    foreach (var caseReport in TestCaseReports)
                        if (caseReport.Status == TestCaseStatus.Ignored)
                            ignoredReports.Add(caseReport);
                }
                return ignoredReports.ToArray();
            }
        }

        public int TotalCases
        {
            get
            {
                // Counts every entry whatever its status, Ignored and Unknown included.
                return (TestCaseReports == null ? 0 : TestCaseReports.Length);
            }
        }
        /// <summary>
        /// Counts cases that actually ran: Passed, Failed and Timedout. Example: 2 passed, 1
        /// failed, 1 ignored and 1 timed-out entry give TotalCases 5 and TotalCaseRuns 4.
        /// </summary>
        public int TotalCaseRuns
        {
            get
            {
                int totalCaseRuns = 0;

                if (TestCaseReports != null)
                {
                    foreach (var caseReport in TestCaseReports)
                        if (caseReport.Status == TestCaseStatus.Passed || caseReport.Status == TestCaseStatus.Failed || caseReport.Status == TestCaseStatus.Timedout)
                            totalCaseRuns++;
                }
                return totalCaseRuns;
            }
        }
        public int TotalFailedCases
        {
            get
            {
                return this.FailedCases.Length;
            }
        }
        public int TotalIgnoredCases
        {
            get
            {
                return this.IgnoredCases.Length;
            }
        }
        /// <summary>
        /// Counts Unknown-status entries only; like the other totals, it is 0 when TestCaseReports
        /// is null.
        /// </summary>
        public int TotalUnknownCases
        {
            get
            {
                int unknownCases = 0;

                if (TestCaseReports != null)
                    foreach (var caseReport in TestCaseReports)
                        if (caseReport.Status == TestCaseStatus.Unknown)
                            unknownCases++;
                return unknownCases;
            }
        }

        public TestReport(string testExecutableName)
        {
            this.ExecutableName = testExecutableName;
        }

        public TestReport(string testExecutableName, TestCaseReport[] testCaseReports, TestSummary testSummaryReport, bool testPassed)
            : this(testExecutableName)
        {
            this.TestCaseReports = testCaseReports;
            this.TestSummary = testSummaryReport;
            this.TestPassed = testPassed;
        }

        public TestReport(string testExecutableName, TestCaseReport[] testCaseReports, TestSummary testSummaryReport, bool testPassed, ExecutionStatus executionStatus)
            : this(testExecutableName, testCaseReports, testSummaryReport, testPassed)
        {
            this.ExecutionStatus = executionStatus;
        }

        /// <summary>
        /// The case array is new but holds the same TestCaseReport objects, so changing a case
        /// through the copy changes the original too; the summary is a new object. Tag is set last
        /// so it is pushed onto the copied cases.
        /// </summary>
        public TestReport(TestReport report)
        {
            this.ExecutableName = report.ExecutableName;
            if (report.TestCaseReports != null)
            {
                List<TestCaseReport> caseReports = new List<TestCaseReport>(report.TestCaseReports.Length);
                foreach (var caseReport in report.TestCaseReports)
                    caseReports.Add(caseReport);
                this.TestCaseReports = caseReports.ToArray();
            }
            if (report.TestSummary != null)
                this.TestSummary = new TestSummary(report.TestSummary.CasesRun, report.TestSummary.CasesFailed, report.TestSummary.CasesIgnored);
            this.TestPassed = report.TestPassed;
            this.ExecutionStatus = report.ExecutionStatus;
            this.ExecutionTime = report.ExecutionTime;
            this.Tag = report.Tag;
        }
        public TestCaseReport FindTestCaseReport(string testCase)
        {
            if (testCase == null)
                throw new ArgumentException("testCase passed null.");

            // Example: entries a (Passed), b (Passed) and a timed-out entry named b with message
            // "Timedout after 'b'". Looking up "b" returns the passed b at index 1 and "a" returns
            // index 0. Looking up "c" reaches index 2 and, with no later entry named c, gets the
            // timed-out entry.
            if (this.TestCaseReports != null)
            {
                //look for it in the report.
                for (int i = 0; i < this.TestCaseReports.Length; i++)
                {
                    if (this.TestCaseReports[i].TestFunction == testCase)
                        return this.TestCaseReports[i];

                    // A timed-out entry copies the previous case's function name, so the first
                    // match above returns the completed case; a case that no entry names, such as
                    // the one that hung, gets the timed-out entry.
                    if (i > 0 && this.TestCaseReports[i].Status == TestCaseStatus.Timedout && this.TestCaseReports[i].Message == "Timedout after '" + this.TestCaseReports[i - 1].TestFunction + "'"
                        && Array.FindIndex(this.TestCaseReports, i + 1, r => r.TestFunction == testCase) < 0)
                        return this.TestCaseReports[i];
                }
            }
            return null;
        }
    }
}
