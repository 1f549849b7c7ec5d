/*
 * Builds one instance of each runner up front and hands out the same objects on every request, so
 * all targets mapped to one tool share a single runner and its loaded process. GetSimulatorRunner
 * picks the runner from the CPU name and make, and GetSimulatorFileExtension picks the suffix
 * native test images must carry; ghost images use .exe.
 */
using SystemInterface.IO;
using System;
namespace Runner.Core.PlatformRunners
{
    public class RunnerStore : IRunnerStore
    {
        private IProcessSpawner _spawner;
        private IPlatformRunner _ghostRunner;
        private IFile _file;
        private ISimulatorRunner _MDBRunner;
        private ISimulatorRunner _STMRunner;
        private ISimulatorRunner _ARMRunner;

        /// <summary>
        /// Only a null spawner is rejected. The ghost runner gets its process here, while the
        /// simulator runners create theirs later in LoadTool.
        /// </summary>
        public RunnerStore(IProcessSpawner spawner, IFile file)
        {
            if (spawner == null)
                throw new ArgumentException("spawner passed null.");
            _spawner = spawner;
            _file = file;
            _ghostRunner = new GhostPlatformRunner(_spawner.GetNewProcessInstance());
            _MDBRunner = new MDBSimulatorRunner(_file, _spawner);
            _STMRunner = new STMRunner(_file, _spawner);
            _ARMRunner = new ARMRunner(_file, _spawner);
        }
        public IPlatformRunner GetGhostRunner()
        {
            return _ghostRunner;
        }
        public string GhostFileExtension
        {
            get { return ".exe"; }
        }
        /// <summary>
        /// Checks run in order, ignoring case. Example: CPU "PIC32MX" with make "MCHP" gives the
        /// MDB runner, as does any CPU starting with "p" when the make is mchp; "stm32f4" with any
        /// make gives the STM runner; anything unmatched throws.
        /// </summary>
        public ISimulatorRunner GetSimulatorRunner(string CPU, string make)
        {
            CPU = CPU.ToLower();
            make = make.ToLower();
            if (((CPU.StartsWith("pic") || CPU.StartsWith("p")) && make == "mchp"))
                return _MDBRunner;
            else if (CPU.StartsWith("stm") || make == "stm")
                return _STMRunner;
            else if (CPU.StartsWith("arm") || make == "arm")
                return _ARMRunner;
            else
                throw new NotImplementedException("Only MDB Simulator is supported as yet.");
        }
        /// <summary>
        /// Each supported family maps to .elf and an unlisted one throws. Example: "p18f" gives
        /// .elf, and so does any CPU when the make starts with "arm".
        /// </summary>
        public string GetSimulatorFileExtension(string CPU, string make)
        {
            CPU = CPU.ToLower();
            make = make.ToLower();
            if (CPU.StartsWith("pic32") || CPU.StartsWith("p32"))
                return ".elf";
            else if (CPU.StartsWith("pic18") || CPU.StartsWith("p18"))
                return ".elf";
            else if (CPU.StartsWith("pic16") || CPU.StartsWith("p16"))
                return ".elf";
            else if (CPU.StartsWith("pic12") || CPU.StartsWith("p12"))
                return ".elf";
            else if (CPU.StartsWith("stm32"))
                return ".elf";
            else if (CPU.StartsWith("cortexm4") || make.StartsWith("arm"))
                return ".elf";
            else
                throw new NotImplementedException("Only PIC32, PIC18 and PIC16 CPUs are supported as of yet.");
        }
    }
}
