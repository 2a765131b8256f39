/*
 * Drives the architectural space component and its geometry extractor through a host, using
 * context-menu clicks and mouse gestures sent to the canvas. Results are read back in three ways:
 * by reflection on the space's public properties, by serialising to GH_IO chunks, and by counting
 * pixels of a canvas render. The extractor test reads the geometry outputs instead. Within each
 * test the steps depend on order, because every gesture acts on the state that the previous one
 * left behind. Test parallelization is off for the assembly, so the shared Grasshopper component
 * server is never used by two tests at once.
 */
using System.Collections;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.Kernel;
using NorriNex.Example;
using Rhino.Geometry;
using Xunit;

namespace NorriNex.Tests
{
    public class SpaceTests
    {
        /// <summary>
        /// Reading properties by name means the test needs no compile-time reference to the space's
        /// concrete type; a misspelt name makes GetProperty return null and the GetValue call then
        /// throws NullReferenceException.
        /// </summary>
        private static object Get(object obj, string property) => obj.GetType().GetProperty(property).GetValue(obj);

        /// <summary>Opens an object's context menu and clicks an item, as the canvas would.</summary>
        private static void Menu(IGH_DocumentObject obj, string text)
        {
            using (var menu = new ContextMenuStrip())
            {
                // AppendMenuItems fills the strip the way the canvas does before showing it; First
                // throws if no top-level item carries exactly this text, so a renamed item fails
                // here.
                obj.AppendMenuItems(menu);
                menu.Items.OfType<ToolStripMenuItem>().First(i => i.Text == text).PerformClick();
            }
        }

        /// <summary>
        /// A drag is a down at the start, a single move with the left button held straight to the
        /// end, and an up there, so handlers see one jump rather than a path.
        /// </summary>
        private static void Drag(Host host, PointF from, PointF to)
        {
            host.Canvas.SendMouseDown(from);
            host.Canvas.SendMouseMove(to, MouseButtons.Left);
            host.Canvas.SendMouseUp(to);
        }

        [Fact]
        public void SpaceRoundsCornersPlacesDoorsAndOpeningsMovesAndResizes()
        {
            var host = TestHost.Start("Architectural Space");
            var space = host.Object;
            // Corner handles are switched on before the gesture from near the top-left corner that
            // is expected to change the first corner radius.
            host.Menu("Show Corner Handles");
            host.Click("8.5,8.5>30,30");
            // CornerRadii is an array whose first entry is checked against a 40 to 44 band rather
            // than one exact value.
            Assert.InRange(((float[])Get(space, "CornerRadii"))[0], 40f, 44f);

            host.Menu("Place Door");
            // The door gesture starts near the top edge and is followed by a click at its own end
            // point before Doors is read; the checks expect one door on the Top edge at about the
            // middle, opening inward.
            host.Click("75,2>90,30");
            host.Click("90,30");
            // Single throws unless exactly one door exists, so an extra placement fails the test
            // at this point.
            var door = ((IList)Get(space, "Doors")).Cast<object>().Single();
            Assert.Equal("Top", Get(door, "Edge").ToString());
            Assert.InRange((float)Get(door, "RelativePosition"), 0.49f, 0.51f);
            Assert.True((bool)Get(door, "IsOpenInward"));

            host.Menu("Place Opening");
            host.Click("2,60>20,60");
            host.Click("20,60");
            Assert.Equal("Left", Get(((IList)Get(space, "Openings"))[0], "Edge").ToString());

            // Round trip: the space is written into a loose chunk and read into a fresh instance
            // from the component server, and the copy is compared with the live values rather than
            // fixed numbers.
            var chunk = new GH_IO.Serialization.GH_LooseChunk("Space");
            space.Write(chunk);
            var copy = Grasshopper.Instances.ComponentServer.FindObjectByName("Architectural Space").CreateInstance();
            copy.Read(chunk);
            Assert.Equal(((float[])Get(space, "CornerRadii"))[0], ((float[])Get(copy, "CornerRadii"))[0]);
            Assert.Equal("Top", Get(((IList)Get(copy, "Doors"))[0], "Edge").ToString());
            Assert.Equal("Left", Get(((IList)Get(copy, "Openings"))[0], "Edge").ToString());

            // A gesture inside the body moves the whole space, and the expected bounds put it at
            // 120,120 with an unchanged 150 by 150 size.
            host.Click("75,100>95,120");
            Assert.Equal(new RectangleF(120, 120, 150, 150), space.Attributes.Bounds);
            // A gesture from near the right edge resizes instead: the pointer moves 20 units, from
            // x 148 to x 168, so the width grows from 150 to 170.
            host.Click("148,75>168,75");
            Assert.Equal(170, space.Attributes.Bounds.Width);

            host.Menu("Delete All Doors and Openings");
            Assert.Empty((IList)Get(space, "Doors"));
            Assert.Empty((IList)Get(space, "Openings"));

            // The colour picker and a table of combo boxes are hosted controls in the context
            // menu, and the test sets them directly rather than through clicks.
            using (var menu = new ContextMenuStrip())
            {
                space.AppendMenuItems(menu);
                var controls = menu.Items.OfType<ToolStripControlHost>().Select(h => h.Control).ToList();
                // A white fill first means the brightness-based ink count measures only what is
                // drawn on top of the fill.
                controls.OfType<Grasshopper.GUI.GH_ColourPicker>().Single().Colour = Color.White;
                int plain = InkedPixels(host);
                // Choosing Cross in the table's second combo box must add more than 1000 inked
                // pixels over the plain count.
                controls.OfType<TableLayoutPanel>().Single().Controls.OfType<ComboBox>().ElementAt(1).SelectedItem = "Cross";
                Assert.True(InkedPixels(host) > plain + 1000);
            }
            // The colour chosen in the picker stays on the space after the menu strip is disposed.
            Assert.Equal(Color.White, Get(space, "FillColor"));

            // Image settings are injected by editing a serialised chunk. A red 8 by 8 PNG goes
            // under ImageData, together with ImageStyle 2 and ImageTransparency 0, and the chunk
            // is then read back into the live space.
            var withImage = new GH_IO.Serialization.GH_LooseChunk("Space");
            space.Write(withImage);
            using (var red = new Bitmap(8, 8))
            using (var png = new System.IO.MemoryStream())
            {
                using (var g = Graphics.FromImage(red)) g.Clear(Color.Red);
                red.Save(png, System.Drawing.Imaging.ImageFormat.Png);
                withImage.SetByteArray("ImageData", png.ToArray());
            }
            withImage.SetInt32("ImageStyle", 2);
            withImage.SetInt32("ImageTransparency", 0);
            space.Read(withImage);
            // For the 170 by 150 space, the scan covers 150 by 130, which is 19500 pixels, so more
            // than 10000 strongly red pixels means the image covers over half the inner area.
            Assert.True(Pixels(host, c => c.R > 200 && c.G < 80) > 10000);
        }

        /// <summary>
        /// A pixel counts as inked when its brightness is below 0.97, so white fill and near-white
        /// edges are left out.
        /// </summary>
        private static int InkedPixels(Host host) => Pixels(host, c => c.GetBrightness() < 0.97f);

        /// <summary>Paints the canvas and counts the pixels inside the space that match.</summary>
        private static int Pixels(Host host, System.Func<Color, bool> match)
        {
            var b = host.Object.Attributes.Bounds;
            using (var bitmap = new Bitmap((int)b.Width, (int)b.Height))
            using (var g = Graphics.FromImage(bitmap))
            {
                // The bitmap matches the space's bounds, and translating by minus their origin
                // puts the space's top-left at pixel 0,0, so only the space is captured.
                g.TranslateTransform(-b.X, -b.Y);
                host.Canvas.Render(g);
                int dark = 0;
                // A 10-pixel margin is skipped on every side to keep outlines and edge handles out
                // of the count; despite its name, dark counts every pixel that matches.
                for (int x = 10; x < bitmap.Width - 10; x++)
                    for (int y = 10; y < bitmap.Height - 10; y++)
                        if (match(bitmap.GetPixel(x, y))) dark++;
                return dark;
            }
        }

        [Fact]
        public void ExtractorFollowsEverySpaceAsItChanges()
        {
            // The extractor starts with Up set to true and no space on the canvas, and it reports
            // that case as a remark rather than an error.
            var host = TestHost.Start("Extract All Space Geometry", "Up=true");
            Assert.Contains("No ArchitecturalSpaceComponent found on the canvas.", ((IGH_ActiveObject)host.Object).RuntimeMessages(GH_RuntimeMessageLevel.Remark));

            // Adding a space must update the extractor without an explicit Solve here. The bounds
            // run from -100,-250 to 50,-100, a 150 square, because geometry flips the canvas Y
            // axis.
            var space = host.Add("Architectural Space");
            var bounds = (Curve)host.Values("Space Bounds").Single();
            var box = bounds.GetBoundingBox(true);
            Assert.Equal(new Point3d(-100, -250, 0), box.Min);
            Assert.Equal(new Point3d(50, -100, 0), box.Max);
            Assert.Equal("Space", host.Values("Labels").Single());

            Menu(space, "Place Door");
            // The door gesture starts near canvas point -25,102, and the panel starts at -25,-100
            // on the edge; it swings 30 units inward, and both ends of the arc are 30 from that
            // hinge point.
            Drag(host, new PointF(-25, 102), new PointF(-10, 130));
            host.Canvas.SendMouseDown(new PointF(-10, 130));
            host.Canvas.SendMouseUp(new PointF(-10, 130));
            var panel = (Curve)host.Values("Door Panels").Single();
            Assert.Equal(new Point3d(-25, -100, 0), panel.PointAtStart);
            Assert.Equal(new Point3d(-25, -130, 0), panel.PointAtEnd);
            var arc = (Curve)host.Values("Door Arcs").Single();
            Assert.Equal(30, arc.PointAtStart.DistanceTo(panel.PointAtStart), 3);
            Assert.Equal(30, arc.PointAtEnd.DistanceTo(panel.PointAtStart), 3);
            var hole = ((Curve)host.Values("Door Bounds").Single()).GetBoundingBox(true);
            // The door hole is 30 long along the edge and 4 thick across it, centred on y -100.
            Assert.Equal(new Point3d(-25, -102, 0), hole.Min);
            Assert.Equal(new Point3d(5, -98, 0), hole.Max);
            using (var menu = new ContextMenuStrip())
            {
                space.AppendMenuItems(menu);
                // The first entry of the Doors submenu hosts a control with exactly one button;
                // clicking it must leave the Door Panels output empty.
                var doors = menu.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == "Doors");
                ((ToolStripControlHost)doors.DropDownItems[0]).Control.Controls.OfType<Button>().Single().PerformClick();
            }
            Assert.Empty(host.Values("Door Panels"));

            Menu(space, "Show Corner Handles");
            // The length of the curve is taken right after the corner drag, because the
            // double-click on that handle must then make the bounds curve more than one unit
            // shorter.
            Drag(host, new PointF(-91.5f, 108.5f), new PointF(-70, 130));
            double filleted = ((Curve)host.Values("Space Bounds").Single()).GetLength();
            host.Canvas.SendMouseDoubleClick(new PointF(-70, 130));
            Assert.True(((Curve)host.Values("Space Bounds").Single()).GetLength() < filleted - 1);

            // The space's minimum X follows the 20-unit drag, moving from -100 to -80.
            Drag(host, new PointF(-25, 175), new PointF(-5, 175));
            box = ((Curve)host.Values("Space Bounds").Single()).GetBoundingBox(true);
            Assert.Equal(-80, box.Min.X);

            var label = new PointF(0, 175);
            // Selecting, double-clicking and typing at the label point must change the Labels
            // output to Kitchen.
            host.Canvas.SendMouseDown(label);
            host.Canvas.SendMouseUp(label);
            host.Canvas.SendMouseDoubleClick(label);
            host.Type("Kitchen");
            Assert.Equal("Kitchen", host.Values("Labels").Single());

            // Removing the space must empty the outputs at once; after Up is set to false, a newly
            // added space is not picked up even after Solve.
            host.Document.RemoveObject(space, true);
            Assert.Empty(host.Values("Space Bounds"));
            host.SetInput("Up", "false");
            host.Add("Architectural Space");
            host.Solve();
            Assert.Empty(host.Values("Labels"));
        }
    }
}
