using System;
using System.Collections.Generic;
using System.Drawing;
using Rhino.Display;
using Rhino.Geometry;
using Grasshopper.Kernel;
using System.IO;

namespace NorriNex
{
    /// <summary>
    /// Draws one image as a sprite at each input point, with a size per point. It has no outputs,
    /// only viewport preview.
    /// </summary>
    public class BillboardsComp : GH_Component
    {
        #region HELP & PARAMS
        private BoundingBox bb;
        private DisplayBitmap _bitmap;
        private List<Point3d> _points;
        private List<double> _sizes;
        private double oldsize;
        private bool _top = false;
        private bool _center = false;

        public BillboardsComp()
            : base("Billboard Image", "Billboard", "Use images as Billboards", "Wizard", "B | Extra")
        { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Image", "", "Bitmap or file", GH_ParamAccess.item);
            pManager.AddPointParameter("Points", "", "Base points", GH_ParamAccess.list);
            pManager.AddNumberParameter("Size", "", "Size of the billboard (single value or list)", GH_ParamAccess.list, new List<double> { 1 });
            pManager.AddBooleanParameter("Top", "", "If True, the image appears in top view", GH_ParamAccess.item, false);
            pManager.AddBooleanParameter("Center", "", "Center the billboard on the IES source point", GH_ParamAccess.item,false);

            // Make inputs optional
            pManager[0].Optional = true; // image
            pManager[2].Optional = true; // size
            pManager[3].Optional = true; // top
            pManager[4].Optional = true; // center
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager) { }
        #endregion

        #region SOLVE
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string im = "";
            List<Point3d> pos = new List<Point3d>();
            List<double> sizes = new List<double>();
            bool top = false;
            bool center = false;

            // Without an image path the solve ends here. The fields keep their previous values, so
            // the last billboards stay drawn.
            if (!DA.GetData(0, ref im))
                return;

            // Provide default values if inputs are not set
            if (!DA.GetDataList(1, pos))
                pos = new List<Point3d> { new Point3d(0,0,10) }; // default position

            if (!DA.GetDataList(2, sizes))
                sizes = new List<double> { 1.0 }; // default size

            // GetData leaves the local untouched when nothing arrives, so the false initialisers
            // are the fallbacks.
            DA.GetData<bool>(3, ref top); // default false if not set
            DA.GetData<bool>(4, ref center);
            // These fields must be set before BBox, which reads _points and _sizes.
            _points = pos;
            _sizes = sizes;
            _top = top;
            _center = center;
            // Calculate bounding box considering multiple sizes
            bb = BBox();

            // Load the image
            Bitmap im2 = null;
            try
            {
                im2 = new Bitmap(im);
                // Height of the image before squaring. DrawViewportMeshes uses it to work out the
                // transparent padding added above and below.
                oldsize = im2.Height;
                // Create a square bitmap to avoid aspect ratio issues
                Bitmap squareBitmap = CreateSquareBitmap(im2);
                _bitmap = new DisplayBitmap(squareBitmap);
                im2.Dispose(); // Dispose the original if no longer needed
            }
            catch (Exception ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to load or process image: " + ex.Message);
            }
        }

        // Creates a square bitmap from the original image to avoid aspect ratio issues
        private Bitmap CreateSquareBitmap(Bitmap original)
        {
            // Example: a 300x200 image gives a 300x300 canvas with the image drawn at (0, 50),
            // leaving 50 transparent rows above and below it.
            int size = Math.Max(original.Width, original.Height);
            Bitmap squareBitmap = new Bitmap(size, size, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            
            using (Graphics g = Graphics.FromImage(squareBitmap))
            {
                // Clear with transparent background
                g.Clear(Color.Transparent);
                
                // Calculate position to center the original image
                int x = (size - original.Width) / 2;
                int y = (size - original.Height) / 2;
                
                // Draw the original image centered in the square
                g.DrawImage(original, x, y, original.Width, original.Height);
            }
            
            return squareBitmap;
        }

        public override BoundingBox ClippingBox
        {
            get { return bb; }
        }

        /// <summary>
        /// Box around all points, inflated by the largest size. This holds any sprite whether it is
        /// centred on its point or raised by up to its full size.
        /// </summary>
        private BoundingBox BBox()
        {
            if (_points == null || _points.Count == 0)
                return BoundingBox.Empty;

            // Get the bounding box of all points
            BoundingBox b = new BoundingBox(_points[0], _points[0]);
            foreach (Point3d pt in _points)
            {
                b = BoundingBox.Union(b, new BoundingBox(pt, pt));
            }

            // Calculate maximum size to inflate the bounding box
            double max = GetMaxSize();
            b.Inflate(max);
            return b;
        }

        // Helper method to get the maximum size from the sizes list
        private double GetMaxSize()
        {
            // Fallback of 2 when no sizes are stored.
            if (_sizes == null || _sizes.Count == 0)
                return 2; // default size
            
            double maxSize = _sizes[0];
            foreach (double size in _sizes)
            {
                if (size > maxSize)
                    maxSize = size;
            }
            return maxSize;
        }

        // Helper method to get size for a specific index
        private double GetSizeForIndex(int index)
        {
            // When the list is shorter than the points, its last size repeats. Example: sizes {1,
            // 3} with four points gives 1, 3, 3, 3.
            if (_sizes == null || _sizes.Count == 0)
                return 1.0; // default
            
            // If index is beyond the sizes list, use the last size
            if (index < _sizes.Count)
                return _sizes[index];
            else
                return _sizes[_sizes.Count - 1]; // use last size for additional points
        }
        #endregion

        #region DISPLAY
        public override void DrawViewportMeshes(IGH_PreviewArgs args)
        {
            // The Top plan view skips billboards unless Top is true.
            if (args.Viewport.IsPlanView && args.Viewport.Name=="Top" && !_top) { return; }
            if (_bitmap != null && _points != null)
            {
                // Draw each point with its corresponding size
                for (int i = 0; i < _points.Count; i++)
                {
                    Point3d p = _points[i];
                    double size = GetSizeForIndex(i);
                    
                    // Calculate the offset for centering based on size ratio
                    double diff = (_bitmap.Size.Height - oldsize) / 2 * (size/_bitmap.Size.Height);
                    Point3d mp=p;
                    // When not centred, the sprite centre is lifted by half its size less the
                    // padding. With the numbers above the centre goes to Z + 2, so the visible
                    // image spans Z to Z + 4 and stands on the point.
                    if (!_center) { mp=new Point3d(p.X, p.Y, p.Z+size/2 - diff);}
                    // Draw sprite with the individual size
                    args.Display.DrawSprite(_bitmap, mp, (float)size, true);
                }
            }
        }
        #endregion

        #region CPROPERTIES
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                using (System.IO.MemoryStream ms = new System.IO.MemoryStream(NorriNex.Properties.Resources.bill))
                {
                    return new System.Drawing.Bitmap(ms);
                }
            }
        }
        public override Guid ComponentGuid
        {
            get { return new Guid("62B8EF9F-C5A1-4E27-8C32-FC9030AF45A0"); }
        }
        public override GH_Exposure Exposure => GH_Exposure.quinary;
        #endregion
    }
}
