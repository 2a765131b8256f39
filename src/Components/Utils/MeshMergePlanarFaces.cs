/*
 * Takes a list of meshes and a join flag. It duplicates each valid mesh, cleans it by welding
 * identical vertices, culling unused ones, unifying normals and compacting, then merges coplanar
 * faces within the Rhino document's absolute tolerance. Null or invalid entries are skipped with a
 * warning. When join is true, the results are appended into one mesh and welded again; otherwise
 * the list is output as processed.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;

namespace NorriNex
{
   public class MeshMergePlanarFaces : GH_Component
    {
        public MeshMergePlanarFaces()
          : base("Mesh Merge Planar Faces", "MeshMergePlFaces",
                "Merges coplanar faces in meshes with option to join all meshes into one.",
                "Wizard", "D | Utils")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter("Meshes", "M", "A list of meshes to process.", GH_ParamAccess.list);
            pManager.AddBooleanParameter("Join Meshes", "J", "Join all processed meshes into a single mesh.", GH_ParamAccess.item, false);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Meshes", "M", "The resulting meshes with merged coplanar faces.", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Mesh> meshes = new List<Mesh>();
            bool join = false;

            // Returns with no output when the list cannot be read; the check below catches an
            // empty list.
            if (!DA.GetDataList(0, meshes)) return;
            if (meshes == null || meshes.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No meshes provided.");
                return;
            }

            DA.GetData(1, ref join);
            // Uses the active Rhino document's model tolerance and falls back to 0.01 when no
            // document is open.
            double weldingTolerance = RhinoDoc.ActiveDoc?.ModelAbsoluteTolerance ?? 0.01;

            List<Mesh> processedMeshes = new List<Mesh>();

            foreach (Mesh inputMesh in meshes)
            {
                if (inputMesh == null || !inputMesh.IsValid)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Invalid mesh encountered and skipped.");
                    continue;
                }

                // Works on a copy, so the input meshes passed in from upstream stay unchanged.
                Mesh mesh = inputMesh.DuplicateMesh(); // Avoid modifying original
                // Welds vertices at equal positions even when their normals or other data differ,
                // so that adjacent faces share vertex indices before merging.
                mesh.Vertices.CombineIdentical(true, true);
                mesh.Vertices.CullUnused();
                mesh.UnifyNormals();
                mesh.Compact();

                mesh.MergeAllCoplanarFaces(weldingTolerance);
                // Compacts again to drop items that merging left unused.
                mesh.Compact();
                processedMeshes.Add(mesh);
            }

            // If every input was skipped, processedMeshes is empty and the else branch outputs an
            // empty list even when join is true.
            if (join && processedMeshes.Count > 0)
            {
                Mesh joinedMesh = new Mesh();
                foreach (var m in processedMeshes)
                {
                    joinedMesh.Append(m);
                }
                // Append keeps each mesh's vertices separate, so shared positions along seams are
                // welded here.
                joinedMesh.Vertices.CombineIdentical(true, true);
                joinedMesh.Vertices.CullUnused();
                joinedMesh.Compact();
                DA.SetDataList(0, new List<Mesh> { joinedMesh });
            }
            else
            {
                DA.SetDataList(0, processedMeshes);
            }
        }

      
        public override Guid ComponentGuid => new Guid("1887313A-EC43-49F1-B568-F3EEE72AE9C0");
        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override System.Drawing.Bitmap Icon => Properties.Resources.merge_planar;
    }
}
