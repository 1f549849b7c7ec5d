// Stand-in for the Ninject kernel's components (not served by the package registry). The
// kernel's work is handed on to Microsoft.Extensions.DependencyInjection, so these types only
// give StandardKernel.AddComponents the names it registers; the container records the pairs.
using System;
using System.Collections.Generic;

namespace Ninject.Components
{
    /// <summary>
    /// Add is the only member. Ninject's ComponentContainer also lets callers get and remove the
    /// components it builds, but this one only keeps the pairs in a private list.
    /// </summary>
    public class ComponentContainer
    {
        private List<KeyValuePair<Type, Type>> _components = new List<KeyValuePair<Type, Type>>();

        public void Add<TComponent, TImplementation>() where TImplementation : TComponent
        {
            _components.Add(new KeyValuePair<Type, Type>(typeof(TComponent), typeof(TImplementation)));
        }
    }

    public interface IAssemblyNameRetriever { }
    public class AssemblyNameRetriever : IAssemblyNameRetriever { }
}

namespace Ninject.Planning
{
    public interface IPlanner { }
    public class Planner : IPlanner { }
}

namespace Ninject.Planning.Strategies
{
    public interface IPlanningStrategy { }
    public class ConstructorReflectionStrategy : IPlanningStrategy { }
    public class PropertyReflectionStrategy : IPlanningStrategy { }
    public class MethodReflectionStrategy : IPlanningStrategy { }
}

namespace Ninject.Planning.Bindings.Resolvers
{
    public interface IBindingResolver { }
    public class StandardBindingResolver : IBindingResolver { }
    public class OpenGenericBindingResolver : IBindingResolver { }
    public interface IMissingBindingResolver { }
    public class DefaultValueBindingResolver : IMissingBindingResolver { }
    public class SelfBindingResolver : IMissingBindingResolver { }
}

namespace Ninject.Selection
{
    public interface ISelector { }
    public class Selector : ISelector { }
}

namespace Ninject.Selection.Heuristics
{
    public interface IConstructorScorer { }
    public class StandardConstructorScorer : IConstructorScorer { }
    public interface IInjectionHeuristic { }
    public class StandardInjectionHeuristic : IInjectionHeuristic { }
}

namespace Ninject.Activation
{
    public interface IPipeline { }
    public class Pipeline : IPipeline { }
}

namespace Ninject.Activation.Strategies
{
    public interface IActivationStrategy { }
    public class ActivationCacheStrategy : IActivationStrategy { }
    public class PropertyInjectionStrategy : IActivationStrategy { }
    public class MethodInjectionStrategy : IActivationStrategy { }
    public class InitializableStrategy : IActivationStrategy { }
    public class StartableStrategy : IActivationStrategy { }
    public class BindingActionStrategy : IActivationStrategy { }
    public class DisposableStrategy : IActivationStrategy { }
}

namespace Ninject.Activation.Caching
{
    public interface ICache { }
    public class Cache : ICache { }
    public interface IActivationCache { }
    public class ActivationCache : IActivationCache { }
    public interface ICachePruner { }
    public class GarbageCollectionCachePruner : ICachePruner { }
}

namespace Ninject.Injection
{
    public interface IInjectorFactory { }
    public class DynamicMethodInjectorFactory : IInjectorFactory { }
    public class ReflectionInjectorFactory : IInjectorFactory { }
}

namespace Ninject.Modules
{
    public interface IModuleLoader { }
    public class ModuleLoader : IModuleLoader { }
    public interface IModuleLoaderPlugin { }
    public class CompiledModuleLoaderPlugin : IModuleLoaderPlugin { }
}
