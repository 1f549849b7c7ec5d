/*
 * Collects the per-test CompositeTestReports of one suite run and derives every count and status
 * from that list on each read. Nothing is cached, so values follow whatever has been stored so
 * far. TestSuiteRunner stores one report per test and reads SuiteStatus between tests to describe
 * progress. Test-level totals count reports by CompositeStatus, while case-level totals add up the
 * matching counts of each report.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Runner.Core.TestOutputParsers;

namespace Runner.Core.Suites
{
    public class TestSuiteReport : ITestSuiteModifiableReport, ITestSuiteReadableReport
    {
        List<CompositeTestReport> _reports;

        /// <summary>
        /// Returns a new array on each call, so callers cannot add to or remove from the stored
        /// list.
        /// </summary>
        public CompositeTestReport[] Reports
        {
            get
            {
                return _reports.ToArray();
            }
        }

        /// <summary>
        /// Counts reports, so one per test run, not one per case.
        /// </summary>
        public int TotalRuns
        {
            get
            {
                return _reports.Count;
            }
        }
        public int TotalFailed
        {
            get
            {
                int totalFailures = 0;
                foreach (var rep in _reports)
                    if (rep.CompositeStatus == CompositeTestStatus.Failed)
                        totalFailures++;
                return totalFailures;
            }
        }
        public int TotalTimedout
        {
            get
            {
                int totalTimedout = 0;
                foreach (var rep in _reports)
                    if (rep.CompositeStatus == CompositeTestStatus.Timedout)
                        totalTimedout++;
                return totalTimedout;
            }
        }
        public int TotalInconclusive
        {
            get
            {
                int totalInconclusive = 0;
                foreach (var rep in _reports)
                    if (rep.CompositeStatus == CompositeTestStatus.Inconclusive)
                        totalInconclusive++;
                return totalInconclusive;
            }
        }
        /// <summary>
        /// True once any report has a status other than Passed; false for an empty report.
        /// </summary>
        public bool SuiteFailed
        {
            get
            {
                foreach (var rep in _reports)
                    if (rep.CompositeStatus != CompositeTestStatus.Passed)
                        return true;
                return false;
            }
        }
        /// <summary>
        /// Takes the report status with the greatest underlying value, starting from Unknown's
        /// value and casting between the two enums, so it relies on SuiteStatus and
        /// CompositeTestStatus sharing values. With no reports, or none above Unknown's value, the
        /// result stays Unknown. Example: statuses with values 1, 3 and 2 give the SuiteStatus with
        /// value 3.
        /// </summary>
        public SuiteStatus SuiteStatus
        {
            get
            {
                SuiteStatus suiteStatus = SuiteStatus.Unknown;
                if (_reports.Count > 0)
                {
                    foreach (var rep in _reports)
                    {
                        if (rep.CompositeStatus > (CompositeTestStatus)suiteStatus)
                            suiteStatus = (SuiteStatus)rep.CompositeStatus;
                    }
                }
                return suiteStatus;
            }
        }
        /// <summary>
        /// Adds up each report's TimeConsumed; an empty report gives a zero TimeSpan.
        /// </summary>
        public TimeSpan TimeConsumed
        {
            get
            {
                TimeSpan time = new TimeSpan();
                if (this.Reports != null)
                    foreach (var rep in this.Reports)
                        time += rep.TimeConsumed;
                return time;
            }
        }
        /// <summary>
        /// Adds up each report's own total; for example, reports with 4 and 6 cases give 10.
        /// </summary>
        public int TotalCases
        {
            get
            {
                int totalCases = 0;
                foreach (var rep in _reports)
                    totalCases += rep.TotalCases;
                return totalCases;
            }
        }
        public int TotalCaseRuns
        {
            get
            {
                int totalCaseRuns = 0;
                foreach (var rep in _reports)
                    totalCaseRuns += rep.TotalCaseRuns;
                return totalCaseRuns;
            }
        }
        public int TotalFailedCases
        {
            get
            {
                int totalFailedCases = 0;
                foreach (var rep in _reports)
                    totalFailedCases += rep.TotalFailedCases;
                return totalFailedCases;
            }
        }
        public int TotalIgnoredCases
        {
            get
            {
                int totalIgnoredCases = 0;
                foreach (var rep in _reports)
                    totalIgnoredCases += rep.TotalIgnoredCases;
                return totalIgnoredCases;
            }
        }
        public int TotalUnknownCases
        {
            get
            {
                int totalUnknownCases = 0;
                foreach (var rep in _reports)
                    totalUnknownCases += rep.TotalUnknownCases;
                return totalUnknownCases;
            }
        }

        public DateTime ExecutionDateTimeStamp { get; set; }
        public string ProjectName { get; set; }

        public TestSuiteReport()
        {
            this._reports = new List<CompositeTestReport>();
        }
        /// <summary>
        /// Rejects null with an ArgumentException; otherwise appends, keeping run order.
        /// </summary>
        public void StoreReport(CompositeTestReport report)
        {
            if (report == null)
                throw new ArgumentException("report passed null.");
            this._reports.Add(report);
        }
        /// <summary>
        /// Appends all entries in array order; only a null array is rejected.
        /// </summary>
        public void StoreReports(CompositeTestReport[] reports)
        {
            if (reports == null)
                throw new ArgumentException("IndividualReports passed null.");
            this._reports.AddRange(reports);
        }
    }
}
