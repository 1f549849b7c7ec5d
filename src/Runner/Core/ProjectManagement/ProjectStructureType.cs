/*
 * Levels of the project tree, from the whole project down to one test case.
 */
namespace Runner.Core.ProjectManagement
{
    public enum ProjectStructureType
    {
        Project,
        Variant,
        Namespace,
        Test,
        TestCase
    }
}
