using Runner.Core.Suites;

namespace Runner.Core.ProjectManagement
{
    /// <summary>
    /// Reads a project file and builds the suite of all its tests.
    /// </summary>
    public interface IProjectManager
    {
        BelreNor.TestFixtures.ProjectInfo Read(string file);
        TestSuite CreateMasterSuite(BelreNor.TestFixtures.ProjectInfo projectInfo);
    }
}
