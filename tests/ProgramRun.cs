using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Ninject;
using Runner.Core;
using Runner.CUI;
using SystemInterface;

namespace Runner.Tests
{
    /// <summary>
    /// Runs the program as Main joins it, with a console that records what is printed.
    /// </summary>
    internal class ProgramRun : IConsole
    {
        private StringBuilder _text = new StringBuilder();

        public string Output { get { return _text.ToString(); } }
        public int ExitCode { get; private set; }

        public static ProgramRun Start(params string[] args)
        {
            var run     = new ProgramRun();
            var kernel  = new StandardKernel(new CoreBindings(), new CUIBindings());
            kernel.Bind<IConsole>().ToConstant(run);
            var booting = new BootingClass(kernel.Get<IConsole>(), kernel);
            booting.AppBoot(args);
            run.ExitCode = booting.ExitCode;
            return run;
        }

        /// <summary>
        /// The progress marks, sorted, since tests run in the order the folder lists them.
        /// </summary>
        public string Marks
        {
            get
            {
                var lines   = Output.Split('\n');
                var index   = Array.FindIndex(lines, l => l.StartsWith("Tests   :"));
                var marks   = lines[index + 2].ToCharArray();
                Array.Sort(marks);
                return new string(marks);
            }
        }

        public void Write(string value)     { _text.Append(value); }
        public void Write(char value)       { _text.Append(value); }
        public void WriteLine(string value) { _text.Append(value).Append('\n'); }
        public void WriteLine()             { _text.Append('\n'); }
    }

    /// <summary>
    /// A temporary project "Demo": target "Host" (Debug, PC) has its tests below tests/, target
    /// "Pic" (Release, PIC32, run on the MDB stand-in) below pic/. Tests are shell scripts.
    /// </summary>
    internal class Workspace : IDisposable
    {
        public string Root { get; private set; }

        public Workspace()
        {
            Root = Path.Combine(Path.GetTempPath(), "runner-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(Root, "tests"));
        }

        public string Project(int ghostTimeout = 5000, int simulatorTimeout = 5000)
        {
            var path = Path.Combine(Root, "project.xml");
            File.WriteAllText(path,
                "<ProjectInfo><Name>Demo</Name><Targets><TargetInfo><Name>Host</Name><Variant>Debug</Variant>" +
                "<Platform>PC</Platform><TestsRootPath>$(ProjectFileRoot)tests</TestsRootPath>" +
                "<GhostTimeoutPeriod>" + ghostTimeout + "</GhostTimeoutPeriod></TargetInfo>" +
                "<TargetInfo><Name>Pic</Name><Variant>Release</Variant><Platform>PIC32</Platform>" +
                "<CPU>PIC32MX795F512L</CPU><CPUMake>MCHP</CPUMake><TestsRootPath>$(ProjectFileRoot)pic</TestsRootPath>" +
                "<GhostTimeoutPeriod>" + ghostTimeout + "</GhostTimeoutPeriod>" +
                "<SimulatorTimeoutPeriod>" + simulatorTimeout + "</SimulatorTimeoutPeriod></TargetInfo></Targets>" +
                "<Variants><VariantInfo><Name>Debug</Name></VariantInfo><VariantInfo><Name>Release</Name></VariantInfo></Variants>" +
                "<Platforms><string>PC</string><string>PIC32</string></Platforms>" +
                "<PossibleToolPaths><string>" + MdbFolder() + "</string></PossibleToolPaths></ProjectInfo>");
            return path;
        }

        /// <summary>
        /// The checkout's stubs/mdb, found above the test assembly.
        /// </summary>
        private static string MdbFolder()
        {
            var folder = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(folder, "stubs", "mdb", "mdb.bat")))
                folder = Path.GetDirectoryName(folder.TrimEnd(Path.DirectorySeparatorChar));
            return Path.Combine(folder, "stubs", "mdb");
        }

        /// <summary>
        /// Writes an executable script, its path relative to the workspace, that prints the given
        /// Unity lines, then runs the given shell line.
        /// </summary>
        public void Test(string relativePath, string[] unityLines, string then = "")
        {
            var path = Path.Combine(Root, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "#!/bin/sh\nprintf '%s\\n' '" + string.Join("' '", unityLines) + "'\n" + then + "\n");
            File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        }

        public void Write(string relativePath, string content)
        {
            File.WriteAllText(Path.Combine(Root, relativePath), content);
        }

        /// <summary>
        /// Unity lines as a simulator build prints them over its UART, between the markers.
        /// </summary>
        public static string[] OverUart(params string[] unityLines)
        {
            var lines = new List<string> { "{{{{!@#$" };
            lines.AddRange(unityLines);
            lines.Add("$#@!}}");
            return lines.ToArray();
        }

        public void Dispose()
        {
            Directory.Delete(Root, true);
        }

        public static readonly string[] Passing = { "test_a.c:8:test_adds:PASS", "-----", "1 Tests 0 Failures 0 Ignored", "OK" };

        public static readonly string[] Failing =
        {
            "test_b.c:9:test_parses:PASS", "test_b.c:15:test_rounds:FAIL:Expected 3 Was 2", "test_b.c:21:test_later:IGNORE",
            "-----", "3 Tests 1 Failures 1 Ignored", "FAIL"
        };
    }
}
