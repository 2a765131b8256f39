/*
 * Drives the canvas panel components for viewport, web browser and video player through their
 * context-menu controls, menu items and canvas clicks. It checks that the hosted Windows Forms
 * panel follows each change. Each test expects a single Panel on the active canvas. The viewport
 * test also writes its state and reads it into a new object.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper;
using NorriNex.Example;
using Rhino.Display;
using RhinoWindows.Forms.Controls;
using Xunit;

namespace NorriNex.Tests
{
    public class PanelTests
    {
        /// <summary>
        /// Single throws if the active canvas holds no Panel or more than one.
        /// </summary>
        private static Panel CanvasPanel() => Instances.ActiveCanvas.Controls.OfType<Panel>().Single();

        /// <summary>Builds the object's context menu; the controls of its custom items come back in order.</summary>
        private static List<Control> MenuControls(Host host, ContextMenuStrip menu)
        {
            host.Object.AppendMenuItems(menu);
            // The children of each custom item's control are flattened in menu order, so tests can
            // pick combo boxes and spinners by position.
            return menu.Items.OfType<ToolStripControlHost>().SelectMany(h => h.Control.Controls.Cast<Control>()).ToList();
        }

        [Fact]
        public void ViewportPanelFollowsViewModeScaleLockAndButton()
        {
            var host = TestHost.Start("Viewport Display");
            var panel = CanvasPanel();
            var viewport = panel.Controls.OfType<ViewportControl>().Single();
            var label = panel.Controls.OfType<Label>().Single();
            Assert.Equal("Perspective", label.Text);

            using (var menu = new ContextMenuStrip())
            {
                var controls = MenuControls(host, menu);
                var combos = controls.OfType<ComboBox>().ToList();
                // The first combo picks the view and the second the display mode, and index 1 is
                // expected to give Top and Shaded.
                combos[0].SelectedIndex = 1;
                combos[1].SelectedIndex = 1;
                // A scale value of 10 is expected to give a panel 100 wide.
                controls.OfType<NumericUpDown>().First().Value = 10;
            }
            Assert.Equal("Top", label.Text);
            Assert.Equal(DefinedViewportProjection.Top, viewport.Viewport.Projection);
            Assert.Equal("Shaded", viewport.Viewport.DisplayMode.EnglishName);
            Assert.Equal(100, panel.Width);

            host.Menu("Lock View");
            Assert.Equal("Top (Locked)", label.Text);
            Assert.False(viewport.Enabled);

            // Clicking at canvas point (20,15) is expected to disable the panel.
            host.Click("20,15");
            Assert.False(panel.Enabled);

            var chunk = new GH_IO.Serialization.GH_LooseChunk("Viewport");
            host.Object.Write(chunk);
            var reopened = new Host();
            // Read runs before Solve, and the reopened panel must show the same locked Top view
            // with the viewport disabled.
            reopened.Create("Viewport Display").Read(chunk);
            reopened.Solve();
            Assert.Equal("Top (Locked)", CanvasPanel().Controls.OfType<Label>().Single().Text);
            Assert.False(CanvasPanel().Controls.OfType<ViewportControl>().Single().Enabled);
        }

        [Fact]
        public void WebBrowserPanelHoldsBrowserAddressAndOpenButton()
        {
            var host = TestHost.Start("Web Browser");
            var panel = CanvasPanel();
            // WebView2 is matched by type name here, and later it is fetched by type to read its
            // zoom.
            Assert.Contains(panel.Controls.Cast<Control>(), c => c.GetType().Name == "WebView2");
            Assert.Equal("http://www.rhino3d.com/", panel.Controls.OfType<TextBox>().Single().Text);
            Assert.Equal("Open", panel.Controls.OfType<Button>().Single().Text);

            using (var menu = new ContextMenuStrip())
            {
                var scales = MenuControls(host, menu).OfType<NumericUpDown>().ToList();
                // The three spinners are set to 1.5, 5 and 3, which must give zoom 1.5 and a 50 by
                // 30 panel.
                scales[0].Value = 1.5m;
                scales[1].Value = 5;
                scales[2].Value = 3;
            }
            var webView = panel.Controls.OfType<Microsoft.Web.WebView2.WinForms.WebView2>().Single();
            Assert.Equal(1.5, webView.ZoomFactor);
            Assert.Equal(50, panel.Width);
            Assert.Equal(30, panel.Height);
            using (var bitmap = new Bitmap(100, 100))
            using (var g = Graphics.FromImage(bitmap)) host.Canvas.Render(g);
            Assert.Equal(1.5, webView.ZoomFactor);

            // Two clicks at (20,15) are expected to leave the panel disabled.
            host.Click("20,15");
            host.Click("20,15");
            Assert.False(panel.Enabled);
        }

        [Fact]
        public void VideoPlayerPanelOffersLoadingAndDefaultSize()
        {
            var host = TestHost.Start("Video Player");
            var panel = CanvasPanel();
            Assert.Equal("Load Video", panel.Controls.OfType<Button>().Single().Text);

            using (var menu = new ContextMenuStrip())
            {
                // A size of 12 gives a panel 120 wide, and Default Size must return it to 80.
                MenuControls(host, menu).OfType<NumericUpDown>().First().Value = 12;
                Assert.Equal(120, panel.Width);
                menu.Items.OfType<ToolStripMenuItem>().First(i => i.Text == "Default Size").PerformClick();
            }
            Assert.Equal(80, panel.Width);

            host.Click("20,15");
            Assert.False(panel.Enabled);
        }
    }
}
