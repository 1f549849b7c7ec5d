/*
 * Gathers the per-platform reports of one test and derives totals, time and an overall status from
 * them. Every derived property reads IndividualReports; IndividualReportsRaw is only stored here.
 * Time and status each combine a value set through the property with what the individual reports
 * contribute, so setting them does not replace the computed part. Lookups by tag and by case name
 * scan the individual reports in order, and a null report array behaves like an empty one.
 */
using System;
using System.Collections.Generic;

namespace Runner.Core.TestOutputParsers
{
    public class CompositeTestReport
    {
        #region Public properties
        public string TestFullName
        {
            get;
            set;
        }

        public string NameSpace
        {
            get;
            set;
        }

        public TestReport[] IndividualReports
        {
            get;
            set;
        }
        public TestReport[] IndividualReportsRaw
        {
            get;
            set;
        }

        /// <summary>
        /// The setter stores a base span and the getter adds every report's execution time to it.
        /// Example: a base of zero with reports of 2 and 3 seconds reads back as 5 seconds.
        /// </summary>
        public TimeSpan TimeConsumed
        {
            get 
            {
                TimeSpan time = _timeSpan;
                if (IndividualReports != null)
                {
                    foreach (TestReport report in IndividualReports)
                        time += report.ExecutionTime;
                }
                return time;
            }
            set
            {
                _timeSpan = value;
            }
        }
        /// <summary>
        /// Starts from the stored status, Unknown unless set, and keeps the highest enum value
        /// seen, so the reports can raise a set status but never lower it.
        /// </summary>
        public CompositeTestStatus CompositeStatus
        {
            get
            {
                CompositeTestStatus status = _status;
                if (IndividualReports != null)
                {
                    foreach (TestReport report in IndividualReports)
                    {
                        CompositeTestStatus current_status = status;
                        // A passing report with ignored cases counts as Ignored. An execution
                        // state not handled here leaves the running status unchanged.
                        if (report.ExecutionStatus == ExecutionStatus.ExecutedProperly)
                        {
                            if (report.TestPassed)
                            {
                                if (report.IgnoredCases.Length > 0)
                                    current_status = CompositeTestStatus.Ignored;
                                else
                                    current_status = CompositeTestStatus.Passed;
                            }
                            else
                                current_status = CompositeTestStatus.Failed;
                        }
                        else if (report.ExecutionStatus == ExecutionStatus.Inconclusive)
                            current_status = CompositeTestStatus.Inconclusive;
                        else if (report.ExecutionStatus == ExecutionStatus.Timedout)
                            current_status = CompositeTestStatus.Timedout;
                        if (current_status > status)
                            status = current_status;
                        
                    }
                }
                return status;
            }
            set
            {
                _status = value;
            }
        }
        /// <summary>
        /// This and the other totals below sum one counter over all individual reports and give
        /// zero when there are none; the formatter divides the composite time by this count, so the
        /// cases of both platforms are included.
        /// </summary>
        public int TotalCases
        {
            get
            {
                int count = 0;
                if (IndividualReports != null)
                {
                    foreach (TestReport report in IndividualReports)
                        count += report.TotalCases;
                }
                return count;
            }
        }
        public int TotalCaseRuns
        {
            get
            {
                int count = 0;
                if (IndividualReports != null)
                {
                    foreach (TestReport report in IndividualReports)
                        count += report.TotalCaseRuns;
                }
                return count;
            }
        }

        public int TotalFailedCases
        {
            get
            {
                int count = 0;
                if (IndividualReports != null)
                {
                    foreach (TestReport report in IndividualReports)
                        count += report.TotalFailedCases;
                }
                return count;
            }
        }
        public int TotalIgnoredCases
        {
            get
            {
                int count = 0;
                if (IndividualReports != null)
                {
                    foreach (TestReport report in IndividualReports)
                        count += report.TotalIgnoredCases;
                }
                return count;
            }
        }
        public int TotalUnknownCases
        {
            get
            {
                int count = 0;
                if (IndividualReports != null)
                {
                    foreach (TestReport report in IndividualReports)
                        count += report.TotalUnknownCases;
                }
                return count;
            }
        }
        #endregion
        #region Methods
        /// <summary>
        /// Returns every case with the given status whose tag matches case-insensitively; reports
        /// without case reports are skipped.
        /// </summary>
        public TestCaseReport[] GetCases(TestCaseStatus status, string tag)
        {
            TestReport[] individualReports = IndividualReports;
            List<TestCaseReport> cases = new List<TestCaseReport>();
            if (individualReports != null)
            {
                foreach (TestReport testReport in individualReports) if (testReport.TestCaseReports != null)
                {
                    foreach (TestCaseReport caseReport in testReport.TestCaseReports) if (caseReport.Status == status)
                    {
                        // With no tag given, a case's own tag is compared with itself; both sides
                        // are compared in lower case.
                        string tagToUse = (string.IsNullOrEmpty(tag)? caseReport.Tag : tag)?.ToLower();
                        // A null or empty tag therefore accepts every case of that status, tagged
                        // or not, while a given tag never matches a case whose tag is null.
                        string caseTag = caseReport.Tag == null ? null : caseReport.Tag.ToLower();
                        if (tagToUse == caseTag)
                            cases.Add(caseReport);
                    }
                }
            }
            return cases.ToArray();
        }

        /// <summary>
        /// Returns the highest case status found for that name across all reports, or Unknown if no
        /// report has the case; a null name raises ArgumentException.
        /// </summary>
        public TestCaseStatus GetCompositeTestCaseStatus(string testCase)
        {
            if (testCase == null)
                throw new ArgumentException("testCase passed null.");
            TestCaseStatus status = TestCaseStatus.Unknown;
            if (IndividualReports != null)
            {
                foreach (TestReport report in IndividualReports)
                {
                    TestCaseReport caseReport = report.FindTestCaseReport(testCase);
                    if (caseReport != null)
                        if (caseReport.Status > status)
                            status = caseReport.Status;
                }
            }
            return status;
        }

        /// <summary>
        /// gets a report from individual reports that matches the tag.
        /// </summary>
        /// <param name="tag"></param>
        /// <returns></returns>
        public TestReport GetReport(string tag)
        {
            if (tag == null)
                throw new ArgumentException("tag passed null.");
            // Matching is case-insensitive and the first matching report wins; null is returned
            // when none matches, which the formatter treats as a run that did not take place.
            tag = tag.ToLower();
            if (IndividualReports != null)
            {
                foreach (TestReport report in IndividualReports)
                    if (report.Tag.ToLower() == tag)
                        return report;
            }
            return null;
        }
               
        #endregion

        #region Data members

        /// <summary>
        /// Base values to which TimeConsumed and CompositeStatus add what the reports contribute.
        /// </summary>
        private TimeSpan _timeSpan = new TimeSpan();
        private CompositeTestStatus _status = CompositeTestStatus.Unknown;

        #endregion
    }
}
