/*
 * Tests the canvas control components by simulated mouse input, typed text and menu choices
 * through TestHost, then reads outputs, messages or the controlled objects. Click strings are
 * offsets from the component's bounds: "x,y" is a click, a third number of 2 a double click, and
 * "a>b" a drag. Row layouts put successive rows about 25 to 26 units apart below a title bar.
 * Timing checks run the host's timers in 5 ms steps through FirstTrue and accept wide ranges, so
 * they do not depend on exact scheduling.
 */
using System;
using System.Drawing;
using System.Linq;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Components;
using Grasshopper.Kernel.Special;
using NorriNex.Example;
using Xunit;

namespace NorriNex.Tests
{
    public class CanvasControlsTests
    {
        /// <summary>Runs the timers in short steps; the milliseconds from start after which the output first read true, or -1.</summary>
        private static int FirstTrue(Host host, string output, int ms, Func<IGH_DocumentObject, bool> read = null, DateTime? from = null)
        {
            var start = from ?? DateTime.UtcNow;
            while ((DateTime.UtcNow - start).TotalMilliseconds < ms)
            {
                if (read == null ? (bool)host.Values(output)[0] : read(host.Added[0])) return (int)(DateTime.UtcNow - start).TotalMilliseconds;
                host.Run(5);
            }
            return -1;
        }

        private static bool AddedValue(IGH_DocumentObject obj) =>
            (bool)((IGH_Component)obj).Params.Output[0].VolatileData.AllData(true).Cast<Grasshopper.Kernel.Types.GH_Boolean>().First().Value;

        private static string Message(IGH_DocumentObject obj) => ((IGH_Component)obj).Message;

        [Fact]
        public void DelayButtonPulsesOnceAfterItsDelayAndShowsSeconds()
        {
            var host = TestHost.Start("Delay Button", "Button=0.1");
            Assert.Equal("Ready", Message(host.Object));
            var clicked = DateTime.UtcNow;
            host.Click("92,11");
            // The pulse must not fire on the click itself; FirstTrue then times from the click.
            Assert.False((bool)host.Values("Pulse")[0]);
            int at = FirstTrue(host, "Pulse", 600, null, clicked);
            // The lower bound of 60 ms shows that the pulse waited for the 0.1 setting and did not
            // fire at once.
            Assert.InRange(at, 60, 600);
            host.Run(150);
            // After another 150 ms the output is false again, so the pulse fired once and did not
            // stay on.
            Assert.False((bool)host.Values("Pulse")[0]);
            host.Menu("Seconds");
            Assert.EndsWith("s", Message(host.Object));
            Assert.DoesNotContain("ms", Message(host.Object));
            // A double click on the same spot resets the displayed time to zero, now shown in
            // seconds.
            host.Click("92,11,2");
            Assert.Equal("0s", Message(host.Object));
        }

        [Fact]
        public void DelayToggleFlipsAfterItsDelayAndSwitchInvertsItsRestState()
        {
            var host = TestHost.Start("Delay Toggle", "Toggle=0.1");
            host.Click("92,11");
            Assert.False((bool)host.Values("Pulse")[0]);
            host.Run(200);
            Assert.True((bool)host.Values("Pulse")[0]);
            // A double click on the button returns the toggled output to false.
            host.Click("92,11,2");
            Assert.False((bool)host.Values("Pulse")[0]);
            // Switch inverts the rest state, so the output that was false reads true without
            // another click.
            host.Menu("Switch");
            Assert.True((bool)host.Values("Pulse")[0]);
            var button = host.Object.Attributes.Bounds; // a press let go outside the button releases the canvas
            host.Canvas.SendMouseDown(new PointF(button.X + 92, button.Y + 11));
            // The press starts inside the button but the release is 40 units below its bottom
            // edge, and the canvas must get Release back.
            Assert.Equal(GH_ObjectResponse.Release, host.Canvas.SendMouseUp(new PointF(button.X + 92, button.Bottom + 40)));
        }

        [Fact]
        public void DelayControllerEditsDelaysPlaysAndResetsAll()
        {
            var host = TestHost.Start("Delay Controller");
            var button = host.Add("Delay Button=B1");
            var toggle = host.Add("Delay Toggle=T1");
            // The solve lets the controller lay out one row per added control, first B1 at y=35
            // and then T1 at y=61.
            host.Solve();
            host.Click("30,35,2");
            host.Type("0.05");
            host.Click("30,61,2");
            host.Type("0.05");
            // The title-bar control at x=29 starts all delays. FirstTrue then watches B1, the
            // first added object, through AddedValue.
            host.Click("29,12");
            Assert.InRange(FirstTrue(host, null, 600, AddedValue), 0, 600);
            host.Run(100);
            Assert.True(AddedValue(toggle));
            // The title-bar control at x=45 resets both: the toggle returns to false and the
            // button shows 0ms.
            host.Click("45,12");
            Assert.False(AddedValue(toggle));
            Assert.Equal("0ms", Message(button));
        }

        [Fact]
        public void DataDamControllerEditsTheDelayOfTheDamInItsRow()
        {
            var host = TestHost.Start("DataDam Controller");
            var first = (GH_DataDamComponent)host.Add("Data Dam");
            var second = (GH_DataDamComponent)host.Add("Data Dam");
            host.Solve();
            // The first row, at y=35, belongs to the first dam. Entering 1.5 in its delay field
            // sets that dam's delay to 1.5 s and its mode to StartTimer, and leaves the second dam
            // at zero.
            host.Click("150,35,2");
            host.Type("1.5");
            Assert.Equal(TimeSpan.FromSeconds(1.5), first.Delay);
            Assert.Equal(GH_DataDamComponent.BufferMode.StartTimer, first.Mode);
            Assert.Equal(TimeSpan.Zero, second.Delay);
            host.Click("150,61,2");
            // A negative entry in the second row leaves that dam's delay at zero.
            host.Type("-3");
            Assert.Equal(TimeSpan.Zero, second.Delay);
        }

        [Fact]
        public void DataDamDelaySetsOnlyTheDamsWhoseFirstInputHasTheName()
        {
            var host = TestHost.Start("DataDam Delay");
            var a = (GH_DataDamComponent)host.Add("Data Dam");
            var b = (GH_DataDamComponent)host.Add("Data Dam");
            // Only b's first input is renamed. a keeps its default nickname, which the test
            // expects to match "A".
            b.Params.Input[0].NickName = "B";
            host.SetInput("Delay Time", "3");
            host.SetInput("Input Name", "A");
            host.Solve();
            Assert.Equal(TimeSpan.FromSeconds(3), a.Delay);
            Assert.Equal(TimeSpan.Zero, b.Delay);
        }

        [Fact]
        public void CanvasRemoteDrivesTogglesButtonsAndSliders()
        {
            var host = TestHost.Start("Canvas Remote");
            var toggle = (GH_BooleanToggle)host.Add("Boolean Toggle=Run");
            var button = (GH_ButtonObject)host.Add("Button=Go");
            var slider = (GH_NumberSlider)host.Add("Number Slider=Len");
            // With a maximum of 10, dragging past the slider's right end below should leave
            // exactly 10.
            slider.Slider.Maximum = 10;
            host.Solve();
            host.Click("100,30");
            Assert.True(toggle.Value);
            // The button row is driven by a raw press and release, so the test can see it held
            // down between them.
            host.Canvas.SendMouseDown(new System.Drawing.PointF(host.Object.Attributes.Bounds.X + 100, host.Object.Attributes.Bounds.Y + 55));
            Assert.True(button.ButtonDown);
            host.Canvas.SendMouseUp(new System.Drawing.PointF(host.Object.Attributes.Bounds.X + 100, host.Object.Attributes.Bounds.Y + 55));
            Assert.False(button.ButtonDown);
            // The drag ends at x=500, far past the slider row's end, so the value is clamped to
            // the maximum.
            host.Click("60,78>500,78");
            Assert.Equal(10m, slider.Slider.Value);
        }

        [Fact]
        public void CanvasRemoteFiltersByGroupAndNicknameAndZoomsToAControl()
        {
            var host = TestHost.Start("Canvas Remote");
            var toggle = host.Add("Boolean Toggle=Run");
            host.Group("G1");
            host.Add("Button=");
            host.Menu("Group Name=G2");
            // A group name that no group has gives a warning rather than an error.
            Assert.Contains("Group 'G2' not found.", ((IGH_ActiveObject)host.Object).RuntimeMessages(GH_RuntimeMessageLevel.Warning));
            host.Menu("Group Name=G1");
            Assert.Equal(1, Rows(host));
            host.Menu("Group Name=");
            Assert.Equal(2, Rows(host));
            // The nicknameless Button added above is dropped by this filter, leaving one row.
            host.Menu("Only with NickName");
            Assert.Equal(1, Rows(host));
            // After this title-bar click, a right press on the first row zooms the canvas to 2. It
            // centres the view horizontally on the toggle's bounds, checked to 2 decimals.
            host.Click("28,11");
            host.Canvas.SendMouseDown(new System.Drawing.PointF(host.Object.Attributes.Bounds.X + 100, host.Object.Attributes.Bounds.Y + 30), System.Windows.Forms.MouseButtons.Right);
            Assert.Equal(2f, host.Canvas.Viewport.Zoom);
            var mid = host.Canvas.Viewport.MidPoint;
            var bounds = toggle.Attributes.Bounds;
            Assert.Equal(bounds.X + bounds.Width / 2, mid.X, 2);
        }

        /// <summary>The number of control rows the remote lays out under its title.</summary>
        private static int Rows(Host host) => (int)Math.Round(Math.Max(0, host.Object.Attributes.Bounds.Height - 27) / 25);

        [Fact]
        public void WizardSliderDragsTakesTableEditsAndAnimates()
        {
            var host = TestHost.Start("Wizard Slider");
            // A drag of 115 units along the slider reaches the top of its range, 1.0.
            host.Click("100,12>215,12");
            Assert.Equal(1.0, host.Values("Value")[0]);
            host.Click("10,12");
            // After the click at 10,12 a table appears at y=57. The field at x=137 is the maximum,
            // as the later error shows, and the field at x=27 sets the value.
            host.Click("137,57,2");
            host.Type("10");
            host.Click("27,57,2");
            host.Type("2.5");
            Assert.Equal(2.5, host.Values("Value")[0]);
            host.Click("137,57,2");
            // A maximum of -1 is below the minimum, which gives the error. The maximum is then set
            // back to 10, so the animation runs over a valid range.
            host.Type("-1");
            Assert.Contains("Maximum must be greater than Minimum.", ((IGH_ActiveObject)host.Object).RuntimeMessages(GH_RuntimeMessageLevel.Error));
            host.Click("137,57,2");
            host.Type("10");
            host.Menu("Reverse");
            host.Menu("Animate");
            host.Run(100);
            // Reversed and animated from 2.5 for 100 ms, the value must have moved down but not
            // yet reached 0.
            Assert.InRange((double)host.Values("Value")[0], 0.01, 2.49);
        }

        [Fact]
        public void MultiSliderTakesItsConfigDragsPlaysStaggersAndResets()
        {
            // Each |-separated branch configures one slider. The start values 0, 5, 0 are the
            // first number of each branch, and the values reached after playing, 10, 6, 1, are the
            // second.
            var host = TestHost.Start("Multi-Slider", "Config Tree=0;10;1;0.2|5;6;2;0.2;0.3|0;1;2;0.2");
            Assert.Equal(new object[] { 0.0, 5.0, 0.0 }, host.Values("Values"));
            host.Click("60,36>300,36");
            Assert.Equal(10.0, host.Values("Values")[0]);
            // The control at x=44 resets the dragged value to its start, and the one at x=12
            // starts playback.
            host.Click("44,12");
            host.Click("12,12");
            host.Run(400);
            Assert.Equal(new object[] { 10.0, 6.0, 1.0 }, host.Values("Values"));
            host.Click("44,12");
            Assert.Equal(new object[] { 0.0, 5.0, 0.0 }, host.Values("Values"));
            // With staggering switched on at x=60, after 150 ms the first slider has moved but the
            // second has not started.
            host.Click("60,12");
            host.Click("12,12");
            host.Run(150);
            var values = host.Values("Values");
            Assert.True((double)values[0] > 0);
            Assert.Equal(5.0, values[1]);
        }

        [Fact]
        public void ConfiguratorBuildsItsTreeFromTheEditedTable()
        {
            var host = TestHost.Start("Multi-Slider Configurator");
            // By default the table holds 25 values, which at 5 values per row, as Count=1 shows
            // below, is 5 rows.
            Assert.Equal(25, host.Values("Config Tree").Count);
            host.Menu("Count=1");
            host.Click("110,33,2");
            host.Type("10");
            host.Click("170,33,2");
            host.Type("2.6");
            host.Click("240,33,2");
            host.Type("0");
            // The three edited fields come out as 10, 3 and 0.01: the typed 2.6 becomes 3 and the
            // typed 0 becomes 0.01.
            Assert.Equal(new object[] { 0.0, 10.0, 3.0, 0.01, 0.0 }, host.Values("Config Tree"));
        }

        [Fact]
        public void CombinationGeneratorCombinesItsSourcesStepsAndSavesCsv()
        {
            var host = TestHost.Start("Combination Generator");
            // With nothing wired to Source, the component only warns.
            Assert.Contains("Connect a valid Source.", ((IGH_ActiveObject)host.Object).RuntimeMessages(GH_RuntimeMessageLevel.Warning));
            host.Add("Number Slider=A");
            host.Wire("Source");
            var b = (GH_NumberSlider)host.Add("Number Slider=B");
            b.Slider.Maximum = 3;
            host.Wire("Source");
            host.Solve();
            // Two sources give values in pairs, so 32 values are 16 combinations.
            Assert.Equal(32, host.Values("Combinations").Count);
            host.Click("100,33,2");
            host.Type("2");
            var values = host.Values("Combinations");
            Assert.Equal(16, values.Count);
            // After the field edit, 16 values are 8 pairs, and the last pair, skipping 14 values,
            // is (1, 3).
            Assert.Equal(new object[] { 1.0, 3.0 }, values.Skip(14).ToArray());
            var file = System.IO.Path.Combine(TestData.NewFolder(), "combinations.csv");
            host.Answer("Save:" + file);
            host.Menu("Save Combinations");
            var lines = System.IO.File.ReadAllLines(file);
            Assert.Equal("\"A\",\"B\"", lines[0]);
            // The CSV has a header of quoted nicknames and then 8 rows, one per pair, so 9 lines;
            // the last row matches the last pair.
            Assert.Equal(9, lines.Length);
            Assert.Equal("1,3", lines[8]);
        }

        [Fact]
        public void CombinationGeneratorTakesAConfiguratorOrAMultiSlider()
        {
            var host = TestHost.Start("Combination Generator");
            host.Add("Multi-Slider Configurator");
            host.Wire("Source");
            host.Solve();
            // The default configurator wired as Source gives 5 * 1024 values.
            Assert.Equal(5 * 1024, host.Values("Combinations").Count);
            var other = TestHost.Start("Combination Generator");
            other.Add("Multi-Slider");
            other.Wire("Source");
            other.Solve();
            Assert.Equal(4, other.Values("Combinations").Count);
            var tree = TestHost.Start("Combination Generator", "Source=0;6|5;7").Values("Combinations");
            // Two branches of min;max give a list of exactly 32 values, since Skip(30) must leave
            // two of them. It starts with the pair (0, 5) and ends with (6, 7).
            Assert.Equal(new object[] { 0.0, 5.0, 6.0, 7.0 }, tree.Take(2).Concat(tree.Skip(30)).ToArray());
        }
    }
}
