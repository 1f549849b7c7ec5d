/*
 * Expands a list of directory specifications, relative to a root, into concrete directory paths,
 * using an injected IDirectory for listings. Slashes are first normalized to backslashes, then
 * specifications are processed in order. A plain entry is combined with the root. An entry with
 * stars is split into a fixed base directory plus up to two glob segments, which are listed and
 * filtered. An entry starting with a dash removes earlier results instead of adding.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SystemInterface.IO;

namespace BelreNor
{
    public class PathGlobber : IPathGlobber
    {
        /// <summary>
        /// Source of the directory listings, so listings can be supplied by any IDirectory
        /// implementation.
        /// </summary>
        private IDirectory _dir;

        public PathGlobber(IDirectory directory) { _dir = directory; }

        public string[] ResolvePaths(string[] paths, string root)
        {
            if (paths == null) throw new ArgumentNullException("paths");
            if (root  == null) throw new ArgumentNullException("root");
            paths                           = convert_path_characters(paths);

            var directories                 = new List<string>();
            for (int i = 0; i < paths.Length; i++)
            {
                var expanded_dir            = new List<string>();
                var dir                     = paths[i].Trim();
                // Trim('-') also strips trailing dashes, so a name ending in a dash loses it
                // before combining.
                var is_negation             = dir.StartsWith("-");
                    dir                     = dir.Trim(new char[]{'-'});

                if (dir.Contains("*"))
                {
                    var split               = dir.Split(new []{'\\'}, StringSplitOptions.RemoveEmptyEntries);
                    dir                     = string.Empty;
                    var glob                = string.Empty;
                    var next_dir_is_glob    = false;
                    var glob_level          = 0;
                    for(int j = 0; j < split.Length; j++)
                    {
                        if (split[j].Trim().Contains("*") || next_dir_is_glob)  { glob += split[j].Trim() + @"\"; next_dir_is_glob = true; glob_level++; }
                        else                                    dir     += split[j].Trim() + @"\";
                    }

                    // Combining with an empty base, as for a bare "*", yields the root itself.
                    dir     = Path.Combine(root, dir).Trim('\\');
                    // The base directory itself is always part of the result, in addition to any
                    // matched subdirectories.
                    expanded_dir.Add(dir);
                    glob    = glob.Trim('\\');
                    if (glob_level > 0)
                    {
                        if (glob_level > 2) throw new ArgumentException("Only two levels of globbing is supported.");
                        // A bare "*" lists direct children. "*\*" lists every descendant at any
                        // depth.
                        if (glob == "*")                expanded_dir.AddRange(_dir.GetDirectories(dir, "*",    SearchOption.TopDirectoryOnly));
                        else if (glob == @"*\*")        expanded_dir.AddRange(_dir.GetDirectories(dir, "*",    SearchOption.AllDirectories));
                        else
                        {
                            var search_type             = (glob_level == 1) ? SearchOption.TopDirectoryOnly : SearchOption.AllDirectories;
                            var options                 = _dir.GetDirectories(dir, "*", search_type);
                            var starts_with             = glob.StartsWith("*");
                            var ends_with               = glob.EndsWith("*");
                            var match_containing        = ends_with && starts_with;
                            var lookFor                 = glob.Trim('*', '\\');
                            foreach (var option in options)
                                if      (match_containing   && Path.GetFileName(option).ToLower().Contains(lookFor.ToLower())) expanded_dir.Add(option);
                                else if (starts_with        && option.ToLower().EndsWith(lookFor.ToLower()))                                expanded_dir.Add(option);
                                else if (ends_with          && Path.GetFileName(option).ToLower().StartsWith(lookFor.ToLower())) expanded_dir.Add(option);
                        }
                    }
                }
                else expanded_dir.Add(Path.Combine(root, dir));

                // A negation removes every earlier entry that equals one of its expanded paths,
                // ignoring case and outer backslashes. Entries added by later specifications are
                // not affected.
                if (is_negation)
                    for (int j = 0; j < expanded_dir.Count; j++)
                    {
                        var temp    = expanded_dir[j].Trim('\\').ToLower();
                        directories.RemoveAll(s => s.Trim('\\').ToLower() == temp);
                    }
                else directories.AddRange(expanded_dir);
            }

            return directories.ToArray();
        }

        private static string[] convert_path_characters(string[] paths)
        {
            // Example: "src//lib" becomes "src\\lib" and then "src\lib".
            var buffer = new List<string>();
            foreach (var path in paths)
                buffer.Add(path.Replace("/", @"\").Replace(@"\\", @"\"));

            return buffer.ToArray();
        }

        public bool ContainsGlob(string path)
        {
            // Null or empty input throws. A trimmed path counts as a glob if it has a star
            // anywhere or starts with a dash.
            if (string.IsNullOrEmpty(path)) throw new ArgumentNullException("path");
            path    = path.Trim();
            return (path.Contains("*") || path.StartsWith("-"));
        }
    }
}
