/*
 * Holds a suite's inputs and the event data TestSuiteRunner raises while running it.
 * SuiteStatusEventArgs carries the status, test and reports at each point, and its constructors
 * chain so each adds one field to the one before.
 */
using System;
using Runner.Core;
using Runner.Core.TestOutputParsers;
using Runner.Core.PlatformRunners;

namespace Runner.Core.Suites
{
    public class TestSuite
    {
        public string ProjectName { get; set; }
        public Test[] Tests { get; set; }
        public ISimulatorRunner[] SimulationTools { get; set; }
        public string[] PossibleToolPaths { get; set; }
    }

    public class SuiteStatusEventArgs : EventArgs
    {
        public SuiteStatus Status { get; set; }
        public Test Test { get; set; }
        public CompositeTestReport Report { get; set; }
        public TestSuiteReport SuiteReport { get; set; }
        /// <summary>
        /// Set by a handler to stop the suite; the runner reads it back after raising the
        /// suite-started and per-test events.
        /// </summary>
        public bool Cancelled { get; set; }

        public SuiteStatusEventArgs() { }
        public SuiteStatusEventArgs(SuiteStatus status)
        {
            this.Status = status;
        }
        public SuiteStatusEventArgs(SuiteStatus status, Test test)
            : this(status)
        {
            this.Test = test;
        }
        public SuiteStatusEventArgs(SuiteStatus status, Test test, CompositeTestReport report)
            : this(status, test)
        {
            this.Report = report;
        }
        public SuiteStatusEventArgs(SuiteStatus status, Test test, CompositeTestReport report, TestSuiteReport suiteReport)
            : this(status, test, report)
        {
            this.SuiteReport = suiteReport;
        }
    }
}
