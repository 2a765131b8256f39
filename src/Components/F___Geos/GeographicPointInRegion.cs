/*
 * Tests whether a geographic point lies inside a polygon given as parallel latitude and longitude
 * lists. ToLocalPlane first projects every coordinate into a flat plane in meters, using each
 * one's distance and bearing from the first boundary vertex. A crossing-number test then counts
 * how many polygon edges a ray from the test point toward +X crosses. An odd count means the point
 * is inside.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using System.Device.Location;
using Rhino.Geometry; // Required for Point2d

namespace NorriNex
{
    public class Component_GeographicPointInRegion : GH_Component
    {
        public Component_GeographicPointInRegion()
          : base("Geographic Point in Region", "GeoFence",
              "Tests if a geographic point is inside a region defined by a boundary polyline (geo-fence).",
              "Wizard", "F | Geos")
        {
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("5D28C427-E1D5-4512-9764-F73115B3FAB0"); }
        }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.secondary; }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return Properties.Resources.pinreg; }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("Test Latitude", "LatP", "Latitude of the point to test.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Test Longitude", "LonP", "Longitude of the point to test.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Region Latitudes", "LatsR", "An ordered list of latitudes for the region boundary.", GH_ParamAccess.list);
            pManager.AddNumberParameter("Region Longitudes", "LonsR", "An ordered list of longitudes for the region boundary.", GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddBooleanParameter("Is Inside", "I", "True if the point is inside the region, false otherwise.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            double testLat = 0;
            double testLon = 0;
            var regionLats = new List<double>();
            var regionLons = new List<double>();

            if (!DA.GetData(0, ref testLat)) return;
            if (!DA.GetData(1, ref testLon)) return;
            if (!DA.GetDataList(2, regionLats)) return;
            if (!DA.GetDataList(3, regionLons)) return;

            // Boundary vertices pair latitudes and longitudes by index, so unequal lists cannot
            // describe a polygon.
            if (regionLats.Count != regionLons.Count)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Region latitude and longitude lists must have the same number of points.");
                return;
            }
            // Three vertices are the smallest polygon; the boundary is treated as closed, so the
            // first point need not be repeated at the end.
            if (regionLats.Count < 3)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "Region requires at least three points to form a closed boundary.");
                return;
            }

            // Use the first region point as the origin of our local 2D plane
            var regionOrigin = new GeoCoordinate(regionLats[0], regionLons[0]);
            
            // Convert the test point to our local 2D coordinate system
            Point2d point2d = ToLocalPlane(new GeoCoordinate(testLat, testLon), regionOrigin);

            // Convert all region vertices to their own 2D representation relative to the same origin
            var polygon2d = new List<Point2d>();
            // The first vertex is also the origin, so it maps to (0, 0), since its distance from
            // itself is zero.
            for (int i = 0; i < regionLats.Count; i++)
            {
                polygon2d.Add(ToLocalPlane(new GeoCoordinate(regionLats[i], regionLons[i]), regionOrigin));
            }

            // Perform the standard 2D "Point in Polygon" test
            bool isInside = false;
            // j trails i and starts at the last vertex, so the edges are (last, 0), (0, 1) and so
            // on, closing the polygon. The first test requires the edge to straddle the point's Y,
            // which also keeps the denominator nonzero. The second requires the crossing's X to
            // lie to the right of the point.
            for (int i = 0, j = polygon2d.Count - 1; i < polygon2d.Count; j = i++)
            {
                // Check for crossing edge
                if (((polygon2d[i].Y > point2d.Y) != (polygon2d[j].Y > point2d.Y)) &&
                    (point2d.X < (polygon2d[j].X - polygon2d[i].X) * (point2d.Y - polygon2d[i].Y) / (polygon2d[j].Y - polygon2d[i].Y) + polygon2d[i].X))
                {
                    // Each crossing flips the flag: a point inside a convex region crosses once,
                    // and a point outside crosses zero or two times.
                    isInside = !isInside;
                }
            }
            
            DA.SetData("Is Inside", isInside);
        }
        
        /// <summary>
        /// Maps a coordinate to meters east (X) and north (Y) of the origin by turning distance and
        /// bearing into a vector. For example, a point 1000 m away at bearing 90 becomes about
        /// (1000, 0), and one at bearing 180 becomes about (0, -1000). Distances and bearings from
        /// the origin are kept, but distances between other pairs of points are not.
        /// </summary>
        private Point2d ToLocalPlane(GeoCoordinate point, GeoCoordinate origin)
        {
            // Calculate distance from origin to the point (the "speed")
            double distance = origin.GetDistanceTo(point);
            
            // Calculate bearing from origin to the point (the "course")
            double bearing = GetBearing(origin, point);
            
            // Convert the speed/course vector to a 2D displacement vector
            // X is East-West
            double x = distance * Math.Sin(bearing * Math.PI / 180.0);
            // Y is North-South
            double y = distance * Math.Cos(bearing * Math.PI / 180.0);
            
            return new Point2d(x, y);
        }

        // This helper is identical to the one in GeographicPath.cs
        public static double GetBearing(GeoCoordinate start, GeoCoordinate end)
        {
            // Math trig functions take radians, so each degree value is multiplied by pi/180
            // first.
            var lat1 = start.Latitude * Math.PI / 180.0;
            var lon1 = start.Longitude * Math.PI / 180.0;
            var lat2 = end.Latitude * Math.PI / 180.0;
            var lon2 = end.Longitude * Math.PI / 180.0;

            var dLon = lon2 - lon1;
            var y = Math.Sin(dLon) * Math.Cos(lat2);
            var x = Math.Cos(lat1) * Math.Sin(lat2) - Math.Sin(lat1) * Math.Cos(lat2) * Math.Cos(dLon);
            var bearing = Math.Atan2(y, x);

            // Adding 360 before % 360 keeps the result in 0..360, so -90 becomes 270; ToLocalPlane
            // takes the sine and cosine of this value, so the shift does not change its result.
            var bearingDegrees = (bearing * 180.0 / Math.PI + 360.0) % 360.0;
            return bearingDegrees;
        }
    }
}
