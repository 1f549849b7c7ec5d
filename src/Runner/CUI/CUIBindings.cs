/*
 * Ninject module that binds SwitchServices to itself, so the kernel builds it through constructor
 * injection.
 */
using BelreNor;
using Ninject.Modules;
using Runner.Core;
using Runner.Core.PlatformRunners;
using Runner.Core.ProjectManagement;

namespace Runner.CUI
{
    public class CUIBindings : NinjectModule
    {

        public override void Load()
        {
            Bind<SwitchServices>()          .To<SwitchServices>();
        }
    }
}
