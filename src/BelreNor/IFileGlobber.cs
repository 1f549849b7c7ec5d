/*
 * Contract for matching a list of files against a glob under a root folder.
 */
namespace BelreNor
{
    public interface IFileGlobber
    {
        string[] ResolveFiles(string[] files, string glob, string root, bool default_is_match_containing = true);
    }
}
