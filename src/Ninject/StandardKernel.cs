#region Using

using Ninject.Activation.Caching;
using Ninject.Activation.Strategies;
using Ninject.Components;
using Ninject.Injection;
using Ninject.Modules;
using Ninject.Planning;
using Ninject.Planning.Bindings.Resolvers;
using Ninject.Planning.Strategies;
using Ninject.Selection;
using Ninject.Selection.Heuristics;
using Ninject.Syntax;
using Ninject.Activation;

#endregion

namespace Ninject
{
	/// <summary>
	/// The standard <see cref="IKernel"/> for use in stand-alone applications.
	/// </summary>
	public class StandardKernel : KernelBase
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the StandardKernel class.
		/// </summary>
		/// <param name="modules">The modules to load into the kernel.</param>
		public StandardKernel(params INinjectModule[] modules)
			: base(modules)
		{
		}

		/// <summary>
		/// Initializes a new instance of the StandardKernel class.
		/// </summary>
		/// <param name="settings">The configuration to use.</param>
		/// <param name="modules">The modules to load into the kernel.</param>
		public StandardKernel(INinjectSettings settings, params INinjectModule[] modules)
			: base(settings, modules)
		{
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets the kernel instance.
		/// </summary>
		protected override IKernel KernelInstance
		{
			// The kernel hands itself out as the kernel instance, so components that ask for
			// IKernel get this object.
			get { return this; }
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Registers services and components in the kernel.
		/// </summary>
		protected override void AddComponents()
		{
			// Several implementations registered under one interface, like the planning and
			// activation strategies, are all kept, so each line adds behaviour rather than
			// replacing an earlier one.
			this.Components.Add<IPlanner, Planner>();
			this.Components.Add<IPlanningStrategy, ConstructorReflectionStrategy>();
			this.Components.Add<IPlanningStrategy, PropertyReflectionStrategy>();
			this.Components.Add<IPlanningStrategy, MethodReflectionStrategy>();
			this.Components.Add<ISelector, Selector>();
			this.Components.Add<IConstructorScorer, StandardConstructorScorer>();
			this.Components.Add<IInjectionHeuristic, StandardInjectionHeuristic>();
			this.Components.Add<IPipeline, Pipeline>();
			this.Components.Add<IActivationStrategy, ActivationCacheStrategy>();
			this.Components.Add<IActivationStrategy, PropertyInjectionStrategy>();
			this.Components.Add<IActivationStrategy, MethodInjectionStrategy>();
			this.Components.Add<IActivationStrategy, InitializableStrategy>();
			this.Components.Add<IActivationStrategy, StartableStrategy>();
			this.Components.Add<IActivationStrategy, BindingActionStrategy>();
			this.Components.Add<IActivationStrategy, DisposableStrategy>();
			this.Components.Add<IBindingResolver, StandardBindingResolver>();
			this.Components.Add<IBindingResolver, OpenGenericBindingResolver>();
			this.Components.Add<IMissingBindingResolver, DefaultValueBindingResolver>();
			this.Components.Add<IMissingBindingResolver, SelfBindingResolver>();
			
			// Exactly one injector factory is registered, chosen by the
			// UseReflectionBasedInjection setting.
			if (!Settings.UseReflectionBasedInjection)
				this.Components.Add<IInjectorFactory, DynamicMethodInjectorFactory>();
			else
				this.Components.Add<IInjectorFactory, ReflectionInjectorFactory>();

			// Activated instances are tracked in the cache and pruned by the garbage-collection
			// pruner.
			this.Components.Add<ICache, Cache>();
			this.Components.Add<IActivationCache, ActivationCache>();
			this.Components.Add<ICachePruner, GarbageCollectionCachePruner>();
			this.Components.Add<IModuleLoader, ModuleLoader>();
			this.Components.Add<IModuleLoaderPlugin, CompiledModuleLoaderPlugin>();
			this.Components.Add<IAssemblyNameRetriever, AssemblyNameRetriever>();
		}
		
		#endregion
	}
}
