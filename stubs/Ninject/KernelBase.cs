// Stand-in for the Ninject dependency-injection kernel (not served by the package registry): it
// keeps the bindings that modules make and hands them on to Microsoft.Extensions.DependencyInjection
// for constructor injection and lifetimes.
using System.Collections.Generic;
using Microsoft.Extensions.DependencyInjection;
using Ninject.Components;
using Ninject.Modules;
using Ninject.Syntax;

namespace Ninject
{
    public interface IKernel
    {
        IBindingToSyntax<T> Bind<T>();
        T Get<T>();
    }

    public interface INinjectSettings
    {
        bool UseReflectionBasedInjection { get; }
    }

    public class NinjectSettings : INinjectSettings
    {
        public bool UseReflectionBasedInjection { get; set; }
    }

    /// <summary>
    /// The service provider is built on the first Get after the last Bind.
    /// </summary>
    public abstract class KernelBase : IKernel
    {
        private List<Binding> _bindings = new List<Binding>();
        private ServiceProvider _provider;

        protected KernelBase(params INinjectModule[] modules)
            : this(new NinjectSettings(), modules)
        {
        }

        protected KernelBase(INinjectSettings settings, params INinjectModule[] modules)
        {
            Settings    = settings;
            Components  = new ComponentContainer();
            AddComponents();
            foreach (var module in modules)
                module.OnLoad(KernelInstance);
        }

        public INinjectSettings Settings { get; private set; }
        public ComponentContainer Components { get; private set; }

        protected abstract IKernel KernelInstance { get; }
        protected abstract void AddComponents();

        public IBindingToSyntax<T> Bind<T>()
        {
            var binding = new Binding(typeof(T));
            _bindings.Add(binding);
            _provider   = null;
            return new BindingBuilder<T>(binding);
        }

        public T Get<T>()
        {
            if (_provider == null)
            {
                var services = new ServiceCollection();
                foreach (var binding in _bindings)
                    binding.Register(services);
                _provider = services.BuildServiceProvider();
            }
            return _provider.GetRequiredService<T>();
        }
    }
}
