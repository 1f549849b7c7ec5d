namespace BelreNor.TestFixtures
{
    /// <summary>
    /// One build target of a project; its tests are the executables below TestsRootPath. A target
    /// with CPU and CPUMake set also runs its simulator builds. Timeouts are in milliseconds.
    /// </summary>
    public class TargetInfo
    {
        public string Name { get; set; }

        public string Variant { get; set; }

        public string Platform { get; set; }

        public string CPU { get; set; }

        public string CPUMake { get; set; }

        public int Frequency { get; set; }

        public string TestsRootPath { get; set; }

        public int GhostTimeoutPeriod { get; set; }

        public int SimulatorTimeoutPeriod { get; set; }
    }
}
