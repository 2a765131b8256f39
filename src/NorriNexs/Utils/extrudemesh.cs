using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Drawing;
using System.Linq;

namespace NorriNex
{
    /// <summary>
    /// Converts a closed curve to a mesh and offsets it, either as a surface or as a solid mesh.
    /// </summary>
    public class ExtrudeMesh : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the ExtrudeMesh component.
        /// </summary>
        public ExtrudeMesh()
          : base("Extrude Curve to Mesh",
                 "ExtrudeCrvMesh",
                 "Converts a closed curve to a mesh and creates an offset version. Can generate either a surface offset or a solid extrusion mesh.",
                 "Wizard", "D | Utils")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curve", "C", "A closed curve to convert to a base mesh for offset operation.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Height", "H", "The offset distance/height for the mesh extrusion.", GH_ParamAccess.item, 1.0);
            pManager.AddVectorParameter("Direction", "D", "The direction vector for the offset operation (defaults to Z-axis).", GH_ParamAccess.item, Vector3d.ZAxis);
            pManager.AddBooleanParameter("Solid", "S", "If True, creates a solid offset mesh; if False, creates a surface offset.", GH_ParamAccess.item, false);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "M", "The resulting offset mesh (surface or solid).", GH_ParamAccess.item);
        }

        /// <summary>
        /// This is the method that actually performs the calculation for each instance of the component.
        /// </summary>
        /// <param name="DA">The data access object used to retrieve input and set outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Declare variables to hold our input data.
            Curve curve = null;
            double height = 1.0;
            Vector3d direction = Vector3d.ZAxis;
            bool solid = false;

            // Retrieve input data from Grasshopper.
            if (!DA.GetData(0, ref curve) || !curve.IsClosed || !curve.IsValid) return;
            // If an input is empty, its default from RegisterInputParams is kept.
            DA.GetData(1, ref height);
            DA.GetData(2, ref direction);
            DA.GetData(3, ref solid);

            // Convert curve to polyline (with mesh-friendly tolerance)
            // Try to get polyline directly first, otherwise convert and get it
            Polyline polyline;
            if (!curve.TryGetPolyline(out polyline))
            {
                // This uses an angle tolerance of 0.1 radians and segments no longer than 1% of
                // the curve. For example, a 50-unit curve gives segments of at most 0.5.
                PolylineCurve polylineCurve = curve.ToPolyline(0, 0.1, 0, curve.GetLength() / 100);
                if (polylineCurve != null)
                {
                    polyline = polylineCurve.ToPolyline();
                }
                else
                {
                    return; // Can't convert to polyline
                }
            }

            // A closed polyline needs at least three points to enclose an area.
            if (polyline == null || !polyline.IsClosed || polyline.Count <= 2) return;

            // Create base mesh from the closed polyline.
            Mesh curveMesh = Mesh.CreateFromClosedPolyline(polyline);
            if (curveMesh == null || !curveMesh.IsValid)
            {
                return;
            }

            // Orient the mesh normals downward (negative Z direction)
            curveMesh.MergeAllCoplanarFaces(0.001);
            // Normals are recomputed because merging replaced the faces they were computed for.
            curveMesh.Normals.ComputeNormals();

            // Flip the mesh if the first vertex normal faces upward
            if (curveMesh.Normals.Count > 0 && curveMesh.Normals[0].Z > 0)
            {
                curveMesh.Flip(true, true, true); // Flip faces, vertex normals, and face normals
            }

            // Offset the mesh using the specified direction and parameters.
            Mesh offsetMesh = curveMesh.Offset(height, solid, direction);
            if (offsetMesh == null)
            {
                // Every early return leaves the output empty without any runtime message.
                return; // Skip if offset fails.
            }
            // Removes vertices no face references after merging and offsetting.
            offsetMesh.Compact();

            // Set the result as output data.
            DA.SetData(0, offsetMesh);
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => Properties.Resources.meshoffset;

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid => new Guid("979AE8EB-EF0A-49D4-96FC-BB456878F0EB");

        public override GH_Exposure Exposure => GH_Exposure.primary;
    }
}
