/*
 * Turns a LaTeX string from the component's input into a bitmap with WpfMath, optionally inverts
 * its colours, and sends it to the output; the attributes class then draws that bitmap, the
 * nickname and a pin icon on the Grasshopper canvas. The two classes share state only through
 * QuickLatex's public fields, which AttributesSimpleLatex.Render reads on every redraw.
 * Context-menu handlers flip those fields and call ExpireSolution(true), so SolveInstance runs
 * again and the canvas repaints. Read and Write store the menu settings with the document. Render
 * swaps the global GH_Skin palettes for the Objects pass and restores them once base.Render
 * returns.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Grasshopper.Kernel;
using XamlMath;
using WpfMath;
using WpfMath.Parsers;
using System.Windows.Media;
using System.IO;
using Grasshopper.Kernel.Attributes;
using Grasshopper.GUI.Canvas;
using Color = System.Drawing.Color;
using Brush = System.Drawing.Brush;
using Brushes = System.Drawing.Brushes;
using LinearGradientBrush = System.Drawing.Drawing2D.LinearGradientBrush;
using WpfBrush = WpfMath.Rendering.WpfBrush;
using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;

namespace NorriNex
{
    /// <summary>
    /// Grasshopper component holding the display settings as public fields, so the attributes class
    /// can read them while painting.
    /// </summary>
    public class QuickLatex : GH_Component
    {
        /// <summary>
        /// These four are assigned only when AppendAdditionalMenuItems builds the context menu, and
        /// the zoom handlers that use them are reached only from that menu.
        /// </summary>
        private ToolStripMenuItem zoom25MenuItem;
        private ToolStripMenuItem zoom50MenuItem;
        private ToolStripMenuItem zoom75MenuItem;
        private ToolStripMenuItem zoom100MenuItem;
        /// <summary>
        /// When hideimage is true the image capsule is drawn, so the name is the reverse of the
        /// behaviour. When lockunlock is true, Render clears the selection and draws a pin icon.
        /// </summary>
        public bool showhide = true;
        public bool lockunlock = false;
        public bool hideimage = true;
        /// <summary>
        /// Canvas zoom as a percentage of the rendered bitmap's size. The menu sets only 25, 50, 75
        /// or 100, but Read accepts any stored integer.
        /// </summary>
        public int zoom = 75;
        public bool quality = false;
        public bool invert = false;
        /// <summary>
        /// Overwritten with 150 or 50 on every successful solve, so its starting value is never
        /// used for rendering.
        /// </summary>
        public int hiresquality = 50;
        /// <summary>
        /// The last bitmap produced. It is shared with the attributes, which draw it scaled by
        /// zoom.
        /// </summary>
        public Bitmap outputImage = null;
        /// <summary>
        /// Updated only when the input delivers data. Render draws outputImage only while this is
        /// non-empty.
        /// </summary>
        public string inputformula = "E = m\\,c^2";

        public QuickLatex()
          : base("Quick Latex", "QuickLatex", "Quick Convert Latex formula to PNG", "Wizard", "A | Legacy")
        { }

        /// <summary>
        /// Check marks mirror the current fields each time the menu opens. The zoom items are
        /// created unchecked and then checked below.
        /// </summary>
        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            Menu_AppendSeparator(menu);
            var showNameMenuItem = Menu_AppendItem(menu, "Show Name", ShowName, true, showhide);
            var lockUnlockMenuItem = Menu_AppendItem(menu, "Pin", LockUnlock, true, lockunlock);
            var hideImageMenuItem = Menu_AppendItem(menu, "Image", HideImage, true, hideimage);
            Menu_AppendSeparator(menu);
            zoom25MenuItem = Menu_AppendItem(menu, "Zoom 25%", ZoomImage25, true, false);
            zoom50MenuItem = Menu_AppendItem(menu, "Zoom 50%", ZoomImage50, true, false);
            zoom75MenuItem = Menu_AppendItem(menu, "Zoom 75%", ZoomImage75, true, false);
            zoom100MenuItem = Menu_AppendItem(menu, "Zoom 100%", ZoomImage100, true, false);
            Menu_AppendSeparator(menu);
            var qualityImageMenuItem = Menu_AppendItem(menu, "HiRes", QualityImage, true, quality);
            var invertImageMenuItem = Menu_AppendItem(menu, "Invert", InvertImage, true, invert);
            // For example, zoom 75 checks only the 75% item. A stored zoom outside the four values
            // leaves none of them checked.
            zoom25MenuItem.Checked = zoom == 25;
            zoom50MenuItem.Checked = zoom == 50;
            zoom75MenuItem.Checked = zoom == 75;
            zoom100MenuItem.Checked = zoom == 100;
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // The default value means the input normally yields data even when nothing is
            // connected.
            pManager.AddTextParameter("Latex", "", "", GH_ParamAccess.item, @"E = m\,c^2");
            pManager[0].Optional = true;
            pManager[0].MutableNickName = false;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            // Generic output, because a System.Drawing.Bitmap is set on it directly.
            pManager.AddGenericParameter("", "", "", GH_ParamAccess.item);
            pManager[0].MutableNickName = false;
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string strLatex = "";

            if (!DA.GetData(0, ref strLatex))
            {
                // When no data arrives, the output is left unset and inputformula keeps its
                // previous value. Render therefore still scales this placeholder by zoom.
                outputImage = NorriNex.Properties.Resources.prev;
            }
            else
            {
                inputformula = strLatex;
                // HiRes passes 150 instead of 50, which also raises the offset CreateImage derives
                // from it from 5 to 15.
                if (quality) hiresquality = 150; else hiresquality = 50;
                outputImage = CreateImage(strLatex, hiresquality);
                // Inversion runs after rendering, on the finished bitmap.
                if (invert) outputImage = InvertImage(outputImage);
                DA.SetData(0, outputImage);
            }
        }

        /// <summary>
        /// Parses the LaTeX, renders it as black on a fully transparent background, and decodes the
        /// PNG bytes into a standalone Bitmap.
        /// </summary>
        private Bitmap CreateImage(string strLatex, int resolution)
        {
            // An empty string adds an error to the component and returns the placeholder instead
            // of parsing.
            if (string.IsNullOrEmpty(strLatex))
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Please choose a right formula");
                return NorriNex.Properties.Resources.prev;
            }

            System.Windows.Media.Color foreground = System.Windows.Media.Color.FromRgb(0, 0, 0);
            // Alpha 0 makes the background transparent, so only the glyphs are opaque.
            System.Windows.Media.Color background = System.Windows.Media.Color.FromArgb(0, 255, 255, 255);
            // 50 gives 5 and 150 gives 15. The value is used as both the x and the y argument of
            // RenderToPng.
            int size = resolution / 10;

            TexFormulaParser parser = WpfTeXFormulaParser.Instance;
            TexFormula formula = parser.Parse(strLatex);

            formula.SetForeground(WpfBrush.FromBrush(new SolidColorBrush(
                foreground)));
            formula.SetBackground(WpfBrush.FromBrush(new SolidColorBrush(
                background)));

            // resolution goes in as the first argument of RenderToPng, which WpfMath uses as the
            // render scale, so HiRes produces a bitmap about three times larger.
            byte[] pngFormula = formula.RenderToPng(resolution, size, size, "Arial");

            // A Bitmap decoded from a stream needs that stream for its lifetime. Copying it into a
            // new Bitmap lets both the stream and the decoded image be disposed here.
            using (MemoryStream png = new MemoryStream(pngFormula))
            using (Bitmap decoded = new Bitmap(png))
            {
                return new Bitmap(decoded);
            }
        }

        /// <summary>
        /// Inverts the colour channels in place through unsafe pointers, then composites the result
        /// onto an opaque black canvas. The input bitmap is modified as well as copied.
        /// </summary>
        private unsafe Bitmap InvertImage(Bitmap img)
        {
            System.Drawing.Imaging.BitmapData bitmapData = img.LockBits(
            new System.Drawing.Rectangle(0, 0, img.Width, img.Height),
            System.Drawing.Imaging.ImageLockMode.ReadWrite, img.PixelFormat);
            // Stride is used per row because GDI+ rows can be padded beyond Width times the pixel
            // size.
            int stride = bitmapData.Stride;
            byte* PtrFirstPixel = (byte*)bitmapData.Scan0;

            for (int y = 0; y < img.Height; y++)
            {
                for (int x = 0; x < img.Width; x++)
                {
                    // Each pixel is taken as 4 bytes. Offsets 0 to 2 are blue, green and red in
                    // GDI+ order, and byte 3, the alpha, is left untouched.
                    byte* currentPixel = PtrFirstPixel + y * stride + x * 4;
                    // Black glyphs become white this way: for example 0 becomes 255 in every
                    // channel.
                    currentPixel[0] = (byte)(255 - currentPixel[0]);
                    currentPixel[1] = (byte)(255 - currentPixel[1]);
                    currentPixel[2] = (byte)(255 - currentPixel[2]);
                }
            }

            img.UnlockBits(bitmapData);

            // Drawing onto black means that areas left transparent by CreateImage come out black,
            // so the returned image is white on black.
            Bitmap outImage = new Bitmap(img.Width, img.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            using (Graphics gfx = Graphics.FromImage(outImage))
            {
                gfx.Clear(System.Drawing.Color.Black);
                gfx.DrawImage(img, 0, 0);
            }

            return outImage;
        }

        /// <summary>
        /// Every menu toggle calls ExpireSolution(true), so the component solves again and the
        /// canvas redraws with the new flag.
        /// </summary>
        public void ShowName(object sender, EventArgs e)
        {
            showhide = !showhide;
            ExpireSolution(true);
        }

        public void LockUnlock(object sender, EventArgs e)
        {
            lockunlock = !lockunlock;
            ExpireSolution(true);
        }

        /// <summary>
        /// Zoom only changes drawing, but it still expires the solution, which re-renders the
        /// formula.
        /// </summary>
        public void ZoomImage25(object sender, EventArgs e)
        {
            zoom = 25;
            UpdateMenuCheckedState();
            ExpireSolution(true);
        }

        public void ZoomImage50(object sender, EventArgs e)
        {
            zoom = 50;
            UpdateMenuCheckedState();
            ExpireSolution(true);
        }

        public void ZoomImage75(object sender, EventArgs e)
        {
            zoom = 75;
            UpdateMenuCheckedState();
            ExpireSolution(true);
        }

        public void ZoomImage100(object sender, EventArgs e)
        {
            zoom = 100;
            UpdateMenuCheckedState();
            ExpireSolution(true);
        }

        /// <summary>
        /// Keeps the four zoom items mutually exclusive, so that only the one matching zoom is
        /// checked.
        /// </summary>
        private void UpdateMenuCheckedState()
        {
            zoom25MenuItem.Checked = zoom == 25;
            zoom50MenuItem.Checked = zoom == 50;
            zoom75MenuItem.Checked = zoom == 75;
            zoom100MenuItem.Checked = zoom == 100;
        }

        /// <summary>
        /// Takes effect on the next SolveInstance, which picks resolution 150 or 50 from it.
        /// </summary>
        public void QualityImage(object sender, EventArgs e)
        {
            quality = !quality;
            ExpireSolution(true);
        }

        public void HideImage(object sender, EventArgs e)
        {
            hideimage = !hideimage;
            ExpireSolution(true);
        }

        /// <summary>
        /// Overload with the event-handler signature used by the Invert menu item. It only toggles
        /// the flag, and the Bitmap overload does the pixel work during solving.
        /// </summary>
        public void InvertImage(object sender, EventArgs e)
        {
            invert = !invert;
            ExpireSolution(true);
        }

        public override bool IconCapableUI => false;
        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override System.Drawing.Bitmap Icon => NorriNex.Properties.Resources.latex2;

        public override Guid ComponentGuid => new Guid("BF5AD96F-380E-48C5-9114-5D4581093AC3");

        /// <summary>
        /// Seeds outputImage with the placeholder so Render has a bitmap to draw before the first
        /// solve.
        /// </summary>
        public override void CreateAttributes()
        {
            outputImage = NorriNex.Properties.Resources.prev;
            this.m_attributes = new AttributesSimpleLatex(this);
        }

        /// <summary>
        /// Each key is read only if present, so documents that lack a setting keep the field's
        /// current value.
        /// </summary>
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            if (reader.ItemExists("ChosenValueSimple"))
                zoom = reader.GetInt32("ChosenValueSimple");
            if (reader.ItemExists("ShowHideName"))
                showhide = reader.GetBoolean("ShowHideName");
            if (reader.ItemExists("LockUnlockLatexPos"))
                lockunlock = reader.GetBoolean("LockUnlockLatexPos");
            if (reader.ItemExists("ImageQualitySimple"))
                quality = reader.GetBoolean("ImageQualitySimple");
            if (reader.ItemExists("HideShowImage"))
                hideimage = reader.GetBoolean("HideShowImage");
            if (reader.ItemExists("InvertImageSimple"))
                invert = reader.GetBoolean("InvertImageSimple");
            return base.Read(reader);
        }

        /// <summary>
        /// The key names here must match those in Read, or the settings are lost on reload.
        /// </summary>
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            writer.SetInt32("ChosenValueSimple", zoom);
            writer.SetBoolean("ShowHideName", showhide);
            writer.SetBoolean("LockUnlockLatexPos", lockunlock);
            writer.SetBoolean("ImageQualitySimple", quality);
            writer.SetBoolean("HideShowImage", hideimage);
            writer.SetBoolean("InvertImageSimple", invert);
            return base.Write(writer);
        }
    }

    /// <summary>
    /// Custom canvas attributes that recolour the component body and draw the formula image, the
    /// nickname label and a pin icon around it.
    /// </summary>
    public class AttributesSimpleLatex : GH_ComponentAttributes
    {
        public AttributesSimpleLatex(GH_Component owner) : base(owner)
        {
        }

        protected override void Layout()
        {
            base.Layout();
        }

        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            // The cast assumes the owner is a QuickLatex. In pin mode the selection is cleared on
            // every repaint, so the component cannot stay selected.
            QuickLatex comp = Owner as QuickLatex;
            if (comp.lockunlock) 
                Selected = false;

            // Holders for the global skin palettes, so that they can be put back after this
            // component is drawn.
            GH_PaletteStyle normal = null, selected = null, invertNormal = null, invertSelected = null,
                lockedNormal = null, lockedSelected = null, errorNormal = null, errorSelected = null,
                warningNormal = null, warningSelected = null;

            if (channel == GH_CanvasChannel.Objects) 
            {
                // GH_Skin palettes are static and shared by every component on the canvas. The
                // originals are saved before being replaced with this component's colours.
                normal = GH_Skin.palette_normal_standard;
                selected = GH_Skin.palette_normal_selected;
                invertNormal = GH_Skin.palette_hidden_standard;
                invertSelected = GH_Skin.palette_hidden_selected;
                lockedNormal = GH_Skin.palette_locked_standard;
                lockedSelected = GH_Skin.palette_locked_selected;
                errorNormal = GH_Skin.palette_error_standard;
                errorSelected = GH_Skin.palette_error_selected;
                warningNormal = GH_Skin.palette_warning_standard;
                warningSelected = GH_Skin.palette_warning_selected;

                // override
                GH_Skin.palette_normal_standard = new GH_PaletteStyle(Color.FromArgb(80, 200, 200, 200), Color.FromArgb(240, 50, 70, 100), Color.Black);
                GH_Skin.palette_normal_selected = new GH_PaletteStyle(Color.FromArgb(150, 80, 255, 0), Color.FromArgb(240, 40, 100, 100), Color.Black);

                GH_Skin.palette_hidden_standard = new GH_PaletteStyle(Color.FromArgb(140, 160, 160, 160), Color.FromArgb(240, 80, 80, 80), Color.FromArgb(200, 80, 80, 80));
                GH_Skin.palette_hidden_selected = new GH_PaletteStyle(Color.FromArgb(140, 220, 250, 0), Color.FromArgb(240, 40, 100, 100), Color.FromArgb(200, 80, 80, 80));

                GH_Skin.palette_locked_standard = new GH_PaletteStyle(Color.FromArgb(210, 120, 120, 120), Color.FromArgb(240, 80, 80, 80), Color.FromArgb(210, 100, 100, 100));
                GH_Skin.palette_locked_selected = new GH_PaletteStyle(Color.FromArgb(210, 140, 160, 140), Color.FromArgb(240, 30, 100, 100), Color.FromArgb(210, 100, 100, 100));

                GH_Skin.palette_error_standard = new GH_PaletteStyle(Color.FromArgb(210, 255, 10, 10), Color.FromArgb(240, 80, 100, 100), Color.FromArgb(210, 50, 50, 50));
                GH_Skin.palette_error_selected = new GH_PaletteStyle(Color.FromArgb(200, 255, 30, 150), Color.FromArgb(240, 80, 100, 100), Color.FromArgb(210, 50, 50, 50));

                GH_Skin.palette_warning_standard = new GH_PaletteStyle(Color.FromArgb(210, 255, 160, 20), Color.FromArgb(240, 80, 100, 100), Color.FromArgb(210, 50, 50, 50));
                GH_Skin.palette_warning_selected = new GH_PaletteStyle(Color.FromArgb(200, 150, 255, 150), Color.FromArgb(240, 80, 100, 100), Color.FromArgb(210, 50, 50, 50));
            }

            // The base draws the component body using whatever palettes GH_Skin holds at this
            // moment, so it picks up the overrides.
            base.Render(canvas, graphics, channel);

            if (channel == GH_CanvasChannel.Objects)
            {
                // Restoring the saved palettes keeps these colours from leaking into components
                // drawn afterwards.
                GH_Skin.palette_normal_standard = normal;
                GH_Skin.palette_normal_selected = selected;
                GH_Skin.palette_hidden_standard = invertNormal;
                GH_Skin.palette_hidden_selected = invertSelected;
                GH_Skin.palette_locked_standard = lockedNormal;
                GH_Skin.palette_locked_selected = lockedSelected;
                GH_Skin.palette_error_standard = errorNormal;
                GH_Skin.palette_error_selected = errorSelected;
                GH_Skin.palette_warning_standard = warningNormal;
                GH_Skin.palette_warning_selected = warningSelected;
            }
            // The image, the label and the pin are drawn during the Wires channel pass rather than
            // with the body.
            if (channel == GH_CanvasChannel.Wires)
            {

                GH_PaletteStyle invertPalette = new GH_PaletteStyle(Color.Transparent, Color.FromArgb(200, 50, 50, 50), Color.Transparent);

                // The default size is that of the placeholder. It is replaced by the scaled output
                // size when a formula is present.
                int sz_x = Properties.Resources.prev.Width;
                int sz_y = Properties.Resources.prev.Height;

                Bitmap imgOutput;
                if(comp.inputformula != null && comp.inputformula.Length > 0)
                {
                    imgOutput = comp.outputImage;
                    // For example, a 400×100 bitmap at zoom 75 is drawn at 300×75, using integer
                    // division.
                    sz_x = (imgOutput.Width * comp.zoom) / 100;
                    sz_y = (imgOutput.Height * comp.zoom) / 100;
                }
                else
                {
                    imgOutput = Properties.Resources.prev;
                }

                // The image frame sits 9 px below the component's bounds. Inflating it adds 4.5
                // and 4 px of padding, which the DrawImage offsets of 4.1 and 4.4 step back
                // inside.
                var Location = new PointF(Bounds.X + 4, Bounds.Y + Bounds.Height + 9);
                var Size = new SizeF(sz_x, sz_y);
                var rect = new RectangleF(Location, Size);
                rect.Inflate(4.5f, 4);

                if (comp.hideimage)
                {
                    GH_Capsule formImage = GH_Capsule.CreateCapsule(rect, GH_Palette.Normal, 5, 0);

                    formImage.Render(graphics, invertPalette);
                    formImage.Dispose();

                    // The bitmap is stretched to sz_x by sz_y, so zoom scales it without any
                    // re-rendering.
                    graphics.DrawImage(imgOutput, (float)(rect.X + 4.1), (float)(rect.Y + 4.4), (float)sz_x, (float)sz_y);
                }

                Font font = new Font(SystemFonts.SmallCaptionFont.FontFamily, 8);

                Brush vBrush = Brushes.Red;

                SizeF vMeasureString = graphics.MeasureString(comp.NickName, font);

                float xtext = this.Bounds.Left;
                // The label is placed above the component: its top edge is the text height plus 2
                // px above the bounds.
                float ytext = this.Bounds.Top - vMeasureString.Height - 2;
                var LocEllipse = new PointF(xtext + 2, ytext - 3.5f);

                // The float position and size are truncated to integers, then grown by 2 px on
                // each side to frame the text.
                Rectangle rEllipse = new Rectangle(new Point((int)LocEllipse.X, (int)LocEllipse.Y), new Size((int)vMeasureString.Width, (int)vMeasureString.Height));
                rEllipse.Inflate(2, 2);

                // The gradient fades horizontally from translucent white to transparent across the
                // label backdrop.
                LinearGradientBrush linearBrush =
                new LinearGradientBrush(rEllipse, Color.FromArgb(200, 255, 255, 255), Color.Transparent, LinearGradientMode.Horizontal);

                int cornerRadius = 4;
                GraphicsPath path = RoundedRectPath(rEllipse, cornerRadius);

                if (comp.showhide) //name
                {
                    graphics.FillPath(linearBrush, path);

                    graphics.DrawString(comp.NickName, font, vBrush, LocEllipse);
                }

                if (comp.lockunlock) //pin
                {
                    // The 22×22 pin is drawn at the label's left edge, 9 px further left.
                    Rectangle rPin = new Rectangle((int)xtext - 9, (int)ytext + 2, 22, 22);
                    graphics.DrawImage(Properties.Resources.pin, rPin);
                }
            }
        }

        /// <summary>
        /// Builds a rectangle outline with rounded corners from four 90° arcs, moving one
        /// diameter-sized square around the corners clockwise. CloseFigure joins the arcs with
        /// straight edges. For example, rect (0,0,40,20) with radius 4 gives a diameter of 8 and
        /// arc squares at (0,0), (32,0), (32,12) and (0,12).
        /// </summary>
        internal static System.Drawing.Drawing2D.GraphicsPath RoundedRectPath(System.Drawing.Rectangle rect, int cornerRadius)
        {
            GraphicsPath path = new GraphicsPath();
            int diameter = cornerRadius * 2;
            Rectangle arcRectangle = new Rectangle(rect.X, rect.Y, diameter, diameter);

            // Top left corner
            path.AddArc(arcRectangle, 180, 90);

            // Top right corner
            arcRectangle.X = rect.Right - diameter;
            path.AddArc(arcRectangle, 270, 90);

            // Bottom right corner
            arcRectangle.Y = rect.Bottom - diameter;
            path.AddArc(arcRectangle, 0, 90);

            // Bottom left corner
            arcRectangle.X = rect.Left;
            path.AddArc(arcRectangle, 90, 90);

            path.CloseFigure();

            return path;
        }
    }
}
