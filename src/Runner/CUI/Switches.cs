using System;
using System.Collections.Generic;

namespace Runner.CUI
{
    /// <summary>
    /// Splits the command line into switches: positional arguments become "arg0", "arg1" and so
    /// on, "--name=value" gives the key "name" in lower case, and "--name" alone an empty value.
    /// </summary>
    public class Switches
    {
        public Dictionary<string, string[]> DiscoverSwitches(string[] arguments)
        {
            if (arguments == null) throw new ArgumentException("arguments passed null.");

            var switches                = new Dictionary<string, string[]>();
            var positional              = 0;
            foreach (var argument in arguments)
            {
                if (!argument.StartsWith("--"))
                {
                    switches["arg" + positional++] = new[] { argument };
                    continue;
                }
                var pair                = argument.Substring(2).Split(new[] { '=' }, 2);
                switches[pair[0].ToLower()] = new[] { pair.Length > 1 ? pair[1] : string.Empty };
            }
            return switches;
        }
    }
}
