using Xunit;

namespace Runner.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void NoArgumentsPrintsTheUsageAndARejectedSwitchEndsTheRun()
        {
            var usage = ProgramRun.Start();
            Assert.Contains("Usage:", usage.Output);
            Assert.Contains("--run_on_simulator = true/false", usage.Output);

            using (var workspace = new Workspace())
            {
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
                workspace.Test("test_a.exe", Workspace.Passing);
                workspace.Test("sub/test_b.exe", Workspace.Failing);
                workspace.Test("test_c.exe", new[] { "test_c.c:3:test_starts:PASS" }, "sleep 30");

                var run = ProgramRun.Start(workspace.Project(2000));

                Assert.Equal(".Ft", run.Marks);
                Assert.Contains("Run      : 3    Failures     : 1    Ignored : 1", run.Output);
                Assert.Contains("Timedout : 1    Inconclusive : 0", run.Output);
                Assert.Contains("Demo.Host.sub.test_b :\n    test_b.c(15):test_rounds : Expected 3 Was 2\n", run.Output);
                Assert.Contains("Demo.Host.test_c :\n    test_c.c(3):test_starts : Timedout after 'test_starts'\n", run.Output);
                Assert.Equal(2, run.ExitCode);
            }
        }

        [Fact]
        public void AnExpectedFailureWithItsMessagePasses()
        {
            using (var workspace = new Workspace())
            {
                workspace.Test("test_e.exe", new[] { "test_e.c:15:test_rounds:FAIL:Expected 3 Was 2", "-----", "1 Tests 1 Failures 0 Ignored", "FAIL" });
                workspace.Write("test_e.expectations", "test_rounds:FAIL:expected 3 was 2\n");

                var run = ProgramRun.Start(workspace.Project());

                Assert.Equal(".", run.Marks);
                Assert.Contains("OK", run.Output);
                Assert.Equal(0, run.ExitCode);
            }
        }
    }
}
