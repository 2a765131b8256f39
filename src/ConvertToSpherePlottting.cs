/*
 * Grasshopper component that maps paired latitude/longitude lists, in degrees, onto a sphere of
 * the given radius centred at the origin, and outputs the points. SolveInstance also stores the
 * lists and the radius in fields. DrawViewportWires reads them to draw, for each pair, the
 * latitude circle in red and the longitude circle in blue. ClippingBox reports the sphere's bounds
 * so those circles are not clipped. A menu item toggles the circles and starts a new solve.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using Grasshopper.Kernel;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Geometry.Collections;

namespace NorriNex
{
    public class ConvertGeoToSphere : GH_Component
    {
        private List<Point3d> pinPoints;
        /// <summary>
        /// Set from the Radius input on each solve. The preview draws nothing while it is zero or
        /// negative.
        /// </summary>
        private double baseRadius = 5.0;

        private List<double> latValues;
        private List<double> lonValues;

        /// <summary>
        /// Empty until the first solve that gets past the list-length check.
        /// </summary>
        private BoundingBox _boundingBox = BoundingBox.Empty;

        private bool showCircles = true;
        private bool showPoints = true;

        public ConvertGeoToSphere()
          : base("Lat/Lon to Cartesian", "LatLonCart",
              "Converts geographic coordinates (Latitude/Longitude) to 3D Cartesian points (X,Y,Z) on a sphere.",
              "Wizard", "F | Geos")
        {
        }

        public override Guid ComponentGuid => new Guid("A42B0495-8FDD-47FB-861D-C07E82143B1C");

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override global::System.Drawing.Bitmap Icon => global::NorriNex.Properties.Resources.convertgeosph;

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            // The checkmark shows showCircles as it is when the menu opens.
            GH_DocumentObject.Menu_AppendItem(menu, "Show Lat/Lon Circles", ShowCircles, true, showCircles);
        }

        private void ShowCircles(Object sender, EventArgs e)
        {
            showCircles = !showCircles;
            ExpireSolution(true);
        }

        private void ShowPoints(Object sender, EventArgs e)
        {
            showPoints = !showPoints;
            ExpireSolution(true);
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("Latitudes", "Lat", "Latitude in degrees.", GH_ParamAccess.list);
            pManager.AddNumberParameter("Longitudes", "Lon", "Longitude in degrees.", GH_ParamAccess.list);
            // Points scale directly with this value, so they come out in whatever unit the radius
            // is given in.
            pManager.AddNumberParameter("Radius", "R", "The radius of the sphere.", GH_ParamAccess.item, 6371.0);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddPointParameter("Sphere Points", "P", "3D points on the sphere's surface.", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Input variables
            var latitudeList = new List<double>();
            var longitudeList = new List<double>();
            var realRadius = 0.0;

            // Extract inputs
            if (!DA.GetDataList(0, latitudeList)) return;
            if (!DA.GetDataList(1, longitudeList)) return;
            if (!DA.GetData(2, ref realRadius)) return;

            // Ensure latitude and longitude lists match
            if (latitudeList.Count != longitudeList.Count)
            {
                // On a mismatch the fields keep their values from the previous solve, so the
                // preview still shows the earlier circles.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Lat/Lon lists must match.");
                return;
            }

            // Clear previous data
            latValues = new List<double>();
            lonValues = new List<double>();
            pinPoints = new List<Point3d>();

            // Store the radius for preview
            baseRadius = realRadius;

            // The preview reads these same lists until the next solve replaces them.
            latValues = latitudeList;
            lonValues = longitudeList;

            // Bounding box of the sphere for display
            _boundingBox = new Sphere(Plane.WorldXY, baseRadius).BoundingBox;
            // Inflating by 0.5 on each side keeps circles that touch the sphere's extremes inside
            // the clipping box.
            _boundingBox.Inflate(0.5);

            // Generate 3D points for each Lat/Lon pair
            var generatedPoints = new List<Point3d>();
            for (int i = 0; i < latitudeList.Count; i++)
            {
                // For example, lat 0, lon 90 and R 6371 give (0, 6371, 0), and lat 90 gives (0, 0,
                // 6371) up to rounding. Z is the polar axis and longitude 0 lies on +X.
                var latitude = latitudeList[i] * Math.PI / 180; // Convert latitude to radians
                var longitude = longitudeList[i] * Math.PI / 180; // Convert longitude to radians

                // Spherical to Cartesian conversion
                var x = realRadius * Math.Cos(latitude) * Math.Cos(longitude);
                var y = realRadius * Math.Cos(latitude) * Math.Sin(longitude);
                var z = realRadius * Math.Sin(latitude);

                generatedPoints.Add(new Point3d(x, y, z));
            }

            // Assign generated points
            pinPoints = generatedPoints;

            // Set outputs
            DA.SetDataList("Sphere Points", generatedPoints);
        }

        /// <summary>
        /// Returns the circle of constant latitude and the meridian through lon, both built by
        /// Rhino's Sphere. Index 0 holds the latitude circle and index 1 the longitude circle.
        /// </summary>
        private List<Circle> GetLatLon(Sphere sphere, double lat, double lon)
        {
            var circle1 = sphere.LatitudeDegrees(lat);
            var circle2 = sphere.LongitudeDegrees(lon);

            return new List<Circle> { circle1, circle2 };
        }

        public override void DrawViewportMeshes(IGH_PreviewArgs args)
        {
        }

        /// <summary>
        /// The base method is not called, so this override draws only the circles and not the
        /// default preview of the output points.
        /// </summary>
        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            if (baseRadius <= 0 || latValues == null || lonValues == null) return;

            DisplayPipeline displayPipeline = args.Display;

            if (showCircles)
            {
                var sphere = new Sphere(Plane.WorldXY, baseRadius);
                // Indexing lonValues by the count of latValues depends on SolveInstance storing
                // only lists of equal length.
                for (int i = 0; i < latValues.Count; i++)
                {
                    var circle = GetLatLon(sphere, latValues[i], lonValues[i]);
                    if (circle != null)
                    {
                        displayPipeline.DrawCircle(circle[0], Color.Red, 1);
                        displayPipeline.DrawCircle(circle[1], Color.Blue, 1);
                    }
                }
            }
        }

        public override BoundingBox ClippingBox => _boundingBox;

        public override bool IsPreviewCapable => true;
    }
}
