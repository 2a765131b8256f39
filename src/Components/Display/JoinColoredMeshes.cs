/*
 * Gathers mesh objects from the active Rhino document by ID, paints each mesh in its object's
 * color and appends them all into one mesh that the component outputs. SolveInstance reads the ID
 * list and the weld flag, then passes them to JoinMeshes, which builds the result; no state is
 * kept between solves.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace NorriNex
{
    //Joins the meshes of document objects into one mesh, coloring each
    //by its object color; welds each mesh first if needed (weld=true).
    public class JoinColoredMeshes : GH_Component
    {
        public JoinColoredMeshes()
          : base("Join Colored Meshes", "JoinClrMesh",
              "",
              "Display", "Wizard")
        {

        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_Guid(), "Meshes IDs", "", "List of Guids", GH_ParamAccess.list);
            pManager.AddBooleanParameter("Weld", "", "Weld resulting meshes", GH_ParamAccess.item, false);
            // Only the ID list is optional; Weld falls back to its default of false.
            pManager[0].Optional = true;

        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Mesh", "", "Resulting Mesh", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Guid> meshIds = new List<Guid>();
            bool weld = false;
           
            // If either input can't be read, the solve stops here and the output stays empty.
            if (!DA.GetDataList(0, meshIds)) return;
            if (!DA.GetData(1, ref weld)) return;

            DA.SetData(0, JoinMeshes(meshIds, weld));
        }

        Mesh JoinMeshes(List<Guid> meshIds, bool weld)
        {
            RhinoDoc doc = RhinoDoc.ActiveDoc;
            List<Mesh> meshes = new List<Mesh>();
            List<Color> clrs = new List<Color>();

            // IDs not found in the document and objects whose geometry isn't a mesh are skipped,
            // so meshes and clrs stay index-aligned.
            foreach (Guid id in meshIds)
            {
                RhinoObject obj = doc.Objects.FindId(id);
                if (obj != null)
                {
                    Mesh mesh = obj.Geometry as Mesh;
                    if (mesh == null) continue;
                    meshes.Add(mesh);
                    clrs.Add(obj.Attributes.ObjectColor);
                }
            }

            Mesh joinedMesh = new Mesh();
            for(int i = 0; i < meshes.Count; i++)
            {
                meshes[i].VertexColors.CreateMonotoneMesh(clrs[i]);
                // An angle of 0 gives every face its own vertices, so a color set on one face
                // can't blend into its neighbours; a strip of two quads with 6 shared vertices
                // becomes 8.
                meshes[i].Unweld(0, false);
                for (int j = 0; j < meshes[i].Faces.Count; j++)
                {
                    meshes[i].VertexColors.SetColor(meshes[i].Faces[j], clrs[i]);
                    if (weld)
                    {
                        // Math.PI as the angle tolerance lets every shared edge weld again.
                        meshes[i].Weld(Math.PI);
                    }
                }

                // With no usable IDs, nothing is appended and an empty mesh is returned.
                joinedMesh.Append(meshes[i]);

            }

            return joinedMesh;
        }
        public override Guid ComponentGuid
        {
            // This GUID identifies the component in saved definitions, so it must stay fixed.
            get { return new Guid("97A4D283-B9B0-45DD-B6A4-E878EF1CCA46"); }
        }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.octonary; }
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.meshclr;
        public override void CreateAttributes()
        {
            m_attributes = new AttributesCustomGorComp(this);
        }
    }
}
