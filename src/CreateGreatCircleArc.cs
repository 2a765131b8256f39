/*
 * Builds a great-circle arc between two points, treating the sphere as centered at the world
 * origin with the start point's distance from the origin as its radius. The middle point is the
 * normalized average of A and B scaled to that radius, and a three-point arc passes through A,
 * that middle point and B. Identical points and antipodal points, whose average is zero, are
 * rejected before the arc is built.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper;
using Rhino;
using Rhino.Geometry;
using Rhino.Collections;
using GH_IO.Serialization;

namespace NorriNex
{
    public class CreateGreatCircleArc : GH_Component
    {
        public CreateGreatCircleArc()
          : base("Create Great Circle Arc", "GreatCircle",
              "Creates the shortest path (a great-circle arc) between two points on a sphere.",
              "Wizard", "F | Geos")
        {
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("C55F8765-E3F7-42C6-B7C7-071F66A7FA4B"); }
        }

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override Bitmap Icon => Properties.Resources.geoarc;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddPointParameter("Start Point", "A", "The 3D start point on the sphere.", GH_ParamAccess.item);
            pManager.AddPointParameter("End Point", "B", "The 3D end point on the sphere.", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Arc", "C", "The great-circle arc.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Point3d ptA = Point3d.Unset;
            Point3d ptB = Point3d.Unset;

            if (!DA.GetData(0, ref ptA)) return;
            if (!DA.GetData(1, ref ptB)) return;

            if (ptA.DistanceTo(ptB) < RhinoMath.ZeroTolerance)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Start and End points are identical.");
                return;
            }

            // Midpoint of the chord AB. It is zero only when B equals -A, where every great circle
            // through both points is equally short.
            Vector3d midVector = ((Vector3d)ptA + (Vector3d)ptB) * 0.5;
            if (midVector.Length < RhinoMath.ZeroTolerance)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Points are antipodal; a unique great-circle path cannot be determined.");
                return;
            }

            // Example: A=(1,0,0) and B=(0,1,0) give a radius of 1 and a chord midpoint of
            // (0.5,0.5,0), which unitizes to a middle point of about (0.707,0.707,0). If B lies at
            // another distance, the arc still passes through B, but its circle need not be
            // centered at the origin.
            double sphereRadius = ptA.DistanceTo(Point3d.Origin);
            midVector.Unitize();
            Point3d ptMid = Point3d.Origin + (midVector * sphereRadius);

            Arc arc = new Arc(ptA, ptMid, ptB);

            // A three-point arc is invalid when the points are collinear, so an error is reported
            // instead of returning geometry.
            if (arc.IsValid)
            {
                DA.SetData("Arc", new ArcCurve(arc));
            }
            else
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Could not create a valid arc. Points may be collinear with the origin.");
            }
        }
    }
}
