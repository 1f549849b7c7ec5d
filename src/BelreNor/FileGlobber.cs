/*
 * Filters a list of file paths by a simple star pattern, applied relative to a root prefix, and
 * returns the matching entries exactly as they were given. Root, pattern and each path are
 * lower-cased. The root is stripped from each path, and each path is reduced to its directory plus
 * its name without extension before comparing. A pattern that splits into two or more
 * star-separated pieces is matched piece by piece in order. Any other pattern is matched by
 * contains, ends-with, starts-with or equality, after an extension check.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace BelreNor
{
    public class FileGlobber : IFileGlobber
    {
        public string[] ResolveFiles(string[] files, string glob, string root, bool default_is_match_containing = true)
        {
            if (files == null)          throw new ArgumentNullException("files");
            if (glob  == null)          throw new ArgumentNullException("glob");
            if (root  == null)          throw new ArgumentNullException("root");

            var Files                   = new List<string>();
            root                        = root.ToLower().Trim(); 
            glob                        = glob.ToLower().Trim ();
            var originalGlob            = glob;
            var starsAtBeginning        = false;
            var starsAtEnd              = false;

            // Only one leading and one trailing star are removed, and their presence picks the
            // match mode below. For "*" alone the glob becomes empty and starsAtBeginning is set,
            // so every path under root matches, because EndsWith of an empty string is true.
            if (glob.StartsWith("*"))   { glob  = glob.Substring    (1);                                starsAtBeginning= true; }
            if (glob.EndsWith("*"))     { glob  = glob.Substring    (0, glob.Length - 1);               starsAtEnd      = true; }
            // Containing match applies with stars at both ends or at neither end. When
            // default_is_match_containing is false, a star-less glob needs full equality instead.
            var match_containing        = default_is_match_containing && 
                                            starsAtEnd == starsAtBeginning;

            var extension               = Path.GetExtension(glob);
            if (!glob.EndsWith(extension)) extension = string.Empty;
            // Drops the extension from the glob so it lines up with paths reduced the same way:
            // "test.c" becomes "\test", then "test" after the trim.
            if (!string.IsNullOrEmpty(glob.Trim()))
            {
                glob    = Path.GetDirectoryName     (glob) + @"\" + 
                          Path.GetFileNameWithoutExtension(glob);
                glob                    = glob.Trim(@"\ ".ToCharArray());
            }

            // Example: "src\*test.c" reduces to "src\*test" and splits into "src\" and "test".
            // lookFor is the first piece.
            var globSplits              = glob.Split(new[] {'*'}, StringSplitOptions.RemoveEmptyEntries);
            var lookFor                 = globSplits.Length > 0 ? globSplits[0] : string.Empty ;

            foreach (var file in files)
            {
                bool inOrder            = true;
                var filename            = file.Trim(" \\".ToCharArray()).ToLower();

                // Paths outside root are skipped. The comparison uses the path after its outer
                // spaces and backslashes are trimmed.
                if (!filename.StartsWith(root)) continue;

                // The root is stripped from the start so the glob matches against the path relative
                // to it.
                if (root != string.Empty)   filename = filename.Substring(root.Length).Replace(@"\\", @"\");
                // Example: root "c:\proj" and file "C:\proj\src\footest.c" give "src\footest".
                filename                = Path.GetDirectoryName     (filename) + @"\" + 
                                          Path.GetFileNameWithoutExtension(filename);
                filename                = filename.Trim('\\').ToLower();


                if (globSplits.Length > 1)
                {
                    var index           = -1;
                    var next            = 0;

                    // Each piece must occur at or after the start of the previous match, and
                    // IndexOf returning -1 ends the loop as a non-match. Pieces that are a bare
                    // backslash are skipped. For "src\footest", "src\" is found at 0 and "test" at
                    // 7.
                    for (int i = 0; (i < globSplits.Length) & inOrder; i++)
                    {
                        if (globSplits[i] == @"\") continue;
                                    next    = filename.IndexOf(globSplits[i], (index < 0) ? 0 : index);
                        if (next <  index || next == -1) inOrder = false;
                                    index   = next;
                    }

                    if (!inOrder) continue;
                    // Without a leading star the path must begin with the first piece. Without a
                    // trailing star it must end with the last piece.
                    if (!originalGlob.StartsWith("*") && 
                        !filename.StartsWith(lookFor)) continue;
                    if (!originalGlob.EndsWith("*") && 
                        !filename.EndsWith  (globSplits[globSplits.Length - 1])) continue;

                    Files.Add(file);
                }
                else
                {
                    // Extension comparison ignores case, as the lower-cased glob extension does.
                    if (!string.IsNullOrEmpty(extension)) if (Path.GetExtension(file).ToLower() != extension) continue;

                         // At most one add per path, with the modes tried in this order.
                         if (match_containing && filename.Contains(lookFor))    Files.Add(file);
                    else if (starsAtBeginning && filename.EndsWith(lookFor))    Files.Add(file);
                    else if (starsAtEnd       && filename.StartsWith(lookFor))  Files.Add(file);
                    else if (!default_is_match_containing && filename == lookFor)Files.Add(file);
                }
            }

            return Files.ToArray();
        }
    }
}
