/*
 * Checks the box-joint components. Box Pattern lays out the flat finger-jointed panels of a 10 x 6
 * x 4 box, and Box View folds those panels back onto the box, pushed outward by an offset. Folded
 * wires the first three pattern outputs into Box View, so each test runs one solution through both
 * components. Bounding boxes are compared as text to keep the expected numbers readable.
 */
using System.Linq;
using Grasshopper.Kernel;
using NorriNex.Example;
using Rhino.Geometry;
using Xunit;

namespace NorriNex.Tests
{
    public class BoxTests
    {
        /// <summary>Box Pattern cuts the panels of a 10 x 6 x 4 box from 0.5 thick board; Box View folds them onto it, wired as on a canvas.</summary>
        private static Host Folded(string open, string offset)
        {
            var host = TestHost.Start("Box Pattern", "Input Box=box:0,0,0,10,6,4", "Step=1", "Thickness=0.5", "Open=" + open);
            var pattern = (IGH_Component)host.Object;
            host.Create("Box View");
            host.SetInput("Input Box", "box:0,0,0,10,6,4");
            host.SetInput("Thickness", "0.5");
            host.SetInput("Offset", offset);
            // Connects each of the first three pattern outputs to the Box View input of the same
            // name; host.Input finds the input only when the names match.
            for (int i = 0; i < 3; i++) host.Input(pattern.Params.Output[i].Name).AddSource(pattern.Params.Output[i]);
            host.Solve();
            return host;
        }

        /// <summary>
        /// Formats the bounding box as its min and max corners, for example "0,0,0 10,6,0".
        /// </summary>
        private static string Box(GeometryBase g)
        {
            var b = g.GetBoundingBox(true);
            return $"{b.Min} {b.Max}";
        }

        [Fact]
        public void BoxPatternCutsMatingPanelsThatBoxViewFoldsOntoTheBox()
        {
            var host = Folded("false", "1");
            var pattern = (IGH_Component)host.Document.Objects.First(o => o.Name == "Box Pattern");
            var panels = pattern.Params.Output.Select(p => p.VolatileData.AllData(true).Select(g => { g.CastTo(out Curve c); return c; }).ToList()).ToList();
            Assert.All(panels, list => Assert.Equal(2, list.Count));
            Assert.All(panels.SelectMany(l => l), c => Assert.True(c.IsClosed));
            // the top's notches take the front's fingers: the front spans between the sides, inside the top and bottom
            Assert.Equal("0,0,0 10,6,0", Box(panels[0][0]));
            // The front starts at x 11, which is the top's width of 10 plus a gap of 1. Its width
            // of 9 is 10 minus two side thicknesses of 0.5.
            Assert.Equal("11,0,0 20,4,0", Box(panels[1][0]));
            Assert.Equal("21,0,0 27,4,0", Box(panels[2][0]));
            Assert.Contains(new Point3d(1.5, 0.5, 0), panels[0][0].ToPolyline());
            Assert.Contains(new Point3d(12, 0, 0), panels[1][0].ToPolyline());
            // With Offset 1 each panel moves 1 outward. For example, the bottom goes from z 0..0.5
            // to -1..-0.5, and the top goes from 3.5..4 to 4.5..5.
            Assert.Equal(new[]
            {
                "0,0,-1 10,6,-0.5", "0,0,4.5 10,6,5", "0.5,-1,0 9.5,-0.5,4", "0.5,6.5,0 9.5,7,4", "-1,0,0 -0.5,6,4", "10.5,0,0 11,6,4"
            }, host.Values("Box").Select(b => Box((Brep)b)));
        }

        [Fact]
        public void AnOpenBoxHasNoTopAndItsFrontIsClosedAtTheTop()
        {
            var host = Folded("true", "0");
            var pattern = (IGH_Component)host.Document.Objects.First(o => o.Name == "Box Pattern");
            // Open=true drops the top, so the first output keeps only the bottom.
            Assert.Single(pattern.Params.Output[0].VolatileData.AllData(true));
            // With Offset 0 the panels sit on the box itself. The bottom spans z 0 to 0.5, and the
            // front and back lie between the side panels at x 0.5 to 9.5.
            Assert.Equal(new[] { "0,0,0 10,6,0.5", "0.5,0,0 9.5,0.5,4", "0.5,5.5,0 9.5,6,4", "0,0,0 0.5,6,4", "9.5,0,0 10,6,4" },
                host.Values("Box").Select(b => Box((Brep)b)));
        }
    }
}
