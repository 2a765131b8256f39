/*
 * Tests drawing, sketching, shape, group, locking, list, material and view components by setting
 * inputs, clicking, choosing menus and rendering the Grasshopper canvas into bitmaps. Private
 * state is read through Member by public name, and helper objects are placed directly in
 * host.Document. Several checks call Paint first because those components act while the canvas is
 * drawn: selections are only cleared, or bounds only laid out, after a render. Canvas Y runs down
 * while Rhino Y runs up, so a point at (40, -40, 0) is painted at pixel (40, 40).
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.GUI;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using NorriNex.Example;
using Rhino.Geometry;
using Xunit;

namespace NorriNex.Tests
{
    public class CanvasToolsTests
    {
        private static object Member(object obj, string name)
        {
            var type = obj.GetType();
            // The property is tried first and the field second. Without binding flags, both
            // lookups find public members only, and a name that matches neither gives null.
            return type.GetProperty(name)?.GetValue(obj) ?? type.GetField(name)?.GetValue(obj);
        }

        /// <summary>Paints the canvas from its origin into a bitmap.</summary>
        private static Bitmap Paint(Host host, int size = 100)
        {
            // A Bitmap starts transparent, so it is cleared to white to make unpainted pixels
            // compare equal to Color.White.
            var bitmap = new Bitmap(size, size);
            using (var g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.White);
                host.Canvas.Render(g);
            }
            return bitmap;
        }

        private static IGH_DocumentObject Add(Host host, string name, float x, float y)
        {
            var obj = Grasshopper.Instances.ComponentServer.FindObjectByName(name).CreateInstance();
            obj.Attributes.Pivot = new PointF(x, y);
            // The object is placed at the given pivot before it joins the document. The second
            // argument of false adds it without updating the document at once.
            host.Document.AddObject(obj, false);
            return obj;
        }

        private static GH_Group Group(Host host, string name, params IGH_DocumentObject[] objects)
        {
            var group = new GH_Group { NickName = name };
            foreach (var o in objects) group.AddObject(o.InstanceGuid);
            // The group is inserted at index 0 of the document's object list, after its members
            // are set by their instance GUIDs.
            host.Document.AddObject(group, false, 0);
            return group;
        }

        private static GH_Markup[] Markups(Host host) => host.Document.Objects.OfType<GH_Markup>().ToArray();

        [Fact]
        public void DrawPointsCurvesAndTextsPaintOnlyWhenShown()
        {
            var points = TestHost.Start("Draw Points", "Points=40,-40,0", "Fill=true", "Size=10", "Show=true");
            // The filled point of size 10 at (40, -40, 0) covers pixel (40, 40) in red; with Show
            // false the same pixel stays white.
            Assert.Equal(Color.Red.ToArgb(), Paint(points).GetPixel(40, 40).ToArgb());
            points.SetInput("Show", "false");
            points.Solve();
            Assert.Equal(Color.White.ToArgb(), Paint(points).GetPixel(40, 40).ToArgb());

            var curves = TestHost.Start("Draw Curves", "Curves=line:0,-20,0,80,-20,0", "Scale=0.5", "Show=true");
            var drawn = Paint(curves);
            // The line at y=-20, scaled by 0.5, is drawn around pixel row 10. Halving the x range
            // of 0 to 80 ends it at x=40, so x=35 is on the line and x=60 is left white.
            Assert.Contains(new[] { 9, 10, 11 }, y => drawn.GetPixel(35, y).B > 200 && drawn.GetPixel(35, y).R < 160);
            Assert.Equal(Color.White.ToArgb(), drawn.GetPixel(60, 10).ToArgb());

            var texts = TestHost.Start("Draw Texts", "Texts=W", "Points=40,-40,0", "Font Size=20", "Show=true");
            // Scans x from 10 to 37 and y from 10 to 69 for a strongly blue pixel, meaning text
            // drawn to the left of x=38.
            bool BlueLeftOf40(Bitmap b) => Enumerable.Range(10, 28).Any(x => Enumerable.Range(10, 60).Any(y => b.GetPixel(x, y).B > 200 && b.GetPixel(x, y).R < 100));
            Assert.True(BlueLeftOf40(Paint(texts)));
            texts.SetInput("Position", "1");
            texts.Solve();
            // Changing Position to 1 moves the text so that none of it falls left of x=38.
            Assert.False(BlueLeftOf40(Paint(texts)));
        }

        [Fact]
        public void SketchTurnsCurvesIntoACanvasMarkupAndSketchesFreehand()
        {
            var host = TestHost.Start("Sketch", "Curves=polyline:0,0,0;10,-20,0", "Scale=2", "Pattern=9", "Create=true");
            host.Run(50);
            host.SetInput("Width", "2");
            host.Solve();
            var markup = Markups(host).Single();
            Assert.Equal("DoubleDash", ((IGH_Component)host.Object).Message);
            // The two marks are (20, 40) apart, which is the segment (10, -20) doubled by Scale 2
            // with Y flipped for the canvas.
            Assert.Equal(new[] { -5.0, -10.0, 15.0, 30.0 }, new[] { markup.Marks[0][0].X, markup.Marks[0][0].Y, markup.Marks[0][1].X, markup.Marks[0][1].Y });
            // Pattern 9 appears both in the component's message and on the markup's attributes as
            // DoubleDash.
            Assert.Equal(GH_MarkupDashPattern.DoubleDash, ((GH_MarkupAttributes)markup.Attributes).Properties.Pattern);

            host.Menu("Tolerance=0.5");
            Assert.Equal(0.5, Member(host.Object, "tolerance"));
            host.Menu("Sketch");
            Assert.NotNull(host.Canvas.ActiveInteraction);
            // The drag both draws the stroke and ends the interaction. The stroke's first x and
            // last y sit at the drag's start and end, offset from the component's bounds.
            host.Click("10,10>60,40");
            Assert.Null(host.Canvas.ActiveInteraction);
            var stroke = Markups(host).Last().Marks[0];
            var bounds = host.Object.Attributes.Bounds;
            Assert.Equal(bounds.X + 10, stroke[0].X, 3);
            Assert.Equal(bounds.Y + 40, stroke[stroke.Count - 1].Y, 3);
        }

        [Fact]
        public void SketchSelectionDrawsAroundTheSelectedObjects()
        {
            var host = TestHost.Start("Sketch Selection", "Pattern=2");
            var other = Add(host, "Draw Points", 300, 300);
            other.Attributes.Selected = true;
            // The canvas is painted once before the menu command, so the selected object's bounds
            // come from a drawn canvas.
            Paint(host);
            host.Menu("Sketch Selection");
            var expected = other.Attributes.Bounds;
            // The markup is expected to enclose the selected object's bounds grown by 10 on every
            // side.
            expected.Inflate(10, 10);
            var box = Markups(host).Single().Attributes.Bounds;
            Assert.Equal(expected.Left, box.Left, 3);
            Assert.Equal(expected.Bottom, box.Bottom, 3);
            Assert.Equal("Dash", ((IGH_Component)host.Object).Message);
        }

        [Fact]
        public void LiveSketchDrawsStrokesSetsTheBrushAndClears()
        {
            var host = TestHost.Start("Live Sketch");
            host.Click("30,40>150,100");
            host.Click("100,160");
            var data = ((IGH_Param)host.Object).VolatileData;
            // Branch 0 of the parameter's data holds the sketch bitmap, and branch 1 holds the
            // drawn curves.
            var bitmap = (Bitmap)((IGH_Goo)data.get_Branch(new Grasshopper.Kernel.Data.GH_Path(0))[0]).ScriptVariable();
            Assert.Equal(new Size(190, 120), bitmap.Size);
            var line = (Curve)((IGH_Goo)data.get_Branch(new Grasshopper.Kernel.Data.GH_Path(1))[0]).ScriptVariable();
            Assert.Equal(new Point3d(130, -140, 0), line.PointAtStart);
            Assert.Equal(25.5f, (float)Member(host.Object, "BrushThickness"), 1);
            host.Menu("Clear Sketch");
            // Clearing leaves a single item in the parameter's data.
            Assert.Equal(1, ((IGH_Param)host.Object).VolatileData.DataCount);
        }

        [Fact]
        public void SimpleShapeChangesShapeAndMakesACustomShapeFromTheDocument()
        {
            var host = TestHost.Start("Simple Shape");
            host.Click("50,50>80,70");
            // The drag moves the shape by (30, 20), so the corner of its bounds ends at (130,
            // 120), meaning it started at (100, 100).
            Assert.Equal(new PointF(130, 120), host.Object.Attributes.Bounds.Location);
            host.Menu("Polygon");
            host.Menu("Sides=5");
            host.Menu("Drop Shadow=true");
            Assert.Equal("Polygon", Member(host.Object, "CurrentShape").ToString());
            Assert.Equal(5, Member(host.Object, "PolygonSides"));
            Assert.Equal(true, Member(host.Object, "EnableShadow"));
            using (var menu = new ContextMenuStrip())
            {
                host.Object.AppendMenuItems(menu);
                var fill = menu.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == "Fill Color...");
                ((GH_ColourPicker)fill.DropDownItems.OfType<ToolStripControlHost>().Single().Control).Colour = Color.Teal;
            }
            Assert.Equal(Color.Teal, Member(host.Object, "FillColor"));

            var doc = Rhino.RhinoDoc.ActiveDoc;
            // Removes every Rhino object first, so the custom shape is made only from the polyline
            // added next. The IDs are copied to a list before any are deleted.
            foreach (var id in doc.Objects.Select(o => o.Id).ToList()) doc.Objects.Delete(id, true);
            host.AddToRhino("polyline:0,0,0;40,0,0;40,20,0;0,20,0;0,0,0");
            host.Menu("Create Custom Shape");
            var custom = host.Document.Objects.Single(o => o != host.Object && o.GetType() == host.Object.GetType());
            Assert.Equal("Custom", Member(custom, "CurrentShape").ToString());
            // The 40 by 20 rectangle becomes a shape 100 by 50 on the canvas, while its path keeps
            // the rectangle's size centred on the origin.
            Assert.Equal(new SizeF(100, 50), custom.Attributes.Bounds.Size);
            var path = (System.Drawing.Drawing2D.GraphicsPath)Member(custom, "CustomPath");
            Assert.Equal(new RectangleF(-20, -10, 40, 20), path.GetBounds());

            var chunk = new GH_IO.Serialization.GH_LooseChunk("shape");
            custom.Write(chunk);
            var copy = TestHost.Start("Simple Shape").Object;
            // Writing the shape to a chunk and reading it into a new component must bring back the
            // custom shape and every point of its path.
            copy.Read(chunk);
            Assert.Equal("Custom", Member(copy, "CurrentShape").ToString());
            Assert.Equal(path.PathPoints, ((System.Drawing.Drawing2D.GraphicsPath)Member(copy, "CustomPath")).PathPoints);
        }

        [Fact]
        public void GroupControlHidesAndDisablesTheChildrenOfNamedGroups()
        {
            // Groups are given one name per line. Only children of group A are expected to become
            // hidden and locked, and children of group C are not.
            var host = TestHost.Start("Group Control", "Groups=A\nB", "Hide=true", "Disable=true");
            var inA = (GH_Component)Add(host, "Draw Points", 300, 100);
            var outside = (GH_Component)Add(host, "Draw Texts", 300, 300);
            Group(host, "A", inA);
            Group(host, "C", outside);
            host.Solve();
            // After each solve the host runs for 50 ms before the flags are checked.
            host.Run(50);
            Assert.True(inA.Hidden && inA.Locked);
            Assert.False(outside.Hidden || outside.Locked);
            host.SetInput("Hide", "false");
            host.SetInput("Disable", "false");
            host.Solve();
            host.Run(50);
            Assert.False(inA.Hidden || inA.Locked);
        }

        [Fact]
        public void LockComponentsKeepObjectsFromBeingSelected()
        {
            var lockGroup = TestHost.Start("Lock Group");
            var child = Add(lockGroup, "Draw Points", 300, 100);
            var group = Group(lockGroup, "G", lockGroup.Object, child);
            lockGroup.Solve();
            child.Attributes.Selected = group.Attributes.Selected = true;
            // Painting once without the lock leaves the child selected.
            Paint(lockGroup);
            Assert.True(child.Attributes.Selected);
            lockGroup.Menu("Lock");
            Paint(lockGroup);
            // With the lock on, the next paint clears the selection of both the child and its
            // group.
            Assert.False(child.Attributes.Selected || group.Attributes.Selected);
            ((IGH_ActiveObject)child).Locked = true; // disabled by the user, kept when the lock is toggled
            lockGroup.Menu("Lock");
            lockGroup.Run(50);
            Assert.True(((IGH_ActiveObject)child).Locked);

            var lockGroups = TestHost.Start("Lock Groups Position", "Groups=A");
            var a = Group(lockGroups, "A", Add(lockGroups, "Draw Points", 300, 100));
            var b = Group(lockGroups, "B", Add(lockGroups, "Draw Texts", 300, 300));
            lockGroups.Menu("Pin");
            lockGroups.Menu("Lock Group");
            lockGroups.Menu("Lock Children");
            a.Objects()[0].Attributes.Selected = a.Attributes.Selected = b.Attributes.Selected = true;
            // The larger bitmap also covers the objects placed at x=300. With the pin and lock
            // options on, painting clears the selection in group A and its child, but not in group
            // B, which is not named in Groups.
            Paint(lockGroups, 400);
            Assert.False(a.Attributes.Selected || a.Objects()[0].Attributes.Selected);
            Assert.True(b.Attributes.Selected);

            var lockAll = TestHost.Start("Lock Position");
            var other = Add(lockAll, "Draw Points", 300, 100);
            other.Attributes.Selected = true;
            // The double click on the title switches position locking on. The next paint then
            // clears the selection of other objects.
            lockAll.Click("20,10,2");
            Paint(lockAll);
            Assert.False(other.Attributes.Selected);
        }

        [Fact]
        public void GroupDoubleClickMenuHidesAndDisablesChildren()
        {
            new Host();
            var injector = Host.Load().GetType().Assembly.GetType("NorriNex.GroupMenuInjector");
            ((GH_AssemblyPriority)Activator.CreateInstance(injector)).PriorityLoad();
            var host = TestHost.Start("Draw Points");
            host.Group("G");
            host.Click("20,20,2");
            // A double click inside the component opens no menu. The later clicks at -3,-3 fall
            // just outside its top-left corner, inside the group around it, and those open the
            // group menu.
            Assert.Empty(Host.OpenMenus());
            host.Click("-3,-3,2");
            host.Menu("Hide All Children");
            host.Click("-3,-3,2");
            host.Menu("Disable All Children");
            var component = (GH_Component)host.Object;
            Assert.True(component.Hidden && component.Locked);
            host.Click("-3,-3,2");
            host.Menu("Enable All Children");
            Assert.False(component.Locked);
        }

        [Fact]
        public void ComponentsListListsObjectsSlidersAndToggles()
        {
            var host = TestHost.Start("Components List");
            var slider = new GH_NumberSlider();
            slider.Slider.Maximum = 10;
            slider.Slider.Value = 3;
            var toggle = new GH_BooleanToggle { Value = true };
            host.Document.AddObject(slider, false);
            host.Document.AddObject(toggle, false);
            host.Solve();
            var names = host.Values("Components");
            // Each listed object takes seven values in the output, so every seventh value,
            // starting at 0, is a name, including the list component itself.
            Assert.Equal(new object[] { "Components List", "Number Slider", "Boolean Toggle" }, names.Where((v, i) => i % 7 == 0).ToArray());
            host.Menu("Type=Sliders");
            Assert.Equal(new object[] { 3.0 }, host.Values("Sliders").ToArray());
            slider.Slider.Value = 7;
            host.Solve();
            // Changing the slider and solving again updates the listed value from 3 to 7.
            Assert.Equal(new object[] { 7.0 }, host.Values("Sliders").ToArray());
            host.Menu("Type=Toggles");
            Assert.Equal(new object[] { true }, host.Values("Toggles").ToArray());
        }

        [Fact]
        public void InteractiveMaterialCardSetsColoursTransparencyAndName()
        {
            var host = TestHost.Start("Interactive Material", "Geometry=box:0,0,0,1,2,3");
            var material = (Rhino.Display.DisplayMaterial)host.Values("Material")[0];
            Assert.Equal(0.5, material.Shine);
            // The clipping box is the bounding box of the box geometry input.
            Assert.Equal(new BoundingBox(0, 0, 0, 1, 2, 3), ((IGH_Component)host.Object).ClippingBox);

            host.Click("120,98");
            material = (Rhino.Display.DisplayMaterial)host.Values("Material")[0];
            Assert.Equal(0.5, material.Transparency, 2);
            // The click at 120,98 sets transparency to 0.5. The diffuse alpha becomes 127, half of
            // 255 rounded down.
            Assert.Equal(127, (int)material.Diffuse.A);

            host.Click("120,55");
            // The click at 120,55 opens a menu, and the colour picker in the last opened menu sets
            // the specular colour.
            var picker = Host.OpenMenus().Last().Items.OfType<ToolStripControlHost>().Select(i => i.Control).OfType<GH_ColourPicker>().Single();
            picker.Colour = Color.Gold;
            Host.OpenMenus().Last().Close();
            host.Solve();
            Assert.Equal(Color.Gold.ToArgb(), ((Rhino.Display.DisplayMaterial)host.Values("Material")[0]).Specular.ToArgb());

            host.Click("80,12,2");
            host.Type("Brass");
            Assert.Equal("Brass", Member(host.Object, "MaterialName"));
            host.Click("10,12");
            // After the name is edited by a double click on the title, the click at 10,12
            // collapses the card to a height of 24.
            Assert.Equal(24, host.Object.Attributes.Bounds.Height);
        }

        [Fact]
        public void ViewSelectorOutputsTheChosenViewByNameOrViewport()
        {
            var host = TestHost.Start("View Selector");
            Assert.Equal(new object[] { "Perspective" }, host.Values("View").ToArray());
            host.Click("40,60");
            Assert.Equal(new object[] { "Top" }, host.Values("View").ToArray());
            // Perspective is output by name before any click, and Top after the click at 40,60.
            // The click at 25,12 then switches the output to the viewport object itself, here
            // named Top.
            host.Click("25,12");
            var viewport = (Rhino.Display.RhinoViewport)host.Values("View")[0];
            Assert.Equal("Top", viewport.Name);
            host.Click("10,12");
            Assert.Equal(24, host.Object.Attributes.Bounds.Height);
        }
    }
}
