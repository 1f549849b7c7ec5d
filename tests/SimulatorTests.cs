/*
 * Runs the program with --run_on_simulator so that .elf builds under pic/ go through the MDB tool,
 * beside the .exe ghost builds when those are also enabled. Simulator output is wrapped with
 * Workspace.OverUart, and the results of both runs of one test name are shown under a single entry
 * and a single mark. The tests check the marks, summaries, the tool log order, the XML rows and
 * the joining of lines that the tool split.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Runner.Tests
{
    /// <summary>
    /// Runs on the MDB stand-in in stubs/mdb; the Pic target's tests are below pic/.
    /// </summary>
    public class SimulatorTests
    {
        /// <summary>
        /// BlinksOnHost is plain Unity output for an .exe, and Blinks wraps the same lines with
        /// OverUart for an .elf.
        /// </summary>
        private static readonly string[] BlinksOnHost = { "test_d.c:4:test_blinks:PASS", "-----", "1 Tests 0 Failures 0 Ignored", "OK" };
        private static readonly string[] Blinks       = Workspace.OverUart(BlinksOnHost);

        [Fact]
        public void RunsTheSimulatorBuildsBesideTheHostBuilds()
        {
            using (var workspace = new Workspace())
            {
                workspace.Test("pic/test_c.exe", Workspace.Failing);
                workspace.Test("pic/test_c.elf", Workspace.OverUart("test_c.c:4:test_lights:FAIL:Led off", "-----", "1 Tests 1 Failures 0 Ignored", "FAIL"));
                workspace.Test("pic/test_d.elf", Blinks);
                // test_h passes one case and then sleeps, so it is expected to time out after
                // 'test_starts'.
                workspace.Test("pic/test_h.elf", new[] { "{{{{!@#$", "test_h.c:3:test_starts:PASS" }, "sleep 30");
                var project = workspace.Project(5000, 1500);

                var both = ProgramRun.Start(project, "--run_on_simulator=true");

                Assert.Equal(".Ft", both.Marks);
                Assert.Contains("Run      : 3    Failures     : 1    Ignored : 1", both.Output);
                Assert.Contains("Timedout : 1    Inconclusive : 0", both.Output);
                // test_c's entry lists the ghost failure first and then the simulator failure; the
                // ghost one keeps the test_b.c file name that Workspace.Failing prints.
                Assert.Contains("Demo.Pic.test_c :\n    test_b.c(15):test_rounds : Expected 3 Was 2\n    test_c.c(4):test_lights : Led off\n", both.Output);
                Assert.Contains("Demo.Pic.test_h :\n    test_h.c(3):test_starts : Timedout after 'test_starts'\n", both.Output);
                Assert.Equal(2, both.ExitCode);

                // With run_on_ghost=false the .exe builds are skipped, so only the simulator
                // failure appears, followed by a blank line.
                var simulatorOnly = ProgramRun.Start(project, "--run_on_simulator=true", "--run_on_ghost=false", "--test=test_c");

                Assert.Equal("F", simulatorOnly.Marks);
                Assert.Contains("Demo.Pic.test_c :\n    test_c.c(4):test_lights : Led off\n\n", simulatorOnly.Output);
            }
        }

        [Fact]
        public void TheToolLogShowsTheRawSimulatorLines()
        {
            using (var workspace = new Workspace())
            {
                workspace.Test("pic/test_d.elf", Blinks);
                var elf = Path.Combine(workspace.Root, "pic", "test_d.elf");

                var run = ProgramRun.Start(workspace.Project(), "--run_on_simulator=true", "--toollog");

                var expected = new[]
                {
                    "MDB: Tool Loaded.", "    MDB: Running file '" + elf + "'.", "        >Running", "        test_d.c:4:test_blinks:PASS",
                    "    MDB: File Run over: '" + elf + "'.", "MDB: Tool Unloaded.", "."
                };
                // Each expected line must appear exactly, and the IndexOf positions must rise in
                // order; the indentation shows tool loading, each file run, and the raw output
                // lines.
                var lines = run.Output.Split('\n');
                var at    = expected.Select(line => System.Array.IndexOf(lines, line)).ToArray();
                Assert.DoesNotContain(-1, at);
                Assert.Equal(at.OrderBy(i => i), at);
            }
        }

        [Fact]
        public void AnXmlReportOfASimulatorRunHasSimulatorRows()
        {
            using (var workspace = new Workspace())
            {
                workspace.Test("pic/test_d.exe", BlinksOnHost);
                workspace.Test("pic/test_d.elf", Blinks);
                workspace.Write("pic/test_d.expectations", "test_blinks:PASS\n");
                var report = Path.Combine(workspace.Root, "report.xml");

                ProgramRun.Start(workspace.Project(), "--run_on_simulator=true", "--xml_report=" + report);

                var rows = XDocument.Load(report).Descendants("test-case").Select(c => c.Attribute("name").Value + "=" + c.Attribute("result").Value);
                // Each run of test_d gives its own row: [g] for the ghost run, then [s] for the
                // simulator run.
                Assert.Equal(new[] { "Demo.Pic.test_d.[g] test_blinks=Success", "Demo.Pic.test_d.[s] test_blinks=Success" }, rows);
            }
        }

        [Fact]
        public void ALineThatMdbBrokeInTwoIsJoinedAgain()
        {
            using (var workspace = new Workspace())
            {
                // The tool breaks the failure message in two, with the rest on a line starting
                // with '>'; the parser must join that rest back on without the '>'.
                workspace.Test("pic/test_d.elf", Workspace.OverUart("test_d.c:4:test_blinks:FAIL:Expected the led to be o", ">n", "-----", "1 Tests 1 Failures 0 Ignored", "FAIL"));

                var run = ProgramRun.Start(workspace.Project(), "--run_on_simulator=true");

                Assert.Contains("test_d.c(4):test_blinks : Expected the led to be on\n", run.Output);
            }
        }
    }
}
