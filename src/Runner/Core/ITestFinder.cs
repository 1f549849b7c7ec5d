using BelreNor.TestFixtures;
using Runner.Core.Suites;

namespace Runner.Core
{
    /// <summary>
    /// Selects the tests of a suite that a filter criteria names.
    /// </summary>
    public interface ITestFinder
    {
        TestSuite FilterTests(ProjectInfo project, TestSuite suite, FilterCriteria criteria);
    }
}
