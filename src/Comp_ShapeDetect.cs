/*
 * Loads an image from a file path, finds blobs in it with Accord.Imaging, and outputs each blob as
 * a Rhino curve: a circle when the shape checker accepts it as one, otherwise a closed polyline
 * through its corners. SolveInstance copies the file into a bitmap kept in outputimage and may
 * show the file as a trace image in the Top viewport. It then calls one of two processing methods,
 * which append to the shared curves list before that list is output. Image y grows downward, so
 * every point has its y negated, and the trace image and picture frame are anchored at y =
 * -height, which puts pixel (x, y) at (x, -y). The settraceimage flag is shared by the menu
 * toggle, the trace helpers and serialization: ClearTraceImage acts only while it is false and
 * AddTraceImage only while it is true, so callers set it before calling them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using System.IO;
using Rhino;
using Rhino.Geometry;
using Accord.Imaging;
using Accord.Imaging.Filters;
using Accord;
using RectangleF = System.Drawing.RectangleF;
using Point = Accord.Point;
using Rectangle = System.Drawing.Rectangle;
using Accord.Math.Geometry;

namespace NorriNex
{
    public class ShapeDetectionComponent : GH_Component
    {
        /// <summary>
        /// Whether the source image is shown as a trace image in the Top viewport; saved with the
        /// document under the SetTraceImage key.
        /// </summary>
        private bool settraceimage = true;
        /// <summary>
        /// Filled by ProcessImageB or ProcessImageW and cleared at the start of each solution
        /// before being output.
        /// </summary>
        private List<Curve> curves = new List<Curve>();
        /// <summary>
        /// Copy of the last loaded image, owned by this component and disposed when replaced;
        /// SendToRhino saves it as a picture frame.
        /// </summary>
        private Bitmap outputimage = null;

        public ShapeDetectionComponent()
          : base("Shape Detection", "ShapeDetect",
            "Detect shapes in an input image",
            "Display", "Wizard")
        {
        }

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);

            GH_DocumentObject.Menu_AppendSeparator(menu);
            GH_DocumentObject.Menu_AppendItem(menu, "Send to Rhino", SendToRhino, true);
            // The checked state mirrors settraceimage.
            GH_DocumentObject.Menu_AppendItem(menu, "TraceImage", SetTraceImage, true, settraceimage);
        }

        public void SetTraceImage(object sender, EventArgs e)
        {
            // Re-solving applies the new state: SolveInstance's ClearTraceImage removes the trace
            // image when the flag is now false, and its AddTraceImage sets it when the flag is
            // true.
            settraceimage = !settraceimage;
            ExpireSolution(true);
        }

        public void SendToRhino(object sender, EventArgs e)
        {
            // Turning the flag off first is what lets ClearTraceImage act, so the picture frame
            // replaces the trace image; the flag stays off afterwards.
            settraceimage = false;
            ClearTraceImage();
            string path = Path.Combine(Path.GetTempPath(), string.Format("{0}.png", Guid.NewGuid()));
            var rhinoDoc = RhinoDoc.ActiveDoc;

            if (this.outputimage == null)
                return;

            this.outputimage.Save(path);


            // Anchoring at y = -height with a size of width by height units matches the negated
            // curve coordinates; for example, a 640×480 image spans x 0..640 and y -480..0.
            var origin = new Point3d(0, -this.outputimage.Height, 0);
            var plane = Plane.WorldXY;
            plane.Origin = origin;
            rhinoDoc.Objects.AddPictureFrame(plane, path, false, this.outputimage.Width, this.outputimage.Height, false, true);
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Image Path", "", "Path to the input image file", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Method", "", "Choose a method; True: Dark background, False: Light background", GH_ParamAccess.item, true);
            // Only the path is optional, so an unconnected path still reaches SolveInstance and is
            // handled there.
            pManager[0].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Shapes", "", "Detected shapes as curves", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string imagePath = string.Empty;
            bool method = true;

            // With no path, the trace image is cleared if it was on, and the flag is then set to
            // true in every case, so the next valid path shows a trace image even if the menu had
            // switched it off.
            if (!DA.GetData(0, ref imagePath) || string.IsNullOrEmpty(imagePath))
            {
                if (settraceimage)
                {
                    settraceimage = false;
                    ClearTraceImage();

                }
                settraceimage = true;
                return;
            }

            if (!DA.GetData(1, ref method))
                return;

            Bitmap bitmap;
            // Copying into a new Bitmap and disposing the one opened from the file releases the
            // GDI+ file lock and leaves a bitmap this component owns.
            using (Bitmap source = new Bitmap(imagePath))
                bitmap = new Bitmap(source);
            if (this.outputimage != null)
                this.outputimage.Dispose();
            this.outputimage = bitmap;

            curves.Clear();
            // Clear runs before Add: Clear acts only if the flag is false and Add only if it is
            // true, so exactly one of them acts.
            ClearTraceImage();
            AddTraceImage(imagePath, bitmap);
            // ProcessImageB changes bitmap's pixels in place, and bitmap is also outputimage, so
            // SendToRhino then saves the filtered version; ProcessImageW works on derived copies.
            if (method == true)
                ProcessImageB(bitmap);
            else ProcessImageW(bitmap);

            DA.SetDataList(0, curves);
        }

        /// <summary>
        /// Handles dark backgrounds: pixels whose three channels all lie in 0..64 are filled,
        /// because FillOutsideRange false applies the fill inside the range, and blobs are then
        /// counted on the filtered data.
        /// </summary>
        private void ProcessImageB(Bitmap bitmap)
        {
            // lock image
            BitmapData bitmapData = Accord.Imaging.Tools.LockBits(bitmap, ImageLockMode.ReadWrite);

            ColorFiltering filter = new ColorFiltering();
            filter.Red = new Accord.IntRange(0, 64);
            filter.Green = new Accord.IntRange(0, 64);
            filter.Blue = new Accord.IntRange(0, 64);
            filter.FillOutsideRange = false;
            filter.ApplyInPlace(bitmapData);

            BlobCounter blobCounter = new BlobCounter();
            // Blobs narrower or shorter than 5 pixels are dropped as noise.
            blobCounter.FilterBlobs = true;
            blobCounter.MinHeight = 5;
            blobCounter.MinWidth = 5;
            blobCounter.ProcessImage(bitmapData);
            Blob[] blobs = blobCounter.GetObjectsInformation();
            // The bits can be unlocked before the loop because edge points are read from the
            // counter's own label data.
            bitmap.UnlockBits(bitmapData);

            SimpleShapeChecker shapeChecker = new SimpleShapeChecker();

            for (int i = 0, n = blobs.Length; i < n; i++)
            {
                List<IntPoint> edgePoints = blobCounter.GetBlobsEdgePoints(blobs[i]);

                // The circle test runs first; the center's y is negated to flip image coordinates.
                if (shapeChecker.IsCircle(edgePoints, out Point center, out float radius))
                {
                    Point3d centerPoint = new Point3d(center.X, -center.Y, 0);
                    Circle circle = new Circle(centerPoint, radius);
                    curves.Add(circle.ToNurbsCurve());
                }
                else
                {
                    List<IntPoint> cornerPoints;
                    // Blobs that are not circles are never skipped: a checked quadrilateral uses
                    // its own corners, and any other shape is approximated by the corners
                    // FindQuadrilateralCorners picks, so triangles and irregular blobs also come
                    // out as closed polylines.
                    if (shapeChecker.IsQuadrilateral(edgePoints, out cornerPoints))
                    {
                        Point3d[] points = ToPointsArray(cornerPoints);
                        Polyline polyline = new Polyline(points);
                        // Repeating the first corner closes the polyline.
                        polyline.Add(polyline[0]);
                        PolylineCurve polylineCurve = polyline.ToPolylineCurve();
                        curves.Add(polylineCurve);
                    }
                    else
                    {
                        cornerPoints = PointsCloud.FindQuadrilateralCorners(edgePoints);
                        Point3d[] points = ToPointsArray(cornerPoints);
                        Polyline polyline = new Polyline(points);
                        polyline.Add(polyline[0]);
                        PolylineCurve polylineCurve = polyline.ToPolylineCurve();
                        curves.Add(polylineCurve);
                    }
                }
            }
        }

        /// <summary>
        /// Handles light backgrounds: the image is converted to gray with luminance weights,
        /// binarized with an Otsu threshold, and inverted so dark shapes become white objects for
        /// the BlobCounter; the blob and shape steps then match ProcessImageB.
        /// </summary>
        private void ProcessImageW(Bitmap bitmap)
        {
            Accord.Imaging.Filters.Grayscale grayScale = new Accord.Imaging.Filters.Grayscale(0.2125, 0.7154, 0.0721);
            Bitmap grayImage = grayScale.Apply(bitmap);
            OtsuThreshold otsu = new OtsuThreshold();
            Bitmap binarizedImage = otsu.Apply(grayImage);
            Invert invert = new Invert();
            invert.ApplyInPlace(binarizedImage);
            BitmapData bitmapData = binarizedImage.LockBits(new Rectangle(0, 0, binarizedImage.Width, binarizedImage.Height),
                                     ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            BlobCounter blobCounter = new BlobCounter();
            blobCounter.FilterBlobs = true;
            blobCounter.MinHeight = 5;
            blobCounter.MinWidth = 5;
            blobCounter.ProcessImage(bitmapData);
            Blob[] blobs = blobCounter.GetObjectsInformation();
            binarizedImage.UnlockBits(bitmapData);
            SimpleShapeChecker shapeChecker = new SimpleShapeChecker();

            for (int i = 0, n = blobs.Length; i < n; i++)
            {
                List<IntPoint> edgePoints = blobCounter.GetBlobsEdgePoints(blobs[i]);

                if (shapeChecker.IsCircle(edgePoints, out Point center, out float radius))
                {
                    Point3d centerPoint = new Point3d(center.X, -center.Y, 0);
                    Circle circle = new Circle(centerPoint, radius);
                    curves.Add(circle.ToNurbsCurve());
                }
                else
                {
                    List<IntPoint> cornerPoints;
                    if (shapeChecker.IsQuadrilateral(edgePoints, out cornerPoints))
                    {
                        Point3d[] points = ToPointsArray(cornerPoints);
                        Polyline polyline = new Polyline(points);
                        polyline.Add(polyline[0]);
                        PolylineCurve polylineCurve = polyline.ToPolylineCurve();
                        curves.Add(polylineCurve);
                    }
                    else
                    {
                        cornerPoints = PointsCloud.FindQuadrilateralCorners(edgePoints);
                        Point3d[] points = ToPointsArray(cornerPoints);
                        Polyline polyline = new Polyline(points);
                        polyline.Add(polyline[0]);
                        PolylineCurve polylineCurve = polyline.ToPolylineCurve();
                        curves.Add(polylineCurve);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the Top viewport's trace image to the file, sized in pixels and anchored like the
        /// picture frame; does nothing if there is no Top view or if the flag is false.
        /// </summary>
        private void AddTraceImage(string imagePath, Bitmap image)
        {
            var rhinoDoc = RhinoDoc.ActiveDoc;
            var view = rhinoDoc.Views.Find("Top", true);
            if (view == null)
                return;

            var origin = new Point3d(0, -image.Height, 0);
            var plane = Plane.WorldXY;
            plane.Origin = origin;

            if (settraceimage == true)
            {
                view.ActiveViewport.SetTraceImage(imagePath, plane, image.Width, image.Height, false, false);
                rhinoDoc.Views.Redraw();
            }
        }

        /// <summary>
        /// Removes the Top viewport's trace image only while settraceimage is false, so callers
        /// clear the flag first to force removal.
        /// </summary>
        private void ClearTraceImage()
        {
            var rhinoDoc = RhinoDoc.ActiveDoc;
            var view = rhinoDoc.Views.Find("Top", true);
            if (view == null)
                return;

            if (settraceimage == false)
            {
                view.ActiveViewport.ClearTraceImage();
                rhinoDoc.Views.Redraw();
            }
        }

        /// <summary>
        /// Converts pixel coordinates to points on the world XY plane by negating y; for example,
        /// pixel (10, 20) becomes (10, -20, 0).
        /// </summary>
        private Point3d[] ToPointsArray(List<IntPoint> points)
        {
            Point3d[] array = new Point3d[points.Count];

            for (int i = 0, n = points.Count; i < n; i++)
            {
                array[i] = new Point3d(points[i].X, -points[i].Y, 0);
            }
            return array;
        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return Properties.Resources.accoutl; }
        }

        public override Guid ComponentGuid
        {
            // Grasshopper uses this fixed identity to match saved instances to this component.
            get { return new Guid("6DAEF48F-3B11-4736-B6F3-80F7E4AA0F0F"); }
        }

        public override GH_Exposure Exposure => GH_Exposure.septenary;

        public override void CreateAttributes()
        {
            m_attributes = new AttributesCustomGorComp(this);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // Files without the key keep the default of true.
            if (reader.ItemExists("SetTraceImage"))
                settraceimage = reader.GetBoolean("SetTraceImage");
            return base.Read(reader);
        }

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            writer.SetBoolean("SetTraceImage", settraceimage);
            return base.Write(writer);
        }
    }
}
