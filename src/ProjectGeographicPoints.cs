using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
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

        // A private helper method to construct the WKT string for the target UTM zone.
        private string CreateUtmWkt(int zone, bool north)
        {
            string hemisphere = north ? "N" : "S";
            string epsgCode = (north ? "326" : "327") + zone.ToString("D2");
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
