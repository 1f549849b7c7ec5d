// Stand-in for the SystemWrapper library (not served by the package registry): the process
// wrapper, handing each call on to System.Diagnostics.Process.
using System.Diagnostics;
using SystemInterface.Diagnostics;
using SystemInterface.IO;
using SystemWrapper.IO;

namespace SystemInterface.Diagnostics
{
    public interface IProcess
    {
        ProcessStartInfo StartInfo { get; }
        bool EnableRaisingEvents { get; set; }
        event DataReceivedEventHandler OutputDataReceived;
        bool Start();
        IStreamWriter StandardInput { get; }
        void BeginOutputReadLine();
        void CancelOutputRead();
        bool HasExited { get; }
        void Kill();
        void Kill(bool entireProcessTree);
        bool WaitForExit(int milliseconds);
        void WaitForExit();
        void Dispose();
    }
}

namespace SystemWrapper.Diagnostics
{
    public class ProcessWrap : IProcess
    {
        private Process _process = new Process();

        public ProcessStartInfo StartInfo { get { return _process.StartInfo; } }

        public bool EnableRaisingEvents
        {
            get { return _process.EnableRaisingEvents; }
            set { _process.EnableRaisingEvents = value; }
        }

        public event DataReceivedEventHandler OutputDataReceived
        {
            add     { _process.OutputDataReceived += value; }
            remove  { _process.OutputDataReceived -= value; }
        }

        public bool Start()                             { return _process.Start(); }
        public IStreamWriter StandardInput              { get { return new StreamWriterWrap(_process.StandardInput); } }
        public void BeginOutputReadLine()               { _process.BeginOutputReadLine(); }
        public void CancelOutputRead()                  { _process.CancelOutputRead(); }
        public bool HasExited                           { get { return _process.HasExited; } }
        public void Kill()                              { _process.Kill(); }
        public void Kill(bool entireProcessTree)        { _process.Kill(entireProcessTree); }
        public bool WaitForExit(int milliseconds)       { return _process.WaitForExit(milliseconds); }
        public void WaitForExit()                       { _process.WaitForExit(); }
        public void Dispose()                           { _process.Dispose(); }
    }
}
