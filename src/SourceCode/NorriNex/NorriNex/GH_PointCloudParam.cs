/*
 * Defines a Grasshopper parameter that carries GH_PointCloud values. Users can pick point clouds
 * from the Rhino document as persistent data, and the parameter previews and bakes them. The two
 * Prompt methods run when the user sets one or several values through the parameter's menu, and
 * each wraps every selected PointCloud in a new GH_PointCloud. The preview and bake members pass
 * the stored data, m_data, to the GH_Param preview helpers and to GH_BakeUtility.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Parameters;
using Rhino;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino.Input.Custom;
using Rhino.Input;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace NorriNex
{
    public class GH_PointCloudParam : GH_PersistentParam<GH_PointCloud>, IGH_PreviewObject, IGH_BakeAwareObject
    {
        /// <summary>
        /// Backs the Hidden property that IGH_PreviewObject requires; false means the parameter's
        /// preview is shown.
        /// </summary>
        private bool m_hidden;

        public GH_PointCloudParam()
            : base(new GH_InstanceDescription(
                "PointCloud", "PC",
                "Represents a collection of PointCloud's",
                "Params", "Geometry"))
        {
            m_hidden = false;
        }

        protected override GH_PointCloud InstantiateT()
        {
            return new GH_PointCloud();
        }

        public override void RemoveEffects()
        {
            base.RemoveEffects();
        }

        protected override GH_GetterResult Prompt_Singular(ref GH_PointCloud value)
        {
            GetObject gs = new GetObject();
            gs.SetCommandPrompt("Select a PointCloud");
            // ObjectType.PointSet is the Rhino filter that covers point cloud objects. The pattern
            // check below still rejects any geometry that is not a PointCloud.
            gs.GeometryFilter = ObjectType.PointSet;
            GetResult gr = gs.Get();
            if (gr == GetResult.Object)
            {
                ObjRef objref = gs.Object(0);
                if (objref.Geometry() is PointCloud bm)
                {
                    value = new GH_PointCloud(bm);
                    return GH_GetterResult.success;
                }
            }
            // Reached when the user cancels or picks geometry that is not a PointCloud; value is
            // left unchanged.
            return GH_GetterResult.cancel;
        }

        protected override GH_GetterResult Prompt_Plural(ref List<GH_PointCloud> values)
        {
            // A null list is replaced with a new one so selected clouds can always be appended.
            if (values == null) values = new List<GH_PointCloud>();
            GetObject gs = new GetObject();
            gs.SetCommandPrompt("Select multiple PointCloud's");
            gs.GeometryFilter = ObjectType.PointSet;
            // Objects selected before the prompt are accepted, and preselected objects that fail
            // the filter are ignored.
            gs.EnablePreSelect(true, true);
            // A minimum of 1 and a maximum of 0 ask for at least one object with no upper limit.
            gs.GetMultiple(1, 0);
            if (gs.CommandResult() == Rhino.Commands.Result.Success)
            {
                ObjRef[] refs = gs.Objects();
                if (refs != null && refs.Length > 0)
                {
                    foreach (ObjRef objref in refs)
                    {
                        if (objref.Geometry() is PointCloud bm)
                        {
                            values.Add(new GH_PointCloud(bm));
                        }
                    }
                    // Returns success once any objects were picked, even if none were point clouds
                    // and nothing was added.
                    return GH_GetterResult.success;
                }
            }
            return GH_GetterResult.cancel;
        }

        public override Guid ComponentGuid => new Guid("15AEB216-2AE0-491D-A415-A17B1AF1780C");
        public override GH_Exposure Exposure => GH_Exposure.octonary;
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                using (var s = new MemoryStream(NorriNex.Properties.Resources.pc_loud))
                {
                    return new System.Drawing.Bitmap(s);
                }
            }
        }


        public bool Hidden
        {
            get { return m_hidden; }
            set { m_hidden = value; }
        }

        public bool IsPreviewCapable => true;
        /// <summary>
        /// Computed from the stored data on every call, so it follows any change to m_data.
        /// </summary>
        public BoundingBox ClippingBox => Preview_ComputeClippingBox();
        public void DrawViewportMeshes(IGH_PreviewArgs args)
        {
            Preview_DrawMeshes(args);
        }

        public void DrawViewportWires(IGH_PreviewArgs args)
        {
            Preview_DrawWires(args);
        }

        /// <summary>
        /// Baking is offered only while the parameter holds at least one value.
        /// </summary>
        public bool IsBakeCapable => !m_data.IsEmpty;

        /// <summary>
        /// Forwards to the other overload with null attributes.
        /// </summary>
        public void BakeGeometry(RhinoDoc doc, List<Guid> obj_ids) => BakeGeometry(doc, null, obj_ids);

        public void BakeGeometry(RhinoDoc doc, ObjectAttributes att, List<Guid> obj_ids)
        {
            var pOnDoc = OnPingDocument();
            // The bake utility is bound to this parameter's owning Grasshopper document, which
            // OnPingDocument returns.
            var gbake = new Grasshopper.Kernel.GH_BakeUtility(pOnDoc);
            gbake.BakeObjects(m_data, att, doc);
            // The ids of the new Rhino objects are appended to the caller's list.
            obj_ids.AddRange(gbake.BakedIds);
        }
    }
}
