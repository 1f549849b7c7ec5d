/*
 * Drives the MDB simulator as a child process, running one test image at a time and returning what
 * the program printed on its UART. LoadTool must come first: it finds mdb.bat, starts it with
 * redirected input and output, and hands each output line, on the process reader thread, to
 * ProcessToolOutput. RunTest then switches the device, programs the file and sends "run". The
 * reader thread marks the start when the tool reports running; on a breakpoint line it snapshots
 * the output and releases the polling in WaitForResults. The program's text is cut from that
 * snapshot between fixed start and end markers, and UnloadTool ends the process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using SystemInterface.Diagnostics;
using SystemInterface.IO;

namespace Runner.Core.PlatformRunners
{
    public class MDBSimulatorRunner : ISimulatorRunner, IPlatformRunner
    {
        private IProcess _process;
        private IFile _file;
        private IProcessSpawner _spawner;
        /// <summary>
        /// Set by the reader thread when the tool reports running and cleared by LoadProgram; while
        /// it is false, RunTest returns an empty array.
        /// </summary>
        private bool _TestDidRun = false;
        /// <summary>
        /// True from the running line until the breakpoint or a timeout, so a second running line
        /// or a breakpoint outside a run is ignored.
        /// </summary>
        private bool _alreadyRunning = false;
        /// <summary>
        /// Guards the tool output, which the reader thread fills and RunTest copies on a timeout.
        /// </summary>
        private readonly object _outputLock = new object();

        public event EventHandler<ToolLogEventArgs> ToolLogEvent;

        public bool ToolLoaded { get; set; }
        public string ToolName
        {
            get { return "MDB"; }
        }
        public bool ExecutedProperly { get; private set; }
        /// <summary>
        /// Milliseconds WaitForResults waits for the breakpoint; RunTest rejects values below 1.
        /// </summary>
        public int TimeoutPeriod { get; set; }
        public bool Timedout { get; private set; }
        public int MaximumToolResponseDelay { get; set; }

        public MDBSimulatorRunner(IProcess process, IFile file)
        {
            _process = process;
            _file = file;
            _ToolOutput = new List<string>();
        }
        public MDBSimulatorRunner(IFile file, IProcessSpawner spawner)
        {
            _spawner = spawner;
            _file = file;
            _ToolOutput = new List<string>();
        }
        public IStreamWriter InputStream { get; set; }
        public string LoadedCPU
        {
            get;
            set;
        }
        /// <summary>
        /// Set by the reader thread when the board support line appears; SwitchToCPU waits on it
        /// only for the first device load.
        /// </summary>
        private bool _CommandCompleted
        {
            get;
            set;
        }
        /// <summary>
        /// Raised by WaitForResults before "run" and lowered by the reader thread at the
        /// breakpoint, or by WaitForResults itself on timeout; the poll loop ends when it turns
        /// false.
        /// </summary>
        private bool _TestIsRunning
        {
            get;
            set;
        }
        /// <summary>
        /// Lines since the last running marker, with split UART lines rejoined; changed only under
        /// _outputLock.
        /// </summary>
        private List<string> _ToolOutput
        {
            get;
            set;
        }
        /// <summary>
        /// Snapshot of _ToolOutput taken at the breakpoint or on timeout, the only input
        /// ParseProgramOutputFromToolOutput reads.
        /// </summary>
        private List<string> _CollectedTestOutputFromTool
        {
            get;
            set;
        }
        public void LoadTool(string[] possibleToolpaths)
        {
            // The bare name is the fallback, so mdb.bat in the current directory is still used
            // when no candidate folder holds it; the first folder that has it wins.
            string strToolpath = "mdb.bat";
            if (possibleToolpaths != null)
                foreach (string possibleToolpath in possibleToolpaths)
                    if (_file.Exists(System.IO.Path.Combine(possibleToolpath, strToolpath)))
                    {
                        strToolpath = System.IO.Path.Combine(possibleToolpath, strToolpath);
                        break;
                    }
            if (!_file.Exists(strToolpath))
                throw new ToolNotFoundException("MDB could not be located in the provided paths.");
            // An empty CPU makes the next SwitchToCPU send the device command and wait for the
            // tool's load feedback instead of a short delay.
            LoadedCPU = String.Empty;
            _process = _spawner.GetNewProcessInstance();
            _process.StartInfo.FileName = strToolpath;
            _process.StartInfo.CreateNoWindow = true;
            _process.StartInfo.UseShellExecute = false;
            _process.StartInfo.RedirectStandardOutput = true;
            _process.StartInfo.RedirectStandardError = false;
            _process.StartInfo.RedirectStandardInput = true;
            _process.EnableRaisingEvents = true;
            // Each stdout line reaches ProcessToolOutputWrapper once BeginOutputReadLine below
            // starts the asynchronous reads on another thread.
            _process.OutputDataReceived += ProcessToolOutputWrapper;
            _process.Start();
            InputStream = _process.StandardInput;
            // Commands are flushed as written, because the polling loops wait for the tool to
            // answer them.
            InputStream.AutoFlush = true;
            _process.BeginOutputReadLine();
            ToolLoaded = true;
        }

        public void UnloadTool()
        {
            if (ToolLoaded)
            {
                // Asks the tool to exit, then allows MaximumToolResponseDelay milliseconds before
                // killing it; when not loaded, only the flag is reset.
                InputStream.WriteLine("quit");
                Thread.Sleep(MaximumToolResponseDelay);
                if (!_process.HasExited)
                {
                    // Kill errors are swallowed, for example when the process exits between the
                    // HasExited check and Kill.
                    try
                    {
                        _process.Kill();
                    }
                    catch (System.ComponentModel.Win32Exception) { }
                    catch (NotSupportedException) { }
                    catch (InvalidOperationException) { }
                }
                // LoadTool starts a new process each time, so this one is let go.
                _process.OutputDataReceived -= ProcessToolOutputWrapper;
                _process.Dispose();
            }
            ToolLoaded = false;
        }

        protected void ProcessToolOutputWrapper(object sender, DataReceivedEventArgs e)
        {
            ProcessToolOutput(e.Data);
        }
        /// <summary>
        /// Order matters: SwitchToCPU, then LoadProgram, which clears _TestDidRun, then
        /// WaitForResults, which sends "run". A timed-out run that did start is still parsed from
        /// the output gathered so far; a run that never reported running returns an empty array.
        /// </summary>
        public String[] RunTest(String file, object parameters)
        {
            if (file == null)
                throw new ArgumentException("file passed null.");
            if (parameters == null)
                throw new ArgumentException("parameters passed null.");
            if (TimeoutPeriod < 1)
                throw new ArgumentException("TimeoutPeriod can't be less than 1.");
            MDBToolOptions toolOptions = parameters as MDBToolOptions;
            if (toolOptions == null)
                throw new ArgumentException("parameters passed is not of type expected, should be of type 'MDBToolOptions'.");
            if (!ToolLoaded)
                throw new InvalidOperationException("'MDB': tool not loaded.");
            SwitchToCPU(toolOptions.CPU);
            LoadProgram(file, toolOptions.CPUFrequency);
            if (WaitForResults())
            {
                ExecutedProperly = true;
                Timedout = false;
            }
            else
            {
                ExecutedProperly = false;
                Timedout = true;
                // On timeout the breakpoint branch never made the snapshot, so it is copied here
                // under the lock while the reader thread may still be adding lines.
                if (_TestDidRun)
                    lock (_outputLock)
                    {
                        _CollectedTestOutputFromTool = new List<string>(_ToolOutput.Count);
                        _CollectedTestOutputFromTool.AddRange(_ToolOutput);
                    }
            }
            if (!_TestDidRun)
                return new String[] { };
            List<string> lines = ParseProgramOutputFromToolOutput();
            return lines.ToArray();
        }

        /// <summary>
        /// Capture begins after the start marker and stops at the first end marker. Example: lines
        /// "x", "a{{{{!@#$hello", "world$#@!}}z" give "hello" and "world"; "x", "a" and "z" are
        /// dropped. A start line with only blanks after the marker adds nothing. An end marker ends
        /// the scan and adds its prefix even before any start marker, and a line holding both
        /// markers is cut on both sides and added once.
        /// </summary>
        private List<string> ParseProgramOutputFromToolOutput()
        {
            List<string> programOutput = new List<string>();
            bool bCapturingProgramOutput = false;
            foreach (string line in _CollectedTestOutputFromTool)
            {
                string newString = line;
                int outputStart;
                if (newString.Contains("{{{{!@#$"))
                {
                    outputStart = newString.IndexOf("{{{{!@#$") + 8;
                    bCapturingProgramOutput = true;
                    newString = newString.Substring(outputStart, newString.Length - outputStart);
                    if (String.IsNullOrEmpty(newString) || String.IsNullOrWhiteSpace(newString))
                    {
                        continue;
                    }
                }
                int endMarkerPosition = newString.IndexOf("$#@!}}");
                if (endMarkerPosition > -1)
                {
                    newString = newString.Substring(0, endMarkerPosition);
                    programOutput.Add(newString);
                    break;
                }
                if (bCapturingProgramOutput)
                    programOutput.Add(newString);
            }
            return programOutput;
        }


        /// <summary>
        /// Polls every 100 ms until the reader thread lowers _TestIsRunning at the breakpoint, or
        /// until TimeoutPeriod milliseconds pass. Example: with TimeoutPeriod 1000 and no
        /// breakpoint, about ten polls run, then "halt" is sent and false is returned.
        /// </summary>
        private bool WaitForResults()
        {
            _TestIsRunning = true;
            InputStream.WriteLine("run");
            // wait for the process to complete but for a max possible time of Timeout Period
            DateTime startTime = DateTime.Now;
            while (_TestIsRunning)
            {
                if ((DateTime.Now - startTime).TotalMilliseconds > TimeoutPeriod)
                {
                    break;
                }
                Thread.Sleep(100);
            }
            if (_TestIsRunning)
            {
                // abort the execution
                InputStream.WriteLine("halt");
                // Reset so a late breakpoint line is ignored and the next run's running line is
                // recognised again.
                _alreadyRunning = false;
                _TestIsRunning = false;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Halts any running program, sends UART1 output to the tool's window, sets the clock when
        /// freq is positive, programs the file, resets and sets a watch on __nm_test_over_flag;
        /// ProcessToolOutput ends the test when a breakpoint line appears.
        /// </summary>
        private void LoadProgram(String file, int freq)
        {
            InputStream.WriteLine("halt");
            InputStream.WriteLine("Set uart1io.uartioenabled true");
            InputStream.WriteLine("Set uart1io.output window");
            // The frequency is sent in the largest unit it is a whole number of, else in kilo.
            // Example: 8000000 becomes "8" with "Mega", and 32000 or 1500000 becomes "32" or
            // "1500" with "Killo". Values below 1000 fall through unchanged, still labelled "Mega".
            if (freq > 0)
            {
                string strFreqUnits = "Mega";
                if (freq >= 1000000 && freq % 1000000 == 0)
                    freq /= 1000000;
                else if (freq >= 1000)
                {
                    strFreqUnits = "Killo";
                    freq /= 1000;
                }
                InputStream.WriteLine("Set oscillator.frequency " + freq.ToString());
                InputStream.WriteLine("Set oscillator.frequencyunit " + strFreqUnits);
            }
            InputStream.WriteLine("program \"" + file + "\"");
            InputStream.WriteLine("reset mclr");
            InputStream.WriteLine("watch __nm_test_over_flag W:1 0");
            // Cleared only after the commands are written; "run" is sent later, so only the coming
            // run can set it again.
            _TestDidRun = false;
        }

        /// <summary>
        /// The device command is sent only when the name differs, ignoring case, from LoadedCPU.
        /// For the first device it blocks until ProcessToolOutput sets _CommandCompleted, with no
        /// time limit; later switches only wait 50 ms.
        /// </summary>
        private void SwitchToCPU(string CPU)
        {
            CPU = CPU.ToLower();
            if (LoadedCPU != CPU.ToLower())
            {
                _CommandCompleted = false;
                InputStream.WriteLine("device " + CPU.ToLower());
                InputStream.WriteLine("hwtool sim");
                if (NoCPUHasBeenLoadedEarlier())
                    WaitForCPULoadedFeedbackFromMDB();
                else
                    WaitForASmallDelay();
                LoadedCPU = CPU;
            }
        }

        private static void WaitForASmallDelay()
        {
            Thread.Sleep(50);
        }

        private void WaitForCPULoadedFeedbackFromMDB()
        {
            while (!_CommandCompleted)
                Thread.Sleep(100);
        }

        private bool NoCPUHasBeenLoadedEarlier()
        {
            return String.IsNullOrEmpty(LoadedCPU);
        }

        public void ProcessToolOutput(string data)
        {
            // The lock keeps RunTest's timeout copy from seeing the list mid-change; null and
            // empty lines, including the null at end of stream, are dropped.
            lock (_outputLock)
                if (!String.IsNullOrEmpty(data))
                {
                    OnToolOutputReceivedEvent(data);
                    // All markers are matched ignoring case; SwitchToCPU treats this line as the
                    // end of the first device load.
                    if (data.ToLower().Contains("content/mplab/pluginboardsupport.xml"))
                        _CommandCompleted = true;
                    else if ((data.ToLower().Contains(">running") || (data.ToLower().Contains("running")) && _ToolOutput[_ToolOutput.Count - 1] == ">") && !_alreadyRunning)
                    {
                        // Reached on a line with ">running", or with "running" right after a
                        // stored bare ">" prompt, while no run is active; the old output is
                        // dropped so only this run's lines are kept.
                        _ToolOutput = new List<string>();
                        _alreadyRunning = true;
                        _TestDidRun = true;
                    }
                    else if (data.ToLower().Contains("single breakpoint: @0x") && _alreadyRunning)
                    {
                        // The snapshot excludes this breakpoint line, which is added to
                        // _ToolOutput below only after the copy.
                        _CollectedTestOutputFromTool = new List<string>(_ToolOutput.Count);
                        _CollectedTestOutputFromTool.AddRange(_ToolOutput);
                        InputStream.WriteLine("halt");
                        _alreadyRunning = false;
                        _TestIsRunning = false;
                    }
                    // IMPORTANT: there is a bug in mdb uart printing handling which breaks a line into two parts when printing after 64 characters
                    //            this means while parsing the result output, it will actually miss printing this break. the fix here is to
                    //            detect if this has occurred and prepend the missing segment to the current line.
                    data = CheckIfThisIsBrokenUARTFeed(data);
                    _ToolOutput.Add(data);
                }
        }

        /// <summary>
        /// Needs at least two lines already collected. A line starting with '&gt;' is joined to the
        /// previous line without the '&gt;', and the previous entry is replaced; a bare prompt
        /// '&gt;' stays a line of its own.
        /// </summary>
        private string CheckIfThisIsBrokenUARTFeed(string data)
        {
            if (_ToolOutput.Count > 1)
            {
                if (data[0] == '>' && data.Length > 1)
                {
                    int position = _ToolOutput.Count - 1;
                    // Example: with "abc" as the last stored line, ">def" becomes "abcdef" and
                    // replaces "abc".
                    data = data.Substring(1);
                    string lastLine = _ToolOutput[position];
                    data = lastLine + data;
                    _ToolOutput.RemoveAt(position);
                }
            }
            return data;
        }
        /// <summary>
        /// Handlers run on the reader thread while _outputLock is held.
        /// </summary>
        protected void OnToolOutputReceivedEvent(string data)
        {
            if (ToolLogEvent != null)
                ToolLogEvent(this, new ToolLogEventArgs(ToolName, data));
        }
        /// <summary>
        /// Frequencies under 1000 leave CPUFrequency at 0, which LoadProgram reads as no clock
        /// setting. Example: 500 gives 0, while 8000000 is kept and later sent as 8 with "Mega".
        /// </summary>
        public object CreateToolProperties(Test test)
        {
            if (test == null)
                throw new ArgumentException("test passed null.");
            MDBToolOptions options = new MDBToolOptions();
            if (test.NativeCPUFreq >= 1000)
                options.CPUFrequency = test.NativeCPUFreq;
            options.CPU = test.NativeCPU;
            options.Make = test.NativeCPUMake;
            return options;
        }
    }

    public class MDBToolOptions
    {
        public string CPU { get; set; }
        public string Make { get; set; }
        public int CPUFrequency { get; set; }

        /// <summary>
        /// Equal when frequency, CPU and make all match; the strings compare with case.
        /// </summary>
        public override bool Equals(object obj)
        {
            MDBToolOptions target = obj as MDBToolOptions;
            if (target == null)
                return false;
            if (CPUFrequency == target.CPUFrequency && CPU == target.CPU && Make == target.Make)
                return true;
            return false;
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
