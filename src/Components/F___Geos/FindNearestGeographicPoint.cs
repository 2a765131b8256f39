/*
 * Finds the point in two parallel latitude and longitude lists that lies closest to one search
 * coordinate. It does this with a linear scan that measures each candidate with
 * GeoCoordinate.GetDistanceTo. It outputs the winning coordinates, their list index and the
 * distance in meters, while mismatched lists give a warning and an empty cloud gives no output.
 */
using System;
using System.Collections.Generic;
using System.Device.Location;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace NorriNex
{
    public class Component_FindNearestGeographicPoint : GH_Component
    {
        public Component_FindNearestGeographicPoint()
          : base("Find Nearest Geographic Point", "FindNearestGeo",
              "Finds the closest point in a collection of geographic coordinates to a given search point.",
              "Wizard", "F | Geos")
        {
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("73CE5AB1-46F5-4D32-A107-FA6F2A676AAB"); }
        }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.secondary; }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return Properties.Resources.pnearest; }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("Search Latitude", "LatA", "Latitude of the point to search from.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Search Longitude", "LonA", "Longitude of the point to search from.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Cloud Latitudes", "LatsB", "A list of latitudes to search within.", GH_ParamAccess.list);
            pManager.AddNumberParameter("Cloud Longitudes", "LonsB", "A list of longitudes to search within.", GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddNumberParameter("Closest Latitude", "Lat", "Latitude of the closest point found.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Closest Longitude", "Lon", "Longitude of the closest point found.", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Index", "I", "The index of the closest point in the original cloud list.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Distance", "D", "The distance in meters to the closest point.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            double searchLat = 0;
            double searchLon = 0;
            List<double> cloudLats = new List<double>();
            List<double> cloudLons = new List<double>();

            if (!DA.GetData(0, ref searchLat)) return;
            if (!DA.GetData(1, ref searchLon)) return;
            if (!DA.GetDataList(2, cloudLats)) return;
            if (!DA.GetDataList(3, cloudLons)) return;

            // Latitudes and longitudes pair up by index, so lists of different lengths cannot be
            // paired, and the solve stops.
            if (cloudLats.Count != cloudLons.Count)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Cloud latitude and longitude lists must have the same number of points.");
                return;
            }
            if (cloudLats.Count == 0) return;

            // GeoCoordinate throws for a latitude outside -90..90 or a longitude outside
            // -180..180, and this method does not catch that.
            var searchPoint = new GeoCoordinate(searchLat, searchLon);
            
            // Starting at MaxValue lets the first measured point win the first comparison.
            double minDistance = double.MaxValue;
            int closestIndex = -1;

            for (int i = 0; i < cloudLats.Count; i++)
            {
                var cloudPoint = new GeoCoordinate(cloudLats[i], cloudLons[i]);
                double distance = searchPoint.GetDistanceTo(cloudPoint);

                // Strict less-than keeps the earliest index on ties: for distances 500, 200, 200
                // the result is index 1.
                if (distance < minDistance)
                {
                    minDistance = distance;
                    closestIndex = i;
                }
            }

            // Checks that the -1 starting index was replaced before any output is written.
            if (closestIndex != -1)
            {
                DA.SetData("Closest Latitude", cloudLats[closestIndex]);
                DA.SetData("Closest Longitude", cloudLons[closestIndex]);
                DA.SetData("Index", closestIndex);
                // Reported in meters as GetDistanceTo returns it, with no conversion to
                // kilometers.
                DA.SetData("Distance", minDistance);
            }
        }
    }
}
