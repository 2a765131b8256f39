using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Drawing;

namespace NorriNex
{
    /// <summary>
    /// Places each point by its distance and bearing from an origin geo-coordinate. The bearing is
    /// measured in the model from a chosen north vector, and the origin maps to 0,0,0.
    /// </summary>
    public class Component_ProjectGeographicPointsToModel : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the Component_ProjectGeographicPointsToModel class.
        /// </summary>
        public Component_ProjectGeographicPointsToModel()
          : base("Project to Model Plane", "GeoToModel",
              "Projects geographic points to a local, flat plane centered at the Rhino origin (0,0,0). This is ideal for architectural site modeling.",
              "Wizard", "F | Geos")
        {
        }

        public override Guid ComponentGuid
        {
            // Grasshopper identifies the component in saved definitions by this GUID, so it must
            // not change.
            get { return new Guid("89C1481C-3BEB-457D-B0A5-3990CFE2CB9A"); }
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override Bitmap Icon => Properties.Resources.geoloc;

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Optional origin point for full custom control
            pManager.AddNumberParameter("Origin Latitude", "LatO", "Optional: Latitude of the model's origin (0,0,0). If omitted, the first GIS point is used.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Origin Longitude", "LonO", "Optional: Longitude of the model's origin (0,0,0). If omitted, the first GIS point is used.", GH_ParamAccess.item);

            // Vector input for model orientation
            pManager.AddVectorParameter("Model North Vector", "N", "The vector in the model that represents True North.", GH_ParamAccess.item, Vector3d.YAxis);

            // SolveInstance reads inputs by index in this registration order: 0 LatO, 1 LonO, 2 N,
            // 3 LatsP, 4 LonsP, 5 S.
            pManager.AddNumberParameter("GIS Latitudes", "LatsP", "The list of latitudes to project.", GH_ParamAccess.list);
            pManager.AddNumberParameter("GIS Longitudes", "LonsP", "The list of longitudes to project.", GH_ParamAccess.list);

            pManager.AddNumberParameter("Scale", "S", "The scale factor to apply to the projected points.", GH_ParamAccess.item, 1.0);

            // Make the origin inputs optional
            pManager[0].Optional = true;
            // The origin counts as set only when both latitude and longitude are supplied;
            // otherwise the first GIS point is used.
            pManager[1].Optional = true;
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddPointParameter("Model Points", "P", "The projected points in model coordinates.", GH_ParamAccess.list);
            // Output the projected origin point
            pManager.AddPointParameter("Model Origin Point", "O", "The geographic origin point, projected to the model's origin (0,0,0).", GH_ParamAccess.item);
        }

        /// <summary>
        /// Core logic to project geographic points to a local model space.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // 1. Declare variables and load all data from Grasshopper
            double geoLatO = 0.0;
            double geoLonO = 0.0;
            Vector3d modelNorth = Vector3d.YAxis;
            List<double> geoLats = new List<double>();
            List<double> geoLons = new List<double>();
            double scale = 1.0;

            // Try to get optional origin. The fallback logic depends on this.
            bool originIsSet = DA.GetData(0, ref geoLatO) && DA.GetData(1, ref geoLonO);

            // A missing required input ends the solve with no output and no message.
            if (!DA.GetData(2, ref modelNorth)) return;
            if (!DA.GetDataList(3, geoLats)) return;
            if (!DA.GetDataList(4, geoLons)) return;
            if (!DA.GetData(5, ref scale)) return;
            // An empty point list ends quietly as well.
            if (geoLats.Count == 0) return;
            if (geoLats.Count != geoLons.Count)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "GIS latitude and longitude lists must have the same number of points.");
                return;
            }
            // A near-zero vector has no direction to unitize or rotate.
            if (modelNorth.Length < 1e-6) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Model North vector cannot be zero-length."); return; }
            if (scale <= 0) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Scale factor must be greater than zero."); return; }

            // 2. Define the origin geo-coordinate and determine final rotation angle
            GeoCoordinate originGeo;
            if (originIsSet)
            {
                // MODE 1: User provided a custom origin. Respect their choice completely.
                originGeo = new GeoCoordinate(geoLatO, geoLonO);
                this.Message = "Custom Origin";
            }
            else
            {
                // MODE 2: User did not provide an origin. Use the first GIS point as the default.
                originGeo = new GeoCoordinate(geoLats[0], geoLons[0]);
                this.Message = "Automatic Origin";
            }

            // The model's rotation is defined by the North Vector input.
            // A vector pointing up (Y-axis) has 0 rotation.
            modelNorth.Unitize();

            // 3. Project all points from Geographic Coordinates to Model Coordinates
            List<Point3d> modelPts = new List<Point3d>();
            for (int i = 0; i < geoLats.Count; i++)
            {
                GeoCoordinate targetGeo = new GeoCoordinate(geoLats[i], geoLons[i]);

                // a. Get true world distance (in meters) and absolute bearing from the origin
                double distance = originGeo.GetDistanceTo(targetGeo);
                // Degrees clockwise from true north, in [0, 360).
                double bearing = GetBearing(originGeo, targetGeo); // Absolute angle from Y-axis

                // b. Create the displacement vector in model space
                Vector3d displacement = modelNorth; // Start with the user's north vector
                // Rotate by the negative of the bearing to correctly orient the relative direction
                displacement.Rotate(RhinoMath.ToRadians(-bearing), Vector3d.ZAxis);

                // c. Scale this vector to match the true world distance
                displacement.Unitize();
                // Rotating by -bearing about Z turns the north vector clockwise, so with north =
                // +Y a bearing of 90 (east) lands on +X. Distance is in metres, so a point 100 m
                // east at scale 0.001 ends up at (0.1, 0, 0).
                displacement *= (distance * scale);

                // d. Add the final displacement to the model's origin point (0,0,0)
                modelPts.Add(Point3d.Origin + displacement);
            }

            // 4. Set the final outputs
            DA.SetDataList("Model Points", modelPts);
            // Always the world origin. In automatic mode the first point also lands here, since
            // its distance to itself is 0.
            DA.SetData("Model Origin Point", Point3d.Origin);
        }

        /// <summary>
        /// Initial great-circle bearing from start to end. Atan2 returns -180..180, and +360 then
        /// %360 maps that to [0, 360), so -90 becomes 270. Identical points give 0.
        /// </summary>
        public static double GetBearing(GeoCoordinate start, GeoCoordinate end)
        {
            // This method correctly calculates the absolute compass bearing between two geo-points.
            double lat1 = start.Latitude * Math.PI / 180;
            double lon1 = start.Longitude * Math.PI / 180;
            double lat2 = end.Latitude * Math.PI / 180;
            double lon2 = end.Longitude * Math.PI / 180;
            double dLon = lon2 - lon1;
            double y = Math.Sin(dLon) * Math.Cos(lat2);
            double x = Math.Cos(lat1) * Math.Sin(lat2) - Math.Sin(lat1) * Math.Cos(lat2) * Math.Cos(dLon);
            double brng = Math.Atan2(y, x);
            return (brng * 180 / Math.PI + 360) % 360; // Return in degrees
        }
    }
}
