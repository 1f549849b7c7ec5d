using Runner.Core.Suites;

namespace Runner.Core.ProjectManagement
{
    /// <summary>
    /// Builds the project, variant, namespace, test and test case tree of a suite.
    /// </summary>
    public interface IProjectStructureGenerator
    {
        ProjectStructure Create(TestSuite suite);
    }
}
