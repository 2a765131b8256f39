/*
 * Grasshopper component that shows an input image inside its own canvas body and passes the image
 * through to its output. SolveInstance hands the input to CheckBmp, which takes a bitmap-castable
 * value or a file path string. CheckBmp stores the full-size result in inputImage and a scaled
 * copy in preview through NewSize. AttributesCustom.Layout sizes the component around preview, and
 * Render draws the border, the image, an info line and a padlock. Context-menu handlers change the
 * shared zoom, size, quality, info and pin fields, then call ExpireSolution so the preview is
 * rebuilt. Read and Write store those fields in the document file.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Windows.Forms.VisualStyles;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Attributes;
using Grasshopper.GUI.Canvas;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using GH_IO.Serialization;
using Rhino;




namespace NorriNex
{
    public class PreviewImage : GH_Component
    {
        /// <summary>
        /// Pin state: when true, Render deselects the component on every draw, draws a padlock and
        /// shifts the info text right.
        /// </summary>
        public bool lockunlock= false;
        /// <summary>
        /// HiRes flag: when true, Render, SendToRhino and CopyToClip use the full-size inputImage
        /// instead of the scaled preview.
        /// </summary>
        public bool quality= false;
        /// <summary>
        /// The zoom items are kept in fields so UpdateMenuCheckedState can move the check mark
        /// after a click.
        /// </summary>
        private ToolStripMenuItem zoom25MenuItem;
        private ToolStripMenuItem zoom50MenuItem;
        private ToolStripMenuItem zoom75MenuItem;
        private ToolStripMenuItem zoom100MenuItem;
        private ToolStripMenuItem enableResize;
        private ToolStripMenuItem hideMessage;

        /// <summary>
        /// preview is the scaled image that sets the component size in Layout; inputImage is the
        /// full-size decoded input.
        /// </summary>
        public Image preview = null;
        public Bitmap inputImage = null;
        /// <summary>
        /// Zoom percentage used by NewSize. The menu sets only 25, 50, 75 or 100, but Read accepts
        /// any stored integer.
        /// </summary>
        public int zoom= 100;
        /// <summary>
        /// Original Size flag: when true, NewSize scales the real pixel size; when false, it fits
        /// the width to 250 pixels.
        /// </summary>
        public bool enabled = false;
        public bool msgEnabled = true;

        /// <summary>
        /// The last size computed by NewSize, reused by SendToRhino to size the frame in HiRes
        /// mode.
        /// </summary>
        private int zoomedWidth;
        private int zoomedHeight;

        
        public PreviewImage()
          : base("Image Preview", "PrevImg",
              "Preview an image",
              "Wizard", "A | Legacy")
        {
        }
        public override void CreateAttributes()
        {
            // Placeholder images are assigned before the attributes exist, because Layout reads
            // preview.Width and would fail on a null preview before the first solve.
            inputImage = Properties.Resources.prev;
            preview = Properties.Resources.prev;
            m_attributes = new AttributesCustom(this);
        }
        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            Menu_AppendSeparator(menu);
            // The menu is rebuilt each time it opens, so every check state is read from the
            // current fields.
            ToolStripMenuItem testMenuItem = Menu_AppendItem(menu, "Pin", LockUnlock, true, lockunlock);
            Menu_AppendSeparator(menu);
            zoom25MenuItem = Menu_AppendItem(menu, "Zoom 25%", ZoomImage25, true, false);
            zoom50MenuItem = Menu_AppendItem(menu, "Zoom 50%", ZoomImage50, true, false);
            zoom75MenuItem = Menu_AppendItem(menu, "Zoom 75%", ZoomImage75, true, false);
            zoom100MenuItem = Menu_AppendItem(menu, "Zoom 100%", ZoomImage100, true, false);
            ToolStripSeparator s2 = Menu_AppendSeparator(menu);
            ToolStripMenuItem toPng = Menu_AppendItem(menu, "Send to Rhino", SendToRhino, true, false);
            ToolStripMenuItem copy = Menu_AppendItem(menu, "Copy to Clipboard", CopyToClip, true, false);
            ToolStripSeparator s3 = Menu_AppendSeparator(menu);
            enableResize = Menu_AppendItem(menu, "Original Size", EnableResizing, true, enabled);
            ToolStripMenuItem hiQual= Menu_AppendItem(menu, "HiRes", QualityImage, true, quality);
            hideMessage= Menu_AppendItem(menu, "Info", HideMessage, true, msgEnabled);
            ToolStripSeparator s4 = Menu_AppendSeparator(menu);

            // A zoom value read from a file that is not one of the four menu values leaves no zoom
            // item checked.
            zoom25MenuItem.Checked = zoom == 25;
            zoom50MenuItem.Checked = zoom == 50;
            zoom75MenuItem.Checked = zoom == 75;
            zoom100MenuItem.Checked = zoom == 100;

        }
        
        // Register the input parameters
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // A single optional generic input with no name, so it accepts a Bitmap, an Image or a
            // file path string.
            pManager.AddGenericParameter("", "", "", GH_ParamAccess.item);
            pManager[0].Optional = true;
            pManager[0].MutableNickName = false;
        }
        // Register the output parameters
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("", "", "", GH_ParamAccess.item);
            pManager[0].MutableNickName = false;
        }

        protected override void SolveInstance(Grasshopper.Kernel.IGH_DataAccess DA)
        {
            IGH_Goo obj= default;
            // With no input, both images return to the placeholder without being resized, so the
            // body shows the resource at its own size.
            if (!DA.GetData(0, ref obj))
            {
                preview = Properties.Resources.prev;
                inputImage = Properties.Resources.prev;
            }
            else
            {
                CheckBmp(obj);
                // Reached when CheckBmp left inputImage null; the output is then not set.
                if (inputImage == null)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Choose Image file or System.Drawing.Bitmap");
                }
                else DA.SetData(0, inputImage);
            }
        }

        private void CheckBmp(IGH_Goo obj)
        {
            Bitmap bitmap = null;
            if (obj != null)
            {
                Type objType = obj.GetType();
                // Bitmap casting is tried before the string check, so a value that casts to an
                // image is never treated as a path.
                if (obj.TryGetBitmap(out bitmap)) 
                {
                    inputImage = bitmap;
                }
                else
                if (objType == typeof(GH_String))
                {
                    GH_String filePath = (GH_String)obj;
                    try
                    {
                        // Image.FromFile keeps the file locked until disposed, so the pixels are
                        // copied into a new Bitmap and the loaded image is released.
                        using (Image loaded = System.Drawing.Image.FromFile(filePath.Value))
                        {
                            inputImage = new Bitmap(loaded);
                        }
                    }
                    catch
                    {
                        // A missing file or unreadable format falls back to the placeholder
                        // instead of raising an error.
                        inputImage = Properties.Resources.prev;
                    }

                }
                else  inputImage = Properties.Resources.prev;

            }
            // A null obj skips all branches, and the preview is rebuilt from whatever inputImage
            // already holds.
            preview = NewSize(inputImage);
        }

        private Bitmap NewSize(Bitmap image )
        {
            if (enabled)
            {
                // Original Size mode scales real pixels. For example, an 800×600 image at zoom 50
                // gives 400×300.
                zoomedWidth = (int)(image.Width * zoom / 100.0);
                zoomedHeight= (int)(image.Height * zoom / 100.0);
            }
            else
            {
                // Fit mode makes the width 250 pixels at 100% and keeps the aspect ratio. For
                // example, 800×600 at zoom 100 gives 250 × (250·600/800 = 187.5, truncated to
                // 187). At zoom 50 it gives 125×93.
                zoomedWidth = (int)(250 * zoom / 100.0);
                zoomedHeight = (int)(250 *image.Height * zoom * 0.01 / image.Width);
            }
            
            // The Bitmap(Image, width, height) constructor resamples the source into a new image
            // of the computed size.
            Bitmap resized = new Bitmap(image, zoomedWidth, zoomedHeight);
            return resized;
        }

        public void ZoomImage25(Object sender, EventArgs e)
        {
            zoom = 25;
            UpdateMenuCheckedState();
            // ExpireSolution(true) reruns SolveInstance, so CheckBmp and NewSize rebuild preview
            // at the new zoom and Layout resizes the component.
            ExpireSolution(true);
        }

        public void ZoomImage50(Object sender, EventArgs e)
        {
            zoom = 50;
            UpdateMenuCheckedState();
            ExpireSolution(true);
        }
        public void ZoomImage75(Object sender, EventArgs e)
        {
            zoom = 75;
            UpdateMenuCheckedState();
            ExpireSolution(true);
        }
        public void ZoomImage100(Object sender, EventArgs e)
        {
            zoom = 100;
            UpdateMenuCheckedState();
            ExpireSolution(true);
        }
        /// <summary>
        /// Toggles between Original Size and fit-to-250 in NewSize; the recompute applies the
        /// change.
        /// </summary>
        public void EnableResizing(Object sender, EventArgs e)
        {
            enabled = !enabled;
            ExpireSolution(true);
        }

        /// <summary>
        /// Only Render reads msgEnabled; the recompute makes the canvas redraw with or without the
        /// info line.
        /// </summary>
        private void HideMessage(Object sender, EventArgs e)
        {
            msgEnabled = !msgEnabled;
            ExpireSolution(true);
        }
        /// <summary>
        /// Relies on the menu item fields set by AppendAdditionalMenuItems. These exist whenever a
        /// menu handler runs, because the handlers are only reachable from that menu.
        /// </summary>
        private void UpdateMenuCheckedState()
        {
            zoom25MenuItem.Checked = (zoom == 25);
            zoom50MenuItem.Checked = (zoom == 50);
            zoom75MenuItem.Checked = (zoom == 75);
            zoom100MenuItem.Checked = (zoom == 100);
        }
        public void LockUnlock(Object sender, EventArgs e)
        {
            // Toggling the pin also recomputes, so the padlock and the deselection take effect at
            // once.
            lockunlock = !lockunlock;
            ExpireSolution(true);
        }
        public void QualityImage(Object sender, EventArgs e)
        {
            quality = !quality;
            ExpireSolution(true);
        }
        public void SendToRhino(Object sender, EventArgs e)
        {
            // A new GUID per call gives each export its own file in the temp folder, so earlier
            // exports are not overwritten.
            string path = Path.Combine(Path.GetTempPath(), string.Format("{0}.png", Guid.NewGuid()));
            Rhino.RhinoDoc doc = Rhino.RhinoDoc.ActiveDoc;
            if (!quality)
            {
                // Normal mode writes the scaled preview and sizes the frame in model units equal
                // to its pixel width and height.
                if (preview == null) return;
                preview.Save(path);
                // The frame is placed on the construction plane of the active viewport, at that
                // plane's origin.
                var cPlane = doc.Views.ActiveView.ActiveViewport.GetConstructionPlane().Plane;
                doc.Objects.AddPictureFrame(cPlane, path, false, preview.Width, preview.Height, false,  true);
            } else
            {
                // HiRes mode writes the full-size image, but sizes the frame from zoomedWidth and
                // zoomedHeight, so it covers the same area as the normal export.
                if (inputImage == null) return;
                inputImage.Save(path);
                var cPlane = doc.Views.ActiveView.ActiveViewport.GetConstructionPlane().Plane;
                doc.Objects.AddPictureFrame(cPlane, path, false, zoomedWidth, zoomedHeight, false, true);
            }
            doc.Views.Redraw();
        }

        public void CopyToClip(Object sender, EventArgs e)
        {
            if (inputImage != null)
            {
                // In HiRes mode the full-size image is copied; otherwise the scaled preview is
                // copied. The null check on inputImage guards both cases.
                if (quality)Clipboard.SetImage(inputImage);
                else Clipboard.SetImage(preview);
            }
        }

        /// <summary>
        /// Returning false keeps the component from switching to icon display, since its body is
        /// the image itself.
        /// </summary>
        public override bool IconCapableUI
        {
            get { return false; }
        }

        public override Guid ComponentGuid => new Guid("3B863A7C-9266-49E9-B90D-0D87A1CB2B44");

        /// <summary>
        /// Places the component in the sixth group of its subcategory panel.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.senary;

        protected override System.Drawing.Bitmap Icon => Properties.Resources.imC;


       

        //Save some user data
        // Custom Read method
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // Each key is read only if present, so files saved without a key keep the current
            // default. Base data is read last.
            if (reader.ItemExists("ChosenValue"))
                zoom = reader.GetInt32("ChosenValue");
            if (reader.ItemExists("OriginalSize"))
                enabled = reader.GetBoolean("OriginalSize");
            if (reader.ItemExists("ImageQuality"))
                quality = reader.GetBoolean("ImageQuality");
            if (reader.ItemExists("MsgEnabled"))
                msgEnabled = reader.GetBoolean("MsgEnabled");
            if (reader.ItemExists("LockUnlockPrevPos"))
                lockunlock = reader.GetBoolean("LockUnlockPrevPos");
            return base.Read(reader);
        }

        // Custom Write method
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            // The key names must match those in Read, or saved settings are lost on reload.
            writer.SetInt32("ChosenValue", zoom);
            writer.SetBoolean("OriginalSize", enabled);
            writer.SetBoolean("ImageQuality", quality);
            writer.SetBoolean("MsgEnabled", msgEnabled);
            writer.SetBoolean("LockUnlockPrevPos", lockunlock);
            return base.Write(writer);
        }
    }

    /// <summary>
    /// Canvas attributes for PreviewImage that size the component to its preview and draw the image
    /// inside a bordered body. The message field is built in Layout and drawn in Render.
    /// </summary>
    public class AttributesCustom : GH_ComponentAttributes
    {
        private string message;

        public AttributesCustom(GH_Component owner) : base(owner) { }

        /// <summary>
        /// Suppresses the runtime-message balloon, so warnings from SolveInstance do not cover the
        /// image.
        /// </summary>
        public override bool AllowMessageBalloon { get { return false; } }

        protected override void Layout()
        {
            // base.Layout runs first so the pivot-based Bounds exist; the code below then replaces
            // their size.
            base.Layout();

            var comp = Owner as PreviewImage;
            comp.MutableNickName = false;
            // A blank 1×1 icon override stops the standard component icon from being drawn over
            // the image.
            comp.SetIconOverride(new Bitmap(1, 1));

            int width = comp.preview.Width;
            int height = comp.preview.Height;

            Rectangle bounds = GH_Convert.ToRectangle(Bounds);
            Rectangle inputBounds = GH_Convert.ToRectangle(Bounds);


            // The body is the preview plus 4 pixels, then Inflate adds 5 on each side. For
            // example, a 250×187 preview gives bounds of 264×201.
            bounds.Width = width + 4;
            bounds.Height = height + 4;
            inputBounds.Offset(8, 8);
            inputBounds.Width = width-12;
            // The parameter strip uses half the height minus 5 for previews of 20 pixels or less,
            // and 6 pixels otherwise. It is offset 8 pixels from the corner, so the grips sit near
            // the top-left.
            if(height <= 20)
                    inputBounds.Height = height/ 2 - 5;
            else inputBounds.Height = 6;
            bounds.Inflate(5, 5);
            Bounds = bounds;

            // Layout inputs and outputs
            LayoutInputParams(comp, inputBounds);
            // Inputs and outputs are laid out against the same strip, so both grips share its
            // vertical position.
            LayoutOutputParams(comp, inputBounds);

            // The info line shows the preview size and zoom, for example "250x187  100%".
            message = width.ToString() + "x" + height.ToString() + "  " + comp.zoom.ToString() + "%";
        }

        protected override void Render(GH_Canvas canvas, System.Drawing.Graphics graphics, GH_CanvasChannel channel)
        {

            PreviewImage comp = Owner as PreviewImage;
            // Clearing the selection on every render is what keeps a pinned component from being
            // selected or dragged along with a selection.
            if (comp.lockunlock)
                base.Selected = false;

            GH_PaletteStyle normalstd = null;
            GH_PaletteStyle normalsel = null;
            GH_PaletteStyle hiddenstd = null;
            GH_PaletteStyle hiddensel = null;
            GH_PaletteStyle lockedstd = null;
            GH_PaletteStyle lockedsel = null;
            GH_PaletteStyle errorstd = null;
            GH_PaletteStyle errorsel = null;
            GH_PaletteStyle warningstd = null;
            GH_PaletteStyle warningsel = null;

            // GH_Skin palettes are static and shared by the whole canvas, so the originals are
            // saved before this component's colours are swapped in.
            if (channel == GH_CanvasChannel.Objects)
            {
                normalstd = GH_Skin.palette_normal_standard;
                normalsel = GH_Skin.palette_normal_selected;
                hiddenstd = GH_Skin.palette_hidden_standard;
                hiddensel = GH_Skin.palette_hidden_selected;
                lockedstd = GH_Skin.palette_locked_standard;
                lockedsel = GH_Skin.palette_locked_selected;
                errorstd = GH_Skin.palette_error_standard;
                errorsel = GH_Skin.palette_error_selected;
                warningstd = GH_Skin.palette_warning_standard;
                warningsel = GH_Skin.palette_warning_selected;

                // These replacement palettes affect only base.Render below; they are restored
                // right after it.
                GH_Skin.palette_normal_standard = new GH_PaletteStyle(
                   Color.FromArgb(80, 200, 200, 200),
                   Color.FromArgb(240, 50, 70, 100),
                  Color.Black);
                GH_Skin.palette_normal_selected = new GH_PaletteStyle(
                    Color.FromArgb(150, 80, 255, 0),
                    Color.FromArgb(240, 40, 100, 100),
                   Color.Black);

                GH_Skin.palette_hidden_standard = new GH_PaletteStyle(
                    Color.FromArgb(140, 160, 160, 160),
                    Color.FromArgb(240, 80, 80, 80),
                    Color.FromArgb(200, 80, 80, 80));
                GH_Skin.palette_hidden_selected = new GH_PaletteStyle(
                    Color.FromArgb(140, 220, 250, 0),
                    Color.FromArgb(240, 40, 100, 100),
                    Color.FromArgb(200, 80, 80, 80));

                GH_Skin.palette_locked_standard = new GH_PaletteStyle(
                    Color.FromArgb(210, 120, 120, 120),
                    Color.FromArgb(240, 80, 80, 80),
                    Color.FromArgb(210, 100, 100, 100));

                GH_Skin.palette_locked_selected = new GH_PaletteStyle(
                    Color.FromArgb(210, 140, 160, 140),
                    Color.FromArgb(240, 30, 100, 100),
                    Color.FromArgb(210, 100, 100, 100));

                GH_Skin.palette_error_standard = new GH_PaletteStyle(
                    Color.FromArgb(210, 255, 10, 10),
                    Color.FromArgb(240, 80, 100, 100),
                    Color.FromArgb(210, 50, 50, 50));

                GH_Skin.palette_error_selected = new GH_PaletteStyle(
                    Color.FromArgb(200, 255, 30, 150),
                    Color.FromArgb(240, 80, 100, 100),
                    Color.FromArgb(210, 50, 50, 50));

                GH_Skin.palette_warning_standard = new GH_PaletteStyle(
                    Color.FromArgb(210, 255, 160, 20),
                    Color.FromArgb(240, 80, 100, 100),
                    Color.FromArgb(210, 50, 50, 50));

                GH_Skin.palette_warning_selected = new GH_PaletteStyle(
                    Color.FromArgb(200, 150, 255, 150),
                    Color.FromArgb(240, 80, 100, 100),
                    Color.FromArgb(210, 50, 50, 50));

            }

            // Render default
            base.Render(canvas, graphics, channel);

            Color rectcolor = Color.FromArgb(120, 200, 200, 220);

            // The saved palettes are restored in the same channel check. Without this, every
            // object drawn after this component would use the replaced colours.
            if (channel == GH_CanvasChannel.Objects)
            {
                GH_Skin.palette_normal_standard = normalstd;
                GH_Skin.palette_normal_selected = normalsel;
                GH_Skin.palette_hidden_standard = hiddenstd;
                GH_Skin.palette_hidden_selected = hiddensel;
                GH_Skin.palette_locked_standard = lockedstd;
                GH_Skin.palette_locked_selected = lockedsel;
                GH_Skin.palette_error_standard = errorstd;
                GH_Skin.palette_error_selected = errorsel;
                GH_Skin.palette_warning_standard = warningstd;
                GH_Skin.palette_warning_selected = warningsel;

                GH_PaletteStyle rectColor = new GH_PaletteStyle(rectcolor, Color.Transparent, Color.Transparent);
                
                  
                // Insetting by 5 undoes the Inflate in Layout, so imageBounds is the preview area
                // plus 4 pixels.
                RectangleF imageBounds = Bounds;

               imageBounds.Inflate(-5, -5);
                GH_Capsule rect = GH_Capsule.CreateCapsule(imageBounds, GH_Palette.Transparent);

                GH_PaletteStyle borderColors = new GH_PaletteStyle(Color.Transparent, Color.FromArgb(255, 80, 80, 80), Color.Transparent);

                RectangleF border = imageBounds;
                border.Inflate(-1, -1);

                // The border capsule sits one pixel inside imageBounds and draws only a dark grey
                // edge.
                GH_Capsule rectBorder = GH_Capsule.CreateCapsule(border, GH_Palette.Black);
                
                rectBorder.Render(graphics, borderColors);

                rectBorder.Dispose();

                //Render the preview Image

                try
                {
                    // In HiRes mode the full-size image is drawn into the preview's width and
                    // height, so the larger image is scaled down to the same area.
                    Image imageToShow = (comp.quality) ? comp.inputImage : comp.preview;
                    graphics.DrawImage(imageToShow, imageBounds.X + 2.5f, imageBounds.Y + 2.5f, comp.preview.Width, comp.preview.Height);
                }
                catch
                {
                    // Any drawing failure falls back to the scaled preview.
                    graphics.DrawImage(comp.preview, imageBounds.X + 2.5f, imageBounds.Y + 2.5f, comp.preview.Width, comp.preview.Height);
                }

                System.Drawing.Font font = new System.Drawing.Font(SystemFonts.SmallCaptionFont.FontFamily, 8);

                Brush brush = Brushes.Black;

                SizeF textSize = graphics.MeasureString(message, font);
                float x = Bounds.Left;
                // The info text sits just above the component's top edge, 2 pixels clear of it.
                float y = Bounds.Top - textSize.Height - 2;

                PointF position = new PointF(x, y);
                        
                // A 14×14 square at the text's top-left holds the padlock. This is why a pinned
                // component's text is moved 18 pixels right below.
                Rectangle rect2= new Rectangle((int)x, (int)y, 14, 14);


                if (comp.msgEnabled)
                {
                   if (comp.lockunlock)
                        position = new PointF(x + 18, y);
                   else position = new PointF(x, y);
                    graphics.DrawString(message, font, brush, position);
                }
                if (comp.lockunlock)
                {
                    graphics.DrawImage(Properties.Resources.padlock, rect2);
                }

            }
        }
    }

    public static class Extensions
    {
        /// <summary>
        /// Used by CheckBmp to turn Grasshopper data into a Bitmap. It returns false only when
        /// neither a Bitmap cast nor an Image cast succeeds.
        /// </summary>
        public static bool TryGetBitmap(this IGH_Goo goo, out Bitmap bitmap)
        {
            bitmap = null;
            bool b = true;
            Bitmap bitm;
            if (goo.CastTo(out bitm))
            {
                // The cast Bitmap is cloned, so later disposal or edits of the goo's image do not
                // affect inputImage.
                bitmap = (Bitmap)bitm.Clone();
            }
            else
            {
                Image img;
                if (goo.CastTo(out img))
                {
                    // An Image that is not a Bitmap underneath makes this explicit cast throw.
                    bitmap = (Bitmap)img;
                }
                else
                {
                    b = false;
                }
            }
            return b;
        }
    }
}
