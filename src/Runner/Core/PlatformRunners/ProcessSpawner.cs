/*
 * Returns a new ProcessWrap on each call, so each LoadTool gets its own process object.
 */
using SystemInterface.Diagnostics;
using SystemWrapper.Diagnostics;

namespace Runner.Core.PlatformRunners
{
    public class ProcessSpawner : IProcessSpawner
    {
        public IProcess GetNewProcessInstance()
        {
            return new ProcessWrap();
        }
    }
}
