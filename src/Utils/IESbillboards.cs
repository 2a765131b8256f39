/*
 * Draws an IES light distribution as camera-facing image sprites. SolveInstance reads the IES
 * data, a list of points that defaults to a single point (0, 0, 10), and a toggle. When the toggle
 * is on, it renders a 300-pixel image through a strategy chosen from the last horizontal angle,
 * turns it into white pixels with luma-based alpha, outputs it and caches it as a DisplayBitmap.
 * DrawViewportMeshes draws that cached bitmap at every stored point while the toggle is on.
 */
using Grasshopper.Kernel;
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using System;
using Wizard;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;


namespace NorriNex
{
    public class IESbillboards : GH_Component
    {
        /// <summary>
        /// Toggle, bitmap and points are kept from the last solve for DrawViewportMeshes; _bitmap
        /// is replaced only when an image is rendered, so it survives solves with Show Image off.
        /// </summary>
        private bool showImg;
        private BoundingBox bb;
        private DisplayBitmap _bitmap;

        private List<Point3d> _points;

        public IESbillboards() : base("IES billboards", "IESbillboards", "Show IES as billboard", "Wizard", "B | Extra")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("IES Data", "", "IES Data", GH_ParamAccess.item);
            pManager.AddPointParameter("Points", "", "Represent IES source light", GH_ParamAccess.list);
            pManager.AddBooleanParameter("Show Image", "", "Show IES image", GH_ParamAccess.item, false);

        
            pManager[0].Optional = true;
            pManager[1].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Image", "", "Rendered image of IES", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            IESData iesData = default(IESData);
            List<Point3d> points = new List<Point3d>();
            bool renderImage = false;

            if (!DA.GetData(0, ref iesData)) return;

            // With no points connected, a single billboard is placed at (0, 0, 10).
            if (!DA.GetDataList(1, points))
                points = new List<Point3d> { new Point3d(0, 0, 10) };

            DA.GetData(2, ref renderImage);

            _points = points;
            showImg = renderImage;

            // Any exception in rendering is discarded without a runtime message, leaving the
            // output empty and the earlier _bitmap in place.
            try
            {
                bb = BBox();
                if (renderImage)
                {
                    var iespreview = RenderIESImage(iesData, 300);

                    _bitmap = new DisplayBitmap(iespreview);
         

                    DA.SetData(0, iespreview);
                }
            }
            catch { }
        }

        public override BoundingBox ClippingBox => bb;
        /// <summary>
        /// Fixed preview box from (-12, -12, -2) to (12, 12, 22), independent of where the points
        /// are.
        /// </summary>
        private BoundingBox BBox()
        {
            Point3d p1 = new Point3d(-10, -10, 0);
            Point3d p2 = new Point3d(10, 10, 20);
            BoundingBox bb = new BoundingBox(p1, p2);
            bb.Inflate(2);
            return bb;
        }

        /// <summary>
        /// The last horizontal angle, truncated to an int, selects the renderer: 0, 90 and 180 have
        /// their own, values above 180 up to 360 use Render0_360, and anything else falls back to
        /// Render0_90.
        /// </summary>
        public RenderStrategy CreateRenderStrategy(IESData iesData)
        {
            var lastOne = (int)iesData.HorizontalAngles.Last();


            if (lastOne == 0)
            {
                return new Render0(iesData);
            }

            else if (lastOne == 90)
            {
                return new Render0_90(iesData);
            }

            else if (lastOne == 180)
            {
                return new Render0_180(iesData);
            }

            else if (lastOne > 180 && lastOne <= 360)
            {
                return new Render0_360(iesData);
            }

            else
            {
                return new Render0_90(iesData);
            }
        }

        public System.Drawing.Bitmap RenderIESImage(IESData iesData, int size)
        
        {
            var strategy = CreateRenderStrategy(iesData);
            var luZaxis = Vector3d.XAxis;

            float zAxisX = (float)luZaxis.X;
            float zAxisY = (float)luZaxis.Y;
            float zAxisZ = (float)luZaxis.Z;

            Vector3 projectedVector = new Vector3((float)luZaxis.X, (float)luZaxis.Y, 0);
            // Renders with no rotation or distance and a zero direction vector, then
            // TransparentImage makes dark pixels see-through.
            var iesImage = strategy.Render(size, null, null, new Vector3());
            return TransparentImage(iesImage);
        }

        /// <summary>
        /// Each pixel becomes white with alpha equal to its luma, 0.3 R + 0.59 G + 0.11 B,
        /// truncated; black becomes fully transparent and white fully opaque. Errors post a warning
        /// and return null.
        /// </summary>
        private System.Drawing.Bitmap TransparentImage(System.Drawing.Bitmap inputImage)
        {
            try
            {

                var result = new System.Drawing.Bitmap(inputImage.Width, inputImage.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                for (int y = 0; y < inputImage.Height; y++)
                {
                    for (int x = 0; x < inputImage.Width; x++)
                    {
                        System.Drawing.Color pixelColor = inputImage.GetPixel(x, y);
                        int intensity = (int)(0.3 * pixelColor.R + 0.59 * pixelColor.G + 0.11 * pixelColor.B);
                        int alpha = intensity;

                        System.Drawing.Color newColor = System.Drawing.Color.FromArgb(alpha, 255, 255, 255); // White with varying alpha
                        result.SetPixel(x, y, newColor);
                    }
                }
                return result;
            }
            catch (Exception ex)
            {

                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Error: " + ex.Message);
                return null;
            }
        }

        public override void DrawViewportMeshes(IGH_PreviewArgs args)
        {
            if (showImg && this._bitmap != null && _points != null)
            {
                foreach (Point3d pt in _points)
                {
                    // Size 20 with the world-space flag set makes each sprite 20 model units
                    // across, facing the camera.
                    args.Display.DrawSprite(_bitmap, pt, 20, true);
                }
            }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                using (var ms = new System.IO.MemoryStream(Properties.Resources.iesbill))
                        {
                    return new System.Drawing.Bitmap(ms);
                }

            }
        }

        /// <summary>
        /// Fixed identity stored in saved definitions; changing it breaks the link to existing
        /// instances.
        /// </summary>
        public override Guid ComponentGuid => new Guid("5991D7E4-A91E-4061-8D07-A94B4D8DFCC3");
        public override GH_Exposure Exposure => GH_Exposure.tertiary;

    }
}
