/*
 * Checks that the explode components grow one output per branch or per requested index after a
 * timed run and give those outputs informative nicknames, and that Groups Names lists group
 * nicknames.
 */
using System.Linq;
using Xunit;

namespace NorriNex.Tests
{
    public class TreeTests
    {
        [Fact]
        public void ExplodeTreeGivesOneOutputPerBranch()
        {
            // In the input text '|' separates branches and ';' separates items, so Branch 1 holds
            // 3, 4 and 5, and its nickname shows the count 3.
            var host = TestHost.Start("Explode Tree", "Tree=1;2|3;4;5");
            host.Run(300);
            Assert.Equal(new object[] { 3, 4, 5 }, host.Values("Branch 1").ToArray());
            Assert.Equal("Branch 1 (3)", host.Output("Branch 1").NickName);
        }

        [Fact]
        public void ExplodeListGivesOneOutputPerItem()
        {
            // Indices 2 and 0 give two outputs. Output Item 0 holds 'c', taken from index 2, and
            // is nicknamed Item 2.
            var host = TestHost.Start("Explode List", "List=a;b;c", "Indices=2;0");
            host.Run(300);
            Assert.Equal(2, ((Grasshopper.Kernel.IGH_Component)host.Object).Params.Output.Count);
            Assert.Equal("c", host.Values("Item 0")[0]);
            Assert.Equal("Item 2", host.Output("Item 0").NickName);
        }

        [Fact]
        public void GroupsNamesListsGroupNicknames()
        {
            var host = TestHost.Start("Groups Names");
            host.Group("Walls");
            host.Click("-30,-30");
            Assert.Equal(new object[] { "Walls" }, host.Values("Groups").ToArray());
        }
    }
}
