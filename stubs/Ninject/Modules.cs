// Stand-in for Ninject's modules and providers (not served by the package registry).
using Ninject.Syntax;

namespace Ninject.Modules
{
    public interface INinjectModule
    {
        void OnLoad(IKernel kernel);
    }

    /// <summary>
    /// A set of bindings; Load runs once, when the kernel is made.
    /// </summary>
    public abstract class NinjectModule : INinjectModule
    {
        public IKernel Kernel { get; private set; }

        public void OnLoad(IKernel kernel)
        {
            Kernel = kernel;
            Load();
        }

        public abstract void Load();

        protected IBindingToSyntax<T> Bind<T>()
        {
            return Kernel.Bind<T>();
        }
    }
}

namespace Ninject.Activation
{
    public interface IContext
    {
    }

    public class Context : IContext
    {
    }

    public interface IProvider
    {
        object Create(IContext context);
    }

    /// <summary>
    /// Makes the instance for each request of a binding made with ToProvider.
    /// </summary>
    public abstract class Provider<T> : IProvider
    {
        public object Create(IContext context)
        {
            return CreateInstance(context);
        }

        protected abstract T CreateInstance(IContext context);
    }
}
