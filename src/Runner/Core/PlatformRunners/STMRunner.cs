/*
 * Gives STM targets a runner object with the same properties and backing fields as
 * MDBSimulatorRunner, but every operation, from LoadTool to CreateToolProperties, throws
 * NotImplementedException. RunnerStore returns it for CPU names starting with "stm" or make "stm".
 * ProjectManager calls CreateToolProperties for each native or paired test image, so building the
 * suite throws once such a target has a native image.
 */
using System;
using System.Collections.Generic;
using SystemInterface.Diagnostics;
using SystemInterface.IO;

namespace Runner.Core.PlatformRunners
{
    internal class STMRunner : ISimulatorRunner, IPlatformRunner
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
        public STMRunner(IProcess process, IFile file)
        {
            _process = process;
            _file = file;
            _ToolOutput = new List<string>();
        }
        /// <summary>
        /// RunnerStore uses this constructor; it keeps the spawner and file wrapper and starts
        /// nothing.
        /// </summary>
        public STMRunner(IFile file, IProcessSpawner spawner)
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
            throw new NotImplementedException("STMRunner not implemented as of yet!");
        }

        public void UnloadTool()
        {
            throw new NotImplementedException("STMRunner not implemented as of yet!");
        }

        public String[] RunTest(String file, object parameters)
        {
            throw new NotImplementedException("STMRunner not implemented as of yet!");
        }

        public void ProcessToolOutput(string data)
        {
            throw new NotImplementedException("STMRunner not implemented as of yet!");
        }

        public object CreateToolProperties(Test test)
        {
            throw new NotImplementedException("STMRunner not implemented as of yet!");
        }
    }
}
