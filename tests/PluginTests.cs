/*
 * Checks, once the plugin has loaded, that the assembly info reports its name, that the Wizard
 * category has an icon and the symbol 'W', and that the component server has proxies named Counter
 * and Groups Names.
 */
using System.Linq;
using Grasshopper;
using NorriNex.Example;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NorriNex.Tests
{
    public class PluginTests
    {
        [Fact]
        public void LoadsInfoPriorityLoadsAndObjects()
        {
            Assert.Equal("WizardPlugin", Host.Info.Name);
            Assert.NotNull(Instances.ComponentServer.GetCategoryIcon("Wizard"));
            Assert.Equal('W', Instances.ComponentServer.GetCategorySymbol("Wizard"));
            var names = Instances.ComponentServer.ObjectProxies.Select(p => p.Desc.Name).ToList();
            Assert.Contains("Counter", names);
            Assert.Contains("Groups Names", names);
        }
    }
}
