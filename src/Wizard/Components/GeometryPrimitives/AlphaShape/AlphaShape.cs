/*
 * Grasshopper component that turns a point cloud and an alpha value into the border edges of an
 * alpha shape, output as line curves. Exact duplicate points are removed first, then a minimum
 * point count is checked. Only after that is the AlphaShape type asked for its border edges, and
 * any exception it throws becomes an error message on the component.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using Wizard;

namespace NorriNex
{
    public class AlphaShapeComponent : GH_Component
    {
        public AlphaShapeComponent()
          : base("Alpha Shape", "AlphaShape",
              "",
              "Wizard", "A | Legacy")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddPointParameter("Points", "", "", GH_ParamAccess.list);
            // Alpha defaults to 0.0 when nothing is connected.
            pManager.AddNumberParameter("Alpha", "", "", GH_ParamAccess.item, 0.0);
            // The points input is optional, so an unconnected input does not mark the component
            // with a missing-input error. GetDataList then returns false and the solve ends with
            // no output.
            pManager[0].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Shape", "", "", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Point3d> points = new List<Point3d>();
            double alpha = 0.0;

            if (!DA.GetDataList(0, points)) return;
            if (!DA.GetData(1, ref alpha)) return;

            // Remove duplicate points
            points = RemoveDuplicatePoints(points);

            // The count is checked after deduplication. For example, (0,0,0), (0,0,0), (1,0,0),
            // (0,1,0) gives only three unique points, so a warning is shown and nothing is output.
            if (points.Count < 4)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "At least 4 points are required for Alpha Shape generation.");
                return;
            }

            try
            {
                AlphaShape alphaShape = new AlphaShape(points, alpha);
                List<LineCurve> lines = new List<LineCurve>();
                // Each border edge is converted into a straight line curve from its A endpoint to
                // its B endpoint.
                foreach (var edge in alphaShape.BorderEdges)
                {
                    lines.Add(new LineCurve(edge.A, edge.B));
                }
                DA.SetDataList(0, lines);
            }
            catch (Exception ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Error generating Alpha Shape: " + ex.Message);
            }
        }

        /// <summary>
        /// Keeps the first occurrence of each point in input order. Equality is exact coordinate
        /// comparison, so points that differ by a tiny amount are both kept.
        /// </summary>
        private List<Point3d> RemoveDuplicatePoints(List<Point3d> points)
        {
            List<Point3d> uniquePoints = new List<Point3d>();
            HashSet<Point3d> seenPoints = new HashSet<Point3d>();

            foreach (Point3d point in points)
            {
                if (seenPoints.Add(point)) // HashSet automatically checks for duplicates
                {
                    uniquePoints.Add(point);
                }
            }

            return uniquePoints;
        }

        protected override Bitmap Icon => Properties.Resources.alphashape;
        public override GH_Exposure Exposure => GH_Exposure.septenary;
        public override Guid ComponentGuid => new Guid("D5525C22-58F8-4240-A142-8672AD246AD0");

        public override void CreateAttributes()
        {
            // Replaces the default canvas attributes with the custom attribute class.
            m_attributes = new AttributesCustomGorComp(this);
        }
    }
}
