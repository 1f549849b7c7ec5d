/*
 * Checks how Switches.DiscoverSwitches sorts raw arguments into a dictionary keyed by name.
 */
using Runner.CUI;
using Xunit;

namespace Runner.Tests
{
    public class SwitchesTests
    {
        [Fact]
        public void SplitsPositionalArgumentsAndNamedSwitches()
        {
            // Positional arguments are keyed arg0, arg1 in order, switch names are lowercased, the
            // value is split at the first '=', and a bare switch or an empty value gives one empty
            // string.
            var switches = new Switches().DiscoverSwitches(new[] { "project.xml", "--toolLog", "--xml_report=out=1.xml", "--test=", "other" });

            Assert.Equal(new[] { "project.xml" }, switches["arg0"]);
            Assert.Equal(new[] { "other" }, switches["arg1"]);
            Assert.Equal(new[] { "" }, switches["toollog"]);
            Assert.Equal(new[] { "out=1.xml" }, switches["xml_report"]);
            Assert.Equal(new[] { "" }, switches["test"]);
            Assert.Equal(5, switches.Count);
        }
    }
}
