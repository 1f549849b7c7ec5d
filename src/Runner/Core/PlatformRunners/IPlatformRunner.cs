namespace Runner.Core.PlatformRunners
{
    /// <summary>
    /// Runs one test file and returns its output lines; TimeoutPeriod is in milliseconds.
    /// </summary>
    public interface IPlatformRunner
    {
        int TimeoutPeriod { get; set; }
        bool ExecutedProperly { get; }
        bool Timedout { get; }
        string[] RunTest(string file, object parameters);
    }
}
