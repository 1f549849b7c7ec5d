/*
 * Drives the whole program end to end. Each test builds a Workspace of scripted test executables
 * and expectation files, then starts the program through ProgramRun on the workspace's project
 * file plus command-line switches. It then checks the printed marks, the summary text, the exit
 * code or the XML report. Marks are one character per test, in run order: '.' passed, 'F' failed,
 * 't' timed out, 'i' ignored. The exit code is -1 when a switch or a report path is refused, and
 * otherwise counts the failed and timed-out tests.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Runner.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void NoArgumentsPrintsTheUsageAndARejectedSwitchEndsTheRun()
        {
            // With no arguments the program prints its usage, which must show the run_on_simulator
            // switch in its true/false form.
            var usage = ProgramRun.Start();
            Assert.Contains("Usage:", usage.Output);
            Assert.Contains("--run_on_simulator = true/false", usage.Output);

            using (var workspace = new Workspace())
            {
                // Any value other than true/false for run_on_ghost is refused with a message
                // naming the switch, and the run ends with exit code -1.
                var rejected = ProgramRun.Start(workspace.Project(), "--run_on_ghost=maybe");
                Assert.Contains("Invalid value for run_on_ghost", rejected.Output);
                Assert.Equal(-1, rejected.ExitCode);
            }
        }

        [Fact]
        public void RunsEveryGhostTestAndCountsTheFailures()
        {
            using (var workspace = new Workspace())
            {
                workspace.Test("tests/test_a.exe", Workspace.Passing);
                // Because test_b sits below sub/, its dotted name gains that folder:
                // Demo.Host.sub.test_b.
                workspace.Test("tests/sub/test_b.exe", Workspace.Failing);
                // test_c prints one passing case and then sleeps without ever printing a summary,
                // so it is expected to be reported as timed out after 'test_starts', the last case
                // it finished.
                workspace.Test("tests/test_c.exe", new[] { "test_c.c:3:test_starts:PASS" }, "sleep 30");

                var run = ProgramRun.Start(workspace.Project(2000));

                Assert.Equal(".Ft", run.Marks);
                Assert.Contains("Run      : 3    Failures     : 1    Ignored : 1", run.Output);
                Assert.Contains("Timedout : 1    Inconclusive : 0", run.Output);
                // In a failure line, file:line becomes file(line), and the case name and message
                // follow ' : ', indented under the test's dotted name.
                Assert.Contains("Demo.Host.sub.test_b :\n    test_b.c(15):test_rounds : Expected 3 Was 2\n", run.Output);
                Assert.Contains("Demo.Host.test_c :\n    test_c.c(3):test_starts : Timedout after 'test_starts'\n", run.Output);
                // Exit code 2 is the one failed test (test_b) plus the one timed-out test
                // (test_c).
                Assert.Equal(2, run.ExitCode);
            }
        }

        [Fact]
        public void AnExpectedFailureWithItsMessagePasses()
        {
            using (var workspace = new Workspace())
            {
                workspace.Test("tests/test_e.exe", new[] { "test_e.c:15:test_rounds:FAIL:Expected 3 Was 2", "-----", "1 Tests 1 Failures 0 Ignored", "FAIL" });
                // The expected message differs from the printed one only in letter case, yet the
                // case still counts as met.
                workspace.Write("tests/test_e.expectations", "test_rounds:FAIL:expected 3 was 2\n");

                var run = ProgramRun.Start(workspace.Project());

                // A failure that matches its expectation counts as a pass, giving a '.' mark, an
                // OK line and exit code 0.
                Assert.Equal(".", run.Marks);
                Assert.Contains("OK", run.Output);
                Assert.Equal(0, run.ExitCode);
            }
        }

        [Fact]
        public void AnExpectationThatIsNotMetFailsAndSaysWhy()
        {
            using (var workspace = new Workspace())
            {
                workspace.Test("tests/test_e.exe", new[] { "test_e.c:15:test_rounds:FAIL:Expected 3 Was 2", "-----", "1 Tests 1 Failures 0 Ignored", "FAIL" });
                // Here the expected message differs by one digit, so the case fails with a "wrong
                // message" line that quotes both texts.
                workspace.Write("tests/test_e.expectations", "test_rounds:FAIL:Expected 4 Was 2\n");
                workspace.Test("tests/test_f.exe", Workspace.Passing);
                // test_f passes, but its expectation says TIMED_OUT, so it fails with "Expected
                // Timedout but Passed".
                workspace.Write("tests/test_f.expectations", "test_adds:TIMED_OUT\n");

                var run = ProgramRun.Start(workspace.Project());

                Assert.Equal("FF", run.Marks);
                Assert.Contains("test_e.c(15):test_rounds : Failed with wrong message: Expected \"Expected 4 Was 2\" but was \"Expected 3 Was 2\".", run.Output);
                Assert.Contains("test_a.c(8):test_adds : Expected Timedout but Passed.", run.Output);
                Assert.Equal(2, run.ExitCode);
            }
        }

        [Fact]
        public void ATestsRootWithASeparatorAfterTheTagStaysInTheProjectFolder()
        {
            using (var workspace = new Workspace())
            {
                workspace.Test("tests/test_a.exe", Workspace.Passing);
                var project = workspace.Project();
                // Puts a '/' right after the $(ProjectFileRoot) tag; test_a must still be found,
                // so the separator must not send the tests root outside the project folder.
                File.WriteAllText(project, File.ReadAllText(project).Replace("$(ProjectFileRoot)tests", "$(ProjectFileRoot)/tests"));

                var run = ProgramRun.Start(project, "--target=Host");

                Assert.Equal(".", run.Marks);
            }
        }

        /// <summary>
        /// Marks: test_a passes (.), sub/test_b fails (F), the Pic target's test_c has an ignored
        /// case (i); test_a's executable is older than the others.
        /// </summary>
        [Theory]
        [InlineData("--test=test_a;test_c", ".i")]
        [InlineData("--target=Pic", "i")]
        [InlineData("--variant=Debug", ".F")]
        [InlineData("--platform=PIC32", "i")]
        [InlineData("--namespace=sub", "F")]
        [InlineData("--glob=*test_b", "F")]
        [InlineData("--delta=2010-01-01", "Fi")]
        [InlineData("--target=Host --glob=*test_*", ".F")]
        [InlineData("--target=Pic --namespace=sub", "")]
        public void FiltersSelectTheTestsTheyName(string switches, string marks)
        {
            using (var workspace = new Workspace())
            {
                workspace.Test("tests/test_a.exe", Workspace.Passing);
                workspace.Test("tests/sub/test_b.exe", Workspace.Failing);
                workspace.Test("pic/test_c.exe", new[] { "test_c.c:6:test_blinks:IGNORE", "-----", "1 Tests 0 Failures 1 Ignored", "OK" });
                // Backdating test_a's executable is what lets --delta leave it out while test_b
                // and test_c stay in.
                File.SetLastWriteTime(Path.Combine(workspace.Root, "tests", "test_a.exe"), new DateTime(2001, 1, 1));

                // The switches string is split on spaces so one case can pass several filters, and
                // they combine: --target=Pic together with --namespace=sub selects nothing.
                var run = ProgramRun.Start(new[] { workspace.Project() }.Concat(switches.Split(' ')).ToArray());

                Assert.Equal(marks, run.Marks);
                // The Tests line counts the selected tests, one per mark; when there are none, the
                // program also prints "No tests to run.".
                Assert.Contains("Tests   : " + marks.Length + "\n", run.Output);
                if (marks == "") Assert.Contains("No tests to run.", run.Output);
                // Only test_b fails, so the exit code equals the number of 'F' marks.
                Assert.Equal(marks.Count(m => m == 'F'), run.ExitCode);
            }
        }

        /// <summary>
        /// Runs under a culture that writes a decimal comma; su/ is a sibling of sub/ whose name is
        /// a prefix of it.
        /// </summary>
        [Fact]
        public void AnXmlReportNestsTheSuitesAndHasARowForEachExpectedCase()
        {
            using (var workspace = new Workspace())
            {
                workspace.Test("tests/test_a.exe", Workspace.Passing);
                // test_b sleeps before printing, so the sub suite's time should exceed that of su,
                // which is compared below.
                workspace.Test("tests/sub/test_b.exe", Workspace.Failing, "sleep 0.2");
                workspace.Test("tests/su/test_c.exe", Workspace.Passing);
                // test_rounds is expected to PASS but fails, giving a Failure row, and test_later
                // never appears in the output, so it gets an Ignored row.
                workspace.Write("tests/sub/test_b.expectations", "test_parses:PASS\ntest_rounds:PASS\ntest_later:PASS\n");
                var report = Path.Combine(workspace.Root, "report.xml");

                var culture = CultureInfo.CurrentCulture;
                // Under de-DE a plain ToString would write a decimal comma; the finally block
                // restores the culture even if the run throws.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                try { ProgramRun.Start(workspace.Project(), "--xml_report=" + report); }
                finally { CultureInfo.CurrentCulture = culture; }

                var xml     = XDocument.Load(report);
                // Every time attribute except the one on the test-results root must parse as an
                // invariant-culture number.
                var times   = xml.Descendants().Select(e => e.Attribute("time")).Where(t => t != null && t.Parent.Name != "test-results");
                Assert.All(times, t => Assert.True(double.TryParse(t.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out _), t.Value));
                // Walks root test-suite, then results, then the next test-suite, which is the
                // project suite named Demo; its single child suite is the Host target.
                var project = xml.Root.Element("test-suite").Element("results").Element("test-suite");
                var target  = Suites(project).Single();
                Assert.Equal("Demo Host", project.Attribute("name").Value + " " + target.Attribute("name").Value);
                var testA   = Suites(target).Single(s => s.Attribute("name").Value == "test_a");
                var sub     = Suites(target).Single(s => s.Attribute("name").Value == "sub");
                var su      = Suites(target).Single(s => s.Attribute("name").Value == "su");
                var testB   = Suites(sub).Single();
                // test_b's failure makes sub fail, but su, whose name is a prefix of sub, stays
                // Success, so folders are grouped by whole name.
                Assert.Equal("Success Failure Failure Success", testA.Attribute("result").Value + " " + sub.Attribute("result").Value + " " + testB.Attribute("result").Value + " " + su.Attribute("result").Value);
                Assert.True(double.Parse(sub.Attribute("time").Value, CultureInfo.InvariantCulture) > double.Parse(su.Attribute("time").Value, CultureInfo.InvariantCulture));
                var rows    = testB.Element("results").Elements("test-case").Select(c => c.Attribute("name").Value + "=" + c.Attribute("result").Value);
                // Row names are the test's dotted path, then "[g] " and the case name, listed in
                // the order of the expectations file.
                Assert.Equal(new[] { "Demo.Host.sub.test_b.[g] test_parses=Success", "Demo.Host.sub.test_b.[g] test_rounds=Failure", "Demo.Host.sub.test_b.[g] test_later=Ignored" }, rows);

                // A report path under out/ is refused, and the run ends with -1.
                Assert.Equal(-1, ProgramRun.Start(workspace.Project(), "--xml_report=out/report.xml").ExitCode);
            }
        }

        /// <summary>
        /// Returns the test-suite elements inside a suite's results element; a suite with no
        /// results element throws.
        /// </summary>
        private static XElement[] Suites(XElement suite)
        {
            return suite.Element("results").Elements("test-suite").ToArray();
        }
    }
}
