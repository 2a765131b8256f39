/*
 * Grasshopper component that converts lists of WGS 84 latitudes and longitudes into planar UTM
 * easting/northing points. SolveInstance validates the two lists, then picks one UTM zone and
 * hemisphere from the first point. It builds a WKT projection definition for them with
 * CreateUtmWkt and passes every point through the single transform that GeoUtils.FromWgs84
 * returns.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace NorriNex
{
    public class ProjectGeographicPoints : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the ProjectGeographicPoints class.
        /// </summary>
        public ProjectGeographicPoints()
          : base("Project to UTM Coordinates", "GeoToUTM",
              "Projects geographic points (Lat/Lon) to their absolute global UTM coordinates. This is for GIS workflows and results in large coordinate values.",
              "Wizard", "F | Geos")
        {
        }

        /// <summary>
        /// Grasshopper identifies the component in saved definitions by this GUID, so it must stay
        /// fixed.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("DE6AC39A-A515-4319-A7AB-2FC7150C97D7"); }
        }

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override Bitmap Icon => Properties.Resources.projectgeopt;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("Latitudes", "Lat", "A list of latitudes to project.", GH_ParamAccess.list);
            pManager.AddNumberParameter("Longitudes", "Lon", "A list of longitudes to project.", GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddPointParameter("Model Points", "M", "The projected points in their true global UTM coordinate system.", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<double> lats = new List<double>();
            List<double> lons = new List<double>();
            if (!DA.GetDataList(0, lats)) return;
            if (!DA.GetDataList(1, lons)) return;
            // Mismatched counts are an error. Two empty lists pass this check and then return with
            // no output and no message.
            if (lats.Count != lons.Count)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Latitude and longitude lists must have the same number of points.");
                return;
            }
            if (lats.Count == 0) return;

            // All points go to the UTM zone and hemisphere of the first point
            int zone = GeoUtils.UtmZone(lons[0]);
            // A latitude of exactly 0 counts as the northern hemisphere.
            bool north = lats[0] >= 0;
            var transform = GeoUtils.FromWgs84(CreateUtmWkt(zone, north));

            List<Point3d> points = new List<Point3d>();
            for (int i = 0; i < lats.Count; i++)
            {
                // The transform takes longitude first, then latitude; the resulting x and y become
                // a point at z = 0.
                double[] xy = transform.Transform(new[] { lons[i], lats[i] });
                points.Add(new Point3d(xy[0], xy[1], 0));
            }
            Message = $"UTM {zone}{(north ? "N" : "S")}";
            DA.SetDataList(0, points);
        }

        // A private helper method to construct the WKT string for the target UTM zone.
        private string CreateUtmWkt(int zone, bool north)
        {
            string hemisphere = north ? "N" : "S";
            // EPSG codes for WGS 84 UTM are 326 (north) or 327 (south) followed by the zone padded
            // to two digits, so zone 33 north gives 32633.
            string epsgCode = (north ? "326" : "327") + zone.ToString("D2");
            // The central meridian is zone * 6 - 183, so zone 33 gives 15 degrees. Southern zones
            // add a false northing of 10,000,000 m so northings stay positive.
            return string.Format(
                "PROJCS[\"WGS 84 / UTM zone {0}{1}\", " +
                "GEOGCS[\"WGS 84\", DATUM[\"WGS_1984\", SPHEROID[\"WGS 84\",6378137,298.257223563]], PRIMEM[\"Greenwich\",0], UNIT[\"degree\",0.01745329251994328]], " +
                "PROJECTION[\"Transverse_Mercator\"], PARAMETER[\"latitude_of_origin\",0], " +
                "PARAMETER[\"central_meridian\",{2}], " +
                "PARAMETER[\"scale_factor\",0.9996], PARAMETER[\"false_easting\",500000], " +
                "PARAMETER[\"false_northing\",{3}], " +
                "UNIT[\"metre\",1], AUTHORITY[\"EPSG\",\"{4}\"]]",
                zone, hemisphere, (zone * 6) - 183, (north ? 0 : 10000000), epsgCode
            );
        }
    }
}
