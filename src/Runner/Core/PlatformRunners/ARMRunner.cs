/*
 * Gives ARM targets a runner object with the same properties and backing fields as
 * MDBSimulatorRunner, but every operation, from LoadTool to CreateToolProperties, throws
 * NotImplementedException, so a caller that reaches it fails on its first call. RunnerStore
 * returns it for CPU names starting with "arm" or make "arm". The file also defines
 * ToolLogEventArgs, the payload runners raise through ToolLogEvent for each line the tool prints,
 * built either from a plain string or from a process DataReceivedEventArgs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using SystemInterface.Diagnostics;
using SystemInterface.IO;

namespace Runner.Core.PlatformRunners
{
    internal class ARMRunner : ISimulatorRunner, IPlatformRunner
    {
        private IProcess _process;
        private IFile _file;
        private IProcessSpawner _spawner;

        public event EventHandler<ToolLogEventArgs> ToolLogEvent;

        public bool ToolLoaded { get; set; }
        public string ToolName
        {
            get { return "MDB"; }
        }
        public bool ExecutedProperly { get; private set; }
        public int TimeoutPeriod { get; set; }
        public bool Timedout { get; private set; }
        public int MaximumToolResponseDelay { get; set; }

        /// <summary>
        /// Keeps a ready process and file wrapper and leaves the spawner unset.
        /// </summary>
        public ARMRunner(IProcess process, IFile file)
        {
            _process = process;
            _file = file;
            _ToolOutput = new List<string>();
        }
        /// <summary>
        /// RunnerStore uses this constructor; it keeps the spawner and file wrapper and starts
        /// nothing.
        /// </summary>
        public ARMRunner(IFile file, IProcessSpawner spawner)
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

        private bool _CommandCompleted
        {
            get;
            set;
        }
        private bool _TestIsRunning
        {
            get;
            set;
        }
        private List<string> _ToolOutput
        {
            get;
            set;
        }
        private List<string> _CollectedTestOutputFromTool
        {
            get;
            set;
        }
        public void LoadTool(string[] possibleToolpaths)
        {
            throw new NotImplementedException("ARMRunner not implemented as of yet!");
        }

        public void UnloadTool()
        {
            throw new NotImplementedException("ARMRunner not implemented as of yet!");
        }

        public String[] RunTest(String file, object parameters)
        {
            throw new NotImplementedException("ARMRunner not implemented as of yet!");
        }

        public void ProcessToolOutput(string data)
        {
            throw new NotImplementedException("ARMRunner not implemented as of yet!");
        }

        public object CreateToolProperties(Test test)
        {
            throw new NotImplementedException("ARMRunner not implemented as of yet!");
        }
    }
    /// <summary>
    /// Payload of ToolLogEvent: one line of tool output, tagged with the name of the tool that
    /// printed it.
    /// </summary>
    public class ToolLogEventArgs : EventArgs
    {
        public ToolLogEventArgs(string toolName, string data)
        {
            ToolName = toolName;
            Data = data;
        }
        /// <summary>
        /// Copies only the line text out of the process event; that text is null when the
        /// redirected stream ends.
        /// </summary>
        public ToolLogEventArgs(string toolName, DataReceivedEventArgs args)
        {
            ToolName = toolName;
            Data = args.Data;
        }
        public string ToolName
        {
            get;
            set;
        }
        public string Data
        {
            get;
            set;
        }
    }
}
