/*
 * Registers the runner's services with Ninject by mapping each interface to its concrete type.
 * Most bindings use singleton scope, so every consumer shares one instance per kernel. IProcess
 * and IXmlSerializer have no scope, so each resolution gets a new object. The
 * XmlSerializerProvider builds that serializer on each request.
 */
using System;
using BelreNor;
using Ninject.Modules;
using Runner.Core.PlatformRunners;
using Runner.Core.ProjectManagement;
using Runner.Core.Suites;
using Runner.Core.TestOutputParsers;
using SystemInterface.Diagnostics;
using SystemInterface.IO;
using SystemInterface.XML.Serialization;
using SystemWrapper.Diagnostics;
using SystemWrapper.IO;
using SystemWrapper.XML;
using SystemWrapper.XML.Serialization;
using Ninject;
using Ninject.Activation;

namespace Runner.Core
{
	public class CoreBindings : NinjectModule
	{
		#region Inner Classes

		/// <summary>
		/// Builds a new XmlSerializerWrapper on each request, set up for ProjectInfo with
		/// TargetInfo passed as an extra known type so ProjectInfo data that holds TargetInfo can
		/// be handled.
		/// </summary>
		public class XmlSerializerProvider : Provider<IXmlSerializer>
		{
			protected override SystemInterface.XML.Serialization.IXmlSerializer CreateInstance(IContext context)
			{
				var serializer = new XmlSerializerWrapper();
				serializer.NewXMLSerializer(typeof(BelreNor.TestFixtures.ProjectInfo), new Type[] { typeof(BelreNor.TestFixtures.TargetInfo) });

				return serializer;
			}
		}

		#endregion

		#region Overridden methods

		public override void Load()
		{
			Bind<IProcess>().To<ProcessWrap>();

			Bind<SystemInterface.IO.IFile>().To<FileWrap>().InSingletonScope();
			Bind<SystemInterface.IO.IDirectory>().To<DirectoryWrap>().InSingletonScope();

			Bind<IProcessSpawner>().To<ProcessSpawner>().InSingletonScope();
			Bind<IRunnerStore>().To<RunnerStore>().InSingletonScope();

			Bind<IFileDiscovery>().To<FileDiscovery>().InSingletonScope();

			Bind<IProjectStructureGenerator>().To<ProjectStructureGenerator>().InSingletonScope();

			Bind<ITestFinder>().To<TestFinder>().InSingletonScope();
			Bind<ITestOutputParser>().To<UnityTestOutputParser>().InSingletonScope();
			Bind<ITestRunner>().To<TestRunner>().InSingletonScope();

			Bind<IXMLReportFileGenerator>().To<XMLReportFileGenerator>().InSingletonScope();
			Bind<ISuiteReportToXMLFormatter>().To<SuiteReportToXMLFormatter>().InSingletonScope();
			Bind<IXmlSerializer>().ToProvider<XmlSerializerProvider>();

			Bind<IProjectManager>().To<ProjectManager>().InSingletonScope();
			Bind<ITestSuiteRunner>().To<TestSuiteRunner>().InSingletonScope();
			Bind<IFileGlobber>().To<FileGlobber>().InSingletonScope();
		}

		#endregion
	}
}
