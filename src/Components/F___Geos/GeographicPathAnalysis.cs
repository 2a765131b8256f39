/*
 * Turns ordered latitude and longitude lists into path vertices, then works on each consecutive
 * pair. For each pair it computes the segment length in kilometers and the initial bearing at the
 * segment start. The total distance is the sum of those segment lengths. Both lists must have the
 * same length and hold at least two points, or the solve stops with a message.
 */
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace NorriNex
{
    public class Component_GeographicPathAnalysis : GH_Component
    {
        public Component_GeographicPathAnalysis()
          : base("Geographic Path Analysis", "GeoPathAnalysis",
              "Calculates true ground distance and bearings for a path defined by a sequence of geographic coordinates.",
              "Wizard", "F | Geos")
        {
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("87CECC07-062A-44AF-864B-F9CF70196469"); }
        }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.secondary; }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return Properties.Resources.pathanaly; }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("Path Latitudes", "Lat", "An ordered list of latitudes for the path vertices.", GH_ParamAccess.list);
            pManager.AddNumberParameter("Path Longitudes", "Lon", "An ordered list of longitudes for the path vertices.", GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddNumberParameter("Segment Distances", "D", "The true ground distance for each segment of the path in kilometers.", GH_ParamAccess.list);
            pManager.AddNumberParameter("Segment Bearings", "B", "The direction of each segment in degrees from True North.", GH_ParamAccess.list);
            pManager.AddNumberParameter("Total Distance", "TD", "The total length of the path in kilometers.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<double> lats = new List<double>();
            List<double> lons = new List<double>();

            if (!DA.GetDataList(0, lats)) return;
            if (!DA.GetDataList(1, lons)) return;
            
            // Vertices pair latitudes and longitudes by index, so unequal lists cannot form a
            // path.
            if (lats.Count != lons.Count)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Latitude and Longitude lists must have the same number of points.");
                return;
            }
            // Fewer than two points form no segment, so the solve stops with a remark instead of
            // writing empty lists.
            if (lats.Count < 2)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "Path requires at least two points to calculate segments.");
                return;
            }

            // GeoCoordinate throws for out-of-range latitude or longitude, and nothing here
            // catches it.
            var geoPoints = new List<GeoCoordinate>();
            for (int i = 0; i < lats.Count; i++)
            {
                geoPoints.Add(new GeoCoordinate(lats[i], lons[i]));
            }

            var distances = new List<double>();
            var bearings = new List<double>();

            // Stops one short of the end because each step pairs vertex i with vertex i + 1, so 4
            // vertices give 3 segments.
            for (int i = 0; i < geoPoints.Count - 1; i++)
            {
                GeoCoordinate start = geoPoints[i];
                GeoCoordinate end = geoPoints[i + 1];
                
                // Distance in kilometers
                distances.Add(start.GetDistanceTo(end) / 1000.0);
                
                // Bearing in degrees
                bearings.Add(GetBearing(start, end));
            }
            
            // The distance and bearing lists stay index-aligned, each holding one entry per
            // segment.
            DA.SetDataList("Segment Distances", distances);
            DA.SetDataList("Segment Bearings", bearings);
            // Example: segments of 1.2, 0.8 and 2.0 km give a total of 4.0 km; all values are
            // already in kilometers.
            DA.SetData("Total Distance", distances.Sum());
        }

        // Helper method to calculate the initial bearing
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
            // This is the direction at the segment's start; along a long great-circle segment the
            // heading changes, so the value does not describe the whole segment.
            var bearing = Math.Atan2(y, x);

            // Adding 360 before % 360 maps Atan2's -180..180 range onto 0..360; for example, -45
            // becomes 315.
            var bearingDegrees = (bearing * 180.0 / Math.PI + 360.0) % 360.0;
            return bearingDegrees;
        }
    }
}
