using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using SystemInterface.Diagnostics;

namespace Runner.Core.PlatformRunners
{
    /// <summary>
    /// Runs a test executable on the host and collects its standard output lines. The same
    /// process wrapper is started again for every test.
    /// </summary>
    public class GhostPlatformRunner : IPlatformRunner
    {
        private IProcess _process;
        private List<string> _output = new List<string>();

        public int TimeoutPeriod { get; set; }
        public bool ExecutedProperly { get; private set; }
        public bool Timedout { get; private set; }

        public GhostPlatformRunner(IProcess process)
        {
            if (process == null)
                throw new ArgumentException("process passed null.");
            _process = process;
            _process.StartInfo.UseShellExecute = false;
            _process.StartInfo.CreateNoWindow = true;
            _process.StartInfo.RedirectStandardOutput = true;
            _process.OutputDataReceived += CollectOutput;
        }

        /// <summary>
        /// Waits at most TimeoutPeriod milliseconds; a test still running then is killed with what
        /// it started, and the lines it printed so far are returned.
        /// </summary>
        public string[] RunTest(string file, object parameters)
        {
            if (file == null)
                throw new ArgumentException("file passed null.");
            if (TimeoutPeriod < 1)
                throw new ArgumentException("TimeoutPeriod can't be less than 1.");
            ExecutedProperly = false;
            Timedout = false;
            _output = new List<string>();
            _process.StartInfo.FileName = file;
            try
            {
                _process.Start();
            }
            catch (Win32Exception)
            {
                return new string[] { };
            }
            _process.BeginOutputReadLine();
            if (_process.WaitForExit(TimeoutPeriod))
                ExecutedProperly = true;
            else
            {
                _process.Kill(true);
                Timedout = true;
            }
            // Waits for the end of the output, so no line arrives after the copy, and ends the
            // read so that the next test can start the process again.
            _process.WaitForExit();
            _process.CancelOutputRead();
            lock (_output)
                return _output.ToArray();
        }

        private void CollectOutput(object sender, DataReceivedEventArgs e)
        {
            if (e.Data != null)
                lock (_output)
                    _output.Add(e.Data);
        }
    }
}
