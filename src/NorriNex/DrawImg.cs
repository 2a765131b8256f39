/*
 * Draws a bitmap straight onto the Grasshopper canvas as a see-through backdrop. SolveInstance
 * reads the inputs, resolves the image through CheckBmp and copies the results into public fields.
 * AttributesDrawImg.Render reads those fields on every canvas repaint, so nothing appears until a
 * solve has run. Render also swaps the global GH_Skin palettes around the base component drawing,
 * which gives this component its own colours, and then puts them back. The component has no
 * outputs; its only effect is what appears on the canvas.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using GH_IO.Serialization;
using Grasshopper;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace NorriNex
{
    public class DrawImgComponent : GH_Component
    {
        /// <summary>
        /// Image that Render draws; each solve that receives a non-null image input copies
        /// inputImage into it.
        /// </summary>
        public Image image;
        /// <summary>
        /// Last bitmap resolved by CheckBmp; it is never cleared, so a failed conversion leaves the
        /// previous bitmap in place.
        /// </summary>
        public Bitmap inputImage = null;
        /// <summary>
        /// Solve results shared with the attributes: base point, size factor, alpha multiplier and
        /// visibility, read by Render on each repaint.
        /// </summary>
        public Point3d _point;
        public double _scale;
        public double opacity;
        public bool enabled;
        public DrawImgComponent() : base("Draw Image", "DrawImg", "Draw image on the canvas", "Wizard", "A | Legacy") { }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Image", "", "Image to draw", GH_ParamAccess.item);
            pManager.AddPointParameter("Point", "", "Base point, Origin by default", GH_ParamAccess.item, Point3d.Origin);
            pManager.AddNumberParameter("Scale", "", " ", GH_ParamAccess.item, 1.0);
            pManager.AddNumberParameter("Opacity", "", " ", GH_ParamAccess.item, 0.50);
            pManager.AddBooleanParameter("Show", "", "Show / Hide the image on the canvas", GH_ParamAccess.item, false);
            // Image and Point may be left unconnected; with no image the solve only turns drawing
            // off.
            pManager[0].Optional = true;
            pManager[1].Optional = true;

        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {

        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Locals shadow the fields, so point, scale, opacity and visibility reach the shared
            // state only after all of them have been read.
            IGH_Goo inputValue = null;
            Point3d _point = Point3d.Origin;
            double _scale = 1.0;
            double opacity = 0.5;
            bool enabled = false;

            // With no image, only enabled is cleared and image keeps its last value; Render tests
            // enabled first, so nothing is drawn.
            if (!DA.GetData(0, ref inputValue) || (inputValue == null))
            {
                this.enabled = false;
            }
            else
            {
                // image is updated before the remaining reads, so an early return below still
                // pairs the new image with the previous point, scale and opacity.
                CheckBmp(inputValue);
                image = inputImage;
                if(!DA.GetData(1, ref _point)) return;
                if(!DA.GetData(2, ref _scale)) return;
                if(!DA.GetData(3, ref opacity)) return;
                // A missing Show value hides the image instead of ending the solve.
                if (!DA.GetData(4, ref enabled)) enabled = false;
                this.enabled = enabled;
                this._point = _point;
                this._scale = _scale;
                this.opacity = opacity;
            }

        }
        /// <summary>
        /// Resolves an input value to a bitmap, first through TryGetBitmap and otherwise, for a
        /// GH_String, by loading the file at the path it holds. Any load failure is swallowed,
        /// including a file that loads as a non-Bitmap image and fails the cast, and inputImage
        /// then keeps its earlier value. Other value types change nothing.
        /// </summary>
        private void CheckBmp(IGH_Goo obj)
        {
            Bitmap bmp = null;
            if(obj!=null)
            {
                Type type = obj.GetType();
                if (obj.TryGetBitmap(out bmp))
                {
                    inputImage = bmp;
                }
                else if (type == typeof(GH_String))
                {
                    GH_String pathGoo = (GH_String)obj;
                    try
                    {
                        inputImage = (Bitmap)Image.FromFile(pathGoo.Value);
                    }
                    catch { }
                }
            }
        }
        public override Guid ComponentGuid => new Guid("5F56A50C-72BB-48A3-BDC1-10ACB4E6AC6C");
        public override GH_Exposure Exposure => GH_Exposure.tertiary;
        protected override Bitmap Icon => Properties.Resources.im;
        public override void CreateAttributes()
        {
            // Replaces the default attributes so the canvas uses the Render below for this
            // component.
            m_attributes = new AttributesDrawImg(this);
        }
    }
    public class AttributesDrawImg : GH_ComponentAttributes
    {
        public AttributesDrawImg(GH_Component owner) : base(owner)
        {

        }
        protected override void Layout()
        {
            base.Layout();
        }
        /// <summary>
        /// Runs once per canvas channel. On the Objects channel the ten GH_Skin palettes are saved,
        /// replaced, used by the base component drawing and then restored, so other components
        /// still paint with the normal skin. The save has to come before the replacement and the
        /// restore after base.Render. On the Wires channel the image is painted in canvas
        /// coordinates.
        /// </summary>
        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            GH_PaletteStyle original_for_normal = null;
            GH_PaletteStyle original_for_normal_selected = null;
            GH_PaletteStyle original_for_hidden = null;
            GH_PaletteStyle original_for_hidden_selected = null;
            GH_PaletteStyle original_for_locked = null;
            GH_PaletteStyle original_for_locked_selected = null;
            GH_PaletteStyle original_for_error = null;
            GH_PaletteStyle original_for_error_selected = null;
            GH_PaletteStyle original_for_warning = null;
            GH_PaletteStyle original_for_warning_selected = null;

            if (channel == GH_CanvasChannel.Objects)
            {
                original_for_normal = GH_Skin.palette_normal_standard;
                original_for_normal_selected = GH_Skin.palette_normal_selected;
                original_for_hidden = GH_Skin.palette_hidden_standard;
                original_for_hidden_selected = GH_Skin.palette_hidden_selected;
                original_for_locked = GH_Skin.palette_locked_standard;
                original_for_locked_selected = GH_Skin.palette_locked_selected;
                original_for_error = GH_Skin.palette_error_standard;
                original_for_error_selected = GH_Skin.palette_error_selected;
                original_for_warning = GH_Skin.palette_warning_standard;
                original_for_warning_selected = GH_Skin.palette_warning_selected;

                // Replacement styles; Color.FromArgb takes alpha first, so most of these colours
                // are partly transparent.
                GH_Skin.palette_normal_standard = new GH_PaletteStyle(Color.FromArgb(80, 200, 200, 200), Color.FromArgb(240, 50, 70, 100), Color.Black);
                GH_Skin.palette_normal_selected = new GH_PaletteStyle(Color.FromArgb(150, 80, 255, 0), Color.FromArgb(240, 40, 100, 100), Color.Black);
                GH_Skin.palette_hidden_standard = new GH_PaletteStyle(Color.FromArgb(140, 160, 160, 160), new Color?(Color.FromArgb(240, 80, 80, 80)), new Color?(Color.FromArgb(200, 80, 80, 80)));
                GH_Skin.palette_hidden_selected = new GH_PaletteStyle(Color.FromArgb(140, 220, 250, 0), new Color?(Color.FromArgb(240, 40, 100, 100)), new Color?(Color.FromArgb(200, 80, 80, 80)));
                GH_Skin.palette_locked_standard = new GH_PaletteStyle(Color.FromArgb(210, 120, 120, 120), new Color?(Color.FromArgb(240, 80, 80, 80)), new Color?(Color.FromArgb(210, 100, 100, 100)));
                GH_Skin.palette_locked_selected = new GH_PaletteStyle(Color.FromArgb(210, 140, 160, 140), new Color?(Color.FromArgb(240, 30, 100, 100)), new Color?(Color.FromArgb(210, 100, 100, 100)));
                GH_Skin.palette_error_standard = new GH_PaletteStyle(Color.FromArgb(210, 255, 10, 10), new Color?(Color.FromArgb(240, 80, 100, 100)), new Color?(Color.FromArgb(210, 50, 50, 50)));
                GH_Skin.palette_error_selected = new GH_PaletteStyle(Color.FromArgb(200, 255, 30, 150), new Color?(Color.FromArgb(240, 80, 100, 100)), new Color?(Color.FromArgb(210, 50, 50, 50)));
                GH_Skin.palette_warning_standard = new GH_PaletteStyle(Color.FromArgb(210, 255, 160, 20), new Color?(Color.FromArgb(240, 80, 100, 100)), new Color?(Color.FromArgb(210, 50, 50, 50)));
                GH_Skin.palette_warning_selected = new GH_PaletteStyle(Color.FromArgb(200, 150, 255, 150), new Color?(Color.FromArgb(240, 80, 100, 100)), new Color?(Color.FromArgb(210, 50, 50, 50)));
            }


            var comp = Owner as DrawImgComponent;
            base.Render(canvas, graphics, channel);


            // Restores the saved palettes right after the base drawing; the same channel test as
            // the save guarantees these locals were filled on this call.
            if (channel == GH_CanvasChannel.Objects)
            {
                GH_Skin.palette_normal_standard = original_for_normal;
                GH_Skin.palette_normal_selected = original_for_normal_selected;
                GH_Skin.palette_hidden_standard = original_for_hidden;
                GH_Skin.palette_hidden_selected = original_for_hidden_selected;
                GH_Skin.palette_locked_standard = original_for_locked;
                GH_Skin.palette_locked_selected = original_for_locked_selected;
                GH_Skin.palette_error_standard = original_for_error;
                GH_Skin.palette_error_selected = original_for_error_selected;
                GH_Skin.palette_warning_standard = original_for_warning;
                GH_Skin.palette_warning_selected = original_for_warning_selected;
            }
            if (channel == GH_CanvasChannel.Wires)
            {

                GH_PaletteStyle cap = new GH_PaletteStyle(Color.Transparent, Color.FromArgb(200, 50, 50, 50), Color.Transparent);
                RectangleF rect = new RectangleF(base.Bounds.Location, new SizeF((float)(base.Bounds.Width + 4f), (float)base.Bounds.Height));
                GH_Capsule capsule = GH_Capsule.CreateCapsule(rect, GH_Palette.Transparent, 0, 0);
                GH_Document doc = Instances.ActiveCanvas.Document;


                // Drawing needs visibility on and an image. comp is the owner cast, so this
                // attributes object must belong to a DrawImgComponent.
                if (comp.enabled && comp.image!=null)
                {
                    // Position is truncated to whole units, and Y is negated because canvas Y
                    // grows downward while Rhino Y grows upward. Only width and height are scaled,
                    // not the position. Example: a 400 by 300 image at point (100.7, 50) with
                    // scale 0.5 gives the rectangle (100, -50, 200, 150).
                    float scale = (float)comp._scale;
                    int xx = (int)comp._point.X;
                    int yy = (int)(-comp._point.Y);
                    int ww = (int)((float)comp.image.Width * scale);
                    int hh = (int)((float)comp.image.Height * scale);
                    Rectangle destRect = new Rectangle(xx, yy, ww, hh);
                    float opacity_ = (float)comp.opacity;
                    // A new ColorMatrix is the identity, and Matrix33 multiplies each pixel's
                    // alpha. Opacity 0.5 halves it, 0 hides the image and 1 leaves it unchanged.
                    ColorMatrix colorMatrix = new ColorMatrix();
                    colorMatrix.Matrix33 = opacity_;
                    ImageAttributes imageAttributes = new ImageAttributes();
                    imageAttributes.SetColorMatrix(colorMatrix, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
                    // Stretches the whole source image, measured in pixels, into destRect with the
                    // alpha adjustment applied.
                    graphics.DrawImage(comp.image, destRect, 0, 0, comp.image.Width, comp.image.Height, GraphicsUnit.Pixel, imageAttributes);
                }
            }
        }
    }
}
