/*
 * Meshes each incoming Brep with one shared set of meshing parameters and merges the pieces of
 * each Brep into a single mesh. It then optionally flips and triangulates that mesh. The output
 * holds one mesh per non-null Brep that meshed successfully.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace NorriNex
{
    public class BrepToMesh : GH_Component
    {
        public BrepToMesh()
          : base("Brep to Mesh", "B2M",
              "Converts a list of Breps to meshes with specific meshing parameters.",
              "Wizard", "D | Utils")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddBrepParameter("Breps", "B", "A list of Breps to mesh.", GH_ParamAccess.list);
            pManager.AddNumberParameter("Edge Length", "d", "The desired maximum and minimum edge length for the mesh.", GH_ParamAccess.item, 1);
            pManager.AddIntegerParameter("Max Count", "M", "Maximum number of quads in the initial grid per face.", GH_ParamAccess.item, 1000);
            pManager.AddBooleanParameter("Stitch Seams", "S", "Edges of adjacent faces are matched up if True.", GH_ParamAccess.item, true);
            pManager.AddBooleanParameter("Flip Normals", "F", "If true, the mesh normals will be flipped.", GH_ParamAccess.item, false);
            pManager.AddBooleanParameter("Triangulate", "T", "If true, convert quads faces to triangles", GH_ParamAccess.item, false);
        }
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Meshes", "M", "The resulting meshes.", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {

            List<Brep> breps = new List<Brep>();
            double edgeLength = 1.0;
            int maxCount = 1000;
            bool stitchSeams = true;
            bool flipNormals = false;
            bool triangulate = false;

            if (!DA.GetDataList(0, breps)) return;
            if (!DA.GetData(1, ref edgeLength)) return;
            // Only the Breps, edge length and max count are required; the three toggles keep their
            // defaults when no data arrives.
            if (!DA.GetData(2, ref maxCount)) return;

            DA.GetData(3, ref stitchSeams);
            DA.GetData(4, ref flipNormals);
            DA.GetData(5, ref triangulate);

            // Setting minimum and maximum edge length to the same value asks the mesher for edges
            // near that one length. JaggedSeams is the inverse of the Stitch Seams toggle.
            MeshingParameters meshingParams = new MeshingParameters
            {
                JaggedSeams = !stitchSeams,
                GridMinCount = 16,
                GridMaxCount = maxCount,
                GridAspectRatio = 20.0,
                MinimumEdgeLength = edgeLength,
                MaximumEdgeLength = edgeLength,
                SimplePlanes = false,
                RefineGrid = true,
                GridAngle = 20,
                RefineAngle = 20
            };

            List<Mesh> meshes = new List<Mesh>();

            foreach (var brep in breps)
            {
                // Null Breps and Breps that fail to mesh are skipped, so the output can be shorter
                // than the input and indices no longer line up.
                if (brep != null)
                {
                    Mesh[] segments = Mesh.CreateFromBrep(brep, meshingParams);
                    if (segments == null) continue;
                    Mesh mergedMesh = new Mesh();

                    foreach (var segment in segments)
                    {
                        mergedMesh.Append(segment);
                        // Runs on the whole merged mesh after every append, so earlier faces are
                        // revisited on each pass. It uses an angle tolerance of 0.034907 radians
                        // (about two degrees) and a ratio of 0.875.
                        mergedMesh.Faces.ConvertTrianglesToQuads(0.034907, 0.875); // Merge triangles into quads
                    }

                    if (flipNormals)
                    {
                        // Flips vertex normals, face normals and face orientation together.
                        mergedMesh.Flip(true, true, true); // Flip the internal mesh normals
                    }

                    if (triangulate)
                    {
                        // Runs after the quad merge, so with Triangulate on, the quads produced
                        // above are split back into triangles.
                        mergedMesh.Faces.ConvertQuadsToTriangles(); // Convert quads to triangles
                    }

                    meshes.Add(mergedMesh);
                }
            }

            DA.SetDataList(0, meshes);
        }

        public override Guid ComponentGuid => new Guid("1EA5869C-60B3-4A04-883E-F2B30AE19808");

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override System.Drawing.Bitmap Icon => Properties.Resources.btom;
    }
}
