/*
 * Checks UnityTestOutputParser on hand-written Unity output. GetReport insists that the summary
 * agrees with the cases, and TryGetReport turns output that stops early into a timeout.
 */
using System;
using Runner.Core.TestOutputParsers;
using Xunit;

namespace Runner.Tests
{
    public class UnityTestOutputParserTests
    {
        private UnityTestOutputParser _parser = new UnityTestOutputParser();

        [Fact]
        public void ASummaryThatDoesNotMatchItsCasesIsDamaged()
        {
            // These break, in turn, the case count, the word Ignored and the final OK/FAIL line.
            var uncounted   = new[] { "a.c:1:t1:PASS", "a.c:2:t2:PASS", "-----", "3 Tests 0 Failures 0 Ignored", "OK" };
            var mislabelled = new[] { "a.c:1:t1:PASS", "a.c:2:t2:PASS", "-----", "2 Tests 0 Failures 0 Skipped", "OK" };
            var noResult    = new[] { "a.c:1:t1:PASS", "a.c:2:t2:PASS", "-----", "2 Tests 0 Failures 0 Ignored", "DONE" };

            foreach (var output in new[] { uncounted, mislabelled, noResult })
                Assert.Equal("Unity Result Format Damaged", Assert.Throws<ArgumentException>(() => _parser.GetReport("a.exe", output)).Message);
        }

        [Fact]
        public void AFailureMessageKeepsItsColons()
        {
            // Everything after the fourth colon is kept as the message, so "Expected: 3, Was: 2"
            // survives whole.
            var report = _parser.GetReport("a.exe", new[] { "a.c:5:t:FAIL:Expected: 3, Was: 2", "-----", "1 Tests 1 Failures 0 Ignored", "FAIL" });

            var failure = Assert.Single(report.FailedCases);
            Assert.Equal("Expected: 3, Was: 2", failure.Message);
            Assert.Equal(5, failure.LineNumber);
            Assert.False(report.TestPassed);
        }

        [Fact]
        public void AHangIsReportedAfterTheLastCaseThatFinished()
        {
            // Reading stops at the line that does not parse, so t3 is not counted as a pass; a
            // timeout entry follows t2, the last case read.
            var report = _parser.TryGetReport("dir/a.exe", new[] { "a.c:3:t1:PASS", "a.c:7:t2:FAIL:no", "garbage", "a.c:9:t3:PASS" });

            Assert.Equal(new[] { TestCaseStatus.Passed, TestCaseStatus.Failed, TestCaseStatus.Timedout }, Array.ConvertAll(report.TestCaseReports, c => c.Status));
            Assert.Equal("Timedout after 't2'", report.TestCaseReports[2].Message);
            Assert.False(report.TestPassed);

            // With no output at all, one timeout case is reported, and its file name is the
            // executable's path with .c in place of .exe.
            var first = Assert.Single(_parser.TryGetReport("dir/a.exe", new string[0]).TestCaseReports);
            Assert.Equal("Test Timedout at very first case.", first.Message);
            Assert.Equal("dir/a.c", first.FileName);
        }
    }
}
