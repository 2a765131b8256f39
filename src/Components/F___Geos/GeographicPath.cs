/*
 * Takes a start and an end coordinate in degrees and returns two values. The distance between them
 * comes from GeoCoordinate.GetDistanceTo, converted to kilometers. The initial compass bearing
 * from start to end comes from the spherical formula in GetBearing.
 */
using System;
using Grasshopper.Kernel;
using System.Device.Location;

namespace NorriNex
{
    public class Component_GeographicPath : GH_Component
    {
        public Component_GeographicPath()
          : base("Geographic Path", "GeoPath", 
              "Calculates the true distance and initial bearing between two geographic coordinates.", 
              "Wizard", "F | Geos")
        {
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("12155D1D-4C43-4724-9F30-6C1492F53A2A"); }
        }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.secondary; }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return Properties.Resources.geopath; }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("Start Latitude", "LatA", "Latitude of the starting point in degrees.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Start Longitude", "LonA", "Longitude of the starting point in degrees.", GH_ParamAccess.item);
            pManager.AddNumberParameter("End Latitude", "LatB", "Latitude of the ending point in degrees.", GH_ParamAccess.item);
            pManager.AddNumberParameter("End Longitude", "LonB", "Longitude of the ending point in degrees.", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddNumberParameter("Distance", "D", "The great-circle distance between the two points in kilometers.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Bearing", "B", "The initial bearing from the start point to the end point in degrees from True North.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            double startLat = 0;
            double startLon = 0;
            double endLat = 0;
            double endLon = 0;

            if (!DA.GetData(0, ref startLat)) return;
            if (!DA.GetData(1, ref startLon)) return;
            if (!DA.GetData(2, ref endLat)) return;
            if (!DA.GetData(3, ref endLon)) return;

            // GeoCoordinate throws for a latitude outside -90..90 or a longitude outside
            // -180..180, and that exception is not caught here.
            var startPoint = new GeoCoordinate(startLat, startLon);
            var endPoint = new GeoCoordinate(endLat, endLon);

            // Calculate the great circle distance, returns meters
            double distanceInMeters = startPoint.GetDistanceTo(endPoint);
            
            // Calculate the initial bearing
            double bearing = GetBearing(startPoint, endPoint);

            // GetDistanceTo returns meters, so dividing by 1000 gives kilometers; for example,
            // 12,345 m becomes 12.345 km.
            DA.SetData("Distance", distanceInMeters / 1000.0);
            DA.SetData("Bearing", bearing);
        }

        // Helper method to calculate the initial bearing
        public static double GetBearing(GeoCoordinate start, GeoCoordinate end)
        {
            // Math trig functions take radians, so each degree value is first multiplied by
            // pi/180.
            var lat1 = start.Latitude * Math.PI / 180.0;
            var lon1 = start.Longitude * Math.PI / 180.0;
            var lat2 = end.Latitude * Math.PI / 180.0;
            var lon2 = end.Longitude * Math.PI / 180.0;

            var dLon = lon2 - lon1;
            // y and x are the east and north components of the direction at the start point, and
            // Atan2 of them gives the angle clockwise from north in -pi..pi.
            var y = Math.Sin(dLon) * Math.Cos(lat2);
            var x = Math.Cos(lat1) * Math.Sin(lat2) - Math.Sin(lat1) * Math.Cos(lat2) * Math.Cos(dLon);
            // Example from (0, 0) to (0, 1): dLon ≈ 0.01745, y ≈ 0.01745 and x = 0, so Atan2
            // returns pi/2, which is 90°, due east. Identical points give Atan2(0, 0) = 0, which
            // reads as north.
            var bearing = Math.Atan2(y, x);

            // Convert to degrees and normalize to 0-360
            var bearingDegrees = (bearing * 180.0 / Math.PI + 360.0) % 360.0;
            // The result lies in [0, 360): an Atan2 result of -90° becomes 270 after adding 360,
            // while 90° becomes 450 % 360 = 90.
            return bearingDegrees;
        }
    }
}
