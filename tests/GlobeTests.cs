/*
 * Starts the Earth Globe component with radius 10 and checks its loaded layers, its context menu,
 * switching to a texture and keeping that choice through a write and read. State is read from
 * private fields by name, so renaming those fields in the component breaks this test.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Rhino.Display;
using Xunit;

namespace NorriNex.Tests
{
    public class GlobeTests
    {
        [Fact]
        public void EarthGlobeLoadsItsLayersAndSwitchesToTheChosenTexture()
        {
            var host = TestHost.Start("Earth Globe", "R=10");
            var globe = (GH_Component)host.Object;
            Assert.Empty(globe.RuntimeMessages(GH_RuntimeMessageLevel.Warning));
            Assert.Empty(globe.RuntimeMessages(GH_RuntimeMessageLevel.Error));
            Assert.True(TestData.Field<bool>(globe, "_geographyLoaded"));
            Assert.Equal(13, TestData.Field<List<Rhino.Geometry.Curve>>(globe, "_latitudeCurves").Count);
            // The expected 11.25 is 1.125 times the radius of 10, compared to six decimals.
            Assert.Equal(11.25, globe.ClippingBox.Max.X, 6);

            using (var menu = new ContextMenuStrip())
            {
                globe.AppendMenuItems(menu);
                // The Select Texture item is expected to be disabled until the textured sphere is
                // turned on.
                Assert.False(menu.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == "Select Texture").Enabled);
            }
            host.Menu("Use Textured Sphere");
            host.Menu("Earthnight");
            host.Preview();
            var material = TestData.Field<Dictionary<string, DisplayMaterial>>(globe, "_loadedMaterials")["earthnight.jpg"];
            Assert.EndsWith("earthnight.jpg", material.Material.BitmapTexturePath);

            // Writing to a fresh chunk and reading it into a new instance checks that the
            // textured-sphere flag and the texture index 1 are stored.
            var chunk = new GH_IO.Serialization.GH_LooseChunk("globe");
            globe.Write(chunk);
            var copy = (GH_Component)System.Activator.CreateInstance(globe.GetType());
            copy.Read(chunk);
            Assert.True(TestData.Field<bool>(copy, "_useTexturedSphere"));
            Assert.Equal(1, TestData.Field<int>(copy, "_selectedTextureIndex"));
        }
    }
}
