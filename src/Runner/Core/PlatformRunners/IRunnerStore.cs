namespace Runner.Core.PlatformRunners
{
    /// <summary>
    /// Hands out the shared runners and the file extensions of their test files.
    /// </summary>
    public interface IRunnerStore
    {
        IPlatformRunner GetGhostRunner();
        string GhostFileExtension { get; }
        ISimulatorRunner GetSimulatorRunner(string CPU, string make);
        string GetSimulatorFileExtension(string CPU, string make);
    }
}
