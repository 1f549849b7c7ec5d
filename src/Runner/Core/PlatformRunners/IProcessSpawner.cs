/*
 * Contract that supplies IProcess wrappers when asked.
 */
using SystemInterface.Diagnostics;

namespace Runner.Core.PlatformRunners
{
    public interface IProcessSpawner
    {
        IProcess GetNewProcessInstance();
    }
}
