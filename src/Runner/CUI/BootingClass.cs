/*
 * Console entry point that builds the dependency container and runs the command line through
 * switch discovery, validation and execution. It then turns the outcome into the process exit
 * code. Main binds the console wrapper before resolving it. AppBoot resolves SwitchServices from
 * the same kernel, so SwitchServices receives the bound services.
 */
using System;
using BelreNor;
using Ninject;
using Runner.Core;
using SystemInterface;
using SystemWrapper;

namespace Runner.CUI
{
    public class BootingClass
    {
        private IConsole    _console;
        private IKernel     _kernel;
        public  int         ExitCode { get; set; }

        // =========================================
        private static void Main(string[] Arguments)
        {
            IKernel Kernel = new StandardKernel(
                new CoreBindings()
                , new CUIBindings());

            Kernel.Bind<IConsole>().ToConstant(new ConsoleWrap());

            var cBooting    = new BootingClass(Kernel.Get<IConsole>(), Kernel);
            // AppBoot catches exceptions from the run, so Main reaches Environment.Exit with
            // whatever code was stored.
            cBooting.AppBoot(Arguments);
            Environment.Exit(cBooting.ExitCode);
        }

        public BootingClass(IConsole console, IKernel kernel)
        {
            _console    = console;
            _kernel     = kernel;
        }

        public void AppBoot(string[] Arguments)
        {
            var cSwitches = new Switches();

            try
            {
                _console.WriteLine("Runner v" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version);
                KeyValidator.Validate();
                var switches    = cSwitches.DiscoverSwitches(Arguments);
                var services    = _kernel.Get<SwitchServices>();

                services.CheckDiscoveredSwitches(switches);
                services.ServiceSwitches        (switches);

                // The exit code is the failure count gathered while printing the summary, and 0
                // when the suite passed.
                ExitCode        = services.TotalTestsFailedCount;
            }
            catch (Exception ex)
            {
                _console.WriteLine(Environment.NewLine + ex.Message);
                // Any caught exception, including the usage text, prints its message and sets -1.
                // The exception is a message containing "no tests to run", which leaves ExitCode
                // at its earlier value, 0 on a fresh instance.
                if (!ex.Message.ToLower().Contains("no tests to run")) ExitCode = -1;
            }
        }
    }
}
