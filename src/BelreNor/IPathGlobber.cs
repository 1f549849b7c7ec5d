/*
 * Contract for expanding paths under a root and detecting globs in them.
 */
namespace BelreNor
{
    public interface IPathGlobber
    {
        string[] ResolvePaths(string[] paths, string root);
        bool ContainsGlob(string path);
    }
}
