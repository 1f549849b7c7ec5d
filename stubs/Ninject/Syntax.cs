// Stand-in for the Ninject binding syntax (not served by the package registry): a binding records
// its target and scope, and registers itself with Microsoft.Extensions.DependencyInjection.
using System;
using Microsoft.Extensions.DependencyInjection;
using Ninject.Activation;

namespace Ninject.Syntax
{
    /// <summary>
    /// Only three targets are offered here, while Ninject's binding syntax also has ToSelf,
    /// ToMethod and others.
    /// </summary>
    public interface IBindingToSyntax<T>
    {
        IBindingInSyntax<T> To<TImplementation>() where TImplementation : T;
        IBindingInSyntax<T> ToConstant(T value);
        IBindingInSyntax<T> ToProvider<TProvider>() where TProvider : IProvider;
    }

    public interface IBindingInSyntax<T>
    {
        void InSingletonScope();
    }

    /// <summary>
    /// One Bind call: a type, a constant or a provider, transient unless made a singleton.
    /// </summary>
    public class Binding
    {
        public Binding(Type service)
        {
            Service         = service;
            Implementation  = service;
            Lifetime        = ServiceLifetime.Transient;
        }

        public Type Service { get; private set; }
        public Type Implementation { get; set; }
        public object Constant { get; set; }
        public Type Provider { get; set; }
        public ServiceLifetime Lifetime { get; set; }

        public void Register(IServiceCollection services)
        {
            // A provider gets a new, empty Context here, whereas Ninject's IContext gives it the
            // kernel, the request and the binding.
            if (Constant != null)
                services.AddSingleton(Service, Constant);
            else if (Provider != null)
                services.Add(new ServiceDescriptor(Service,
                    sp => ((IProvider) ActivatorUtilities.CreateInstance(sp, Provider)).Create(new Context()), Lifetime));
            else
                services.Add(new ServiceDescriptor(Service, Implementation, Lifetime));
        }
    }

    public class BindingBuilder<T> : IBindingToSyntax<T>, IBindingInSyntax<T>
    {
        private Binding _binding;

        public BindingBuilder(Binding binding)
        {
            _binding = binding;
        }

        public IBindingInSyntax<T> To<TImplementation>() where TImplementation : T
        {
            _binding.Implementation = typeof(TImplementation);
            return this;
        }

        public IBindingInSyntax<T> ToConstant(T value)
        {
            _binding.Constant = value;
            return this;
        }

        public IBindingInSyntax<T> ToProvider<TProvider>() where TProvider : IProvider
        {
            _binding.Provider = typeof(TProvider);
            return this;
        }

        public void InSingletonScope()
        {
            _binding.Lifetime = ServiceLifetime.Singleton;
        }
    }
}
