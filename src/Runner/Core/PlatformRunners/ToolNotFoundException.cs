/*
 * Thrown when LoadTool finds no tool file in any candidate path.
 */
namespace Runner.Core.PlatformRunners
{
    public class ToolNotFoundException : RunnerCoreException
    {
        public ToolNotFoundException(string message)
            : base(message)
        {
        }
    }
}
