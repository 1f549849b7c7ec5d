using System;

namespace Runner.Core.PlatformRunners
{
    /// <summary>
    /// A runner that drives a simulator tool, which is loaded once for a suite run.
    /// </summary>
    public interface ISimulatorRunner : IPlatformRunner
    {
        string ToolName { get; }
        bool ToolLoaded { get; set; }
        void LoadTool(string[] possibleToolpaths);
        void UnloadTool();
        object CreateToolProperties(Test test);

        event EventHandler<ToolLogEventArgs> ToolLogEvent;
    }
}
