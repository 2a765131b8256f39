/*
 * Draws a list of point clouds in the Rhino viewports at a chosen point size, and can add them to
 * the active Rhino document from the component's context menu. SolveInstance copies the non-null
 * input clouds into pclouds, records the point size and recomputes bb. DrawViewportWires and
 * ClippingBox read those fields on every redraw, and BakePointClouds reads the same list when the
 * menu item is clicked. The component has no outputs, so the fields set by the last solve are its
 * whole result.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace NorriNex
{
    public class CloudPreview : GH_Component
    {
        /// <summary>
        /// Holds the union of all cloud boxes plus 5 units on each side. It is returned as
        /// ClippingBox so the viewport's clipping planes keep every drawn point visible.
        /// </summary>
        BoundingBox bb;
        /// <summary>
        /// Holds references to the input clouds from the last solve; drawing and baking both use
        /// this list.
        /// </summary>
        List<PointCloud> pclouds = new List<PointCloud>();
        float size = 2.0f;

        public CloudPreview() : base("PointCloud Preview", "PCPreview", "PCPreview", "Wizard", "B | Extra") { }

        public override GH_Exposure Exposure => GH_Exposure.quinary;

        public override bool IsPreviewCapable => true;

        public override bool IsBakeCapable => true;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new GH_PointCloudParam(), "PointCloud", "", "Input PointCloud", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Size", "", "Size of Point", GH_ParamAccess.item, 2);
            pManager[0].Optional = true;
            pManager[1].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Safely attempt to retrieve input data
            try
            {
                List<GH_PointCloud> inputCloud = new List<GH_PointCloud>();
                DA.GetDataList(0, inputCloud);

                // Starts at 2 to match the input default; GetData leaves it unchanged if no value
                // can be read.
                int input2 = 2;
                DA.GetData(1, ref input2);
                // The integer is widened to float (3 becomes 3.0f) and becomes the point size
                // passed to DrawPointCloud.
                size = input2;

                // Safely clear and repopulate point cloud list
                pclouds.Clear();
                foreach (GH_PointCloud g in inputCloud)
                {
                    // Null items, and wrappers with no cloud, are skipped so that pclouds holds
                    // only real clouds.
                    if (g?.Value != null)
                    {
                        pclouds.Add(g.Value);
                    }
                }

                // Recalculate bounding box
                bb = BoundingBox.Empty;
                foreach (var pc in pclouds)
                {
                    bb.Union(pc.GetBoundingBox(false));
                }
                bb.Inflate(5.0d);
            }
            catch (Exception)
            {
            }
        }

        public override Guid ComponentGuid => new Guid("EB31E32A-5000-4D17-871A-0412CEB1FD75");
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                using (var s = new MemoryStream(NorriNex.Properties.Resources.pcloud))
                {
                    return new System.Drawing.Bitmap(s);
                }
            }
        }
        public override BoundingBox ClippingBox => bb;

        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            foreach (var pc in pclouds)
            {
                // Null or empty clouds are skipped because they have nothing to draw.
                if (pc != null && pc.Count > 0)
                {
                    args.Display.DrawPointCloud(pc, size);
                }
            }
        }

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            // Add the default component menu items
            base.AppendAdditionalComponentMenuItems(menu);

            // Add a separator
            menu.Items.Add(new ToolStripSeparator());

            // Add a custom item
            var bakeItem = new ToolStripMenuItem("Send To Rhino");
            // The lambda reads pclouds at click time, so it bakes whatever the most recent solve
            // stored.
            bakeItem.Click += (sender, e) => BakePointClouds();
            menu.Items.Add(bakeItem);
        }

        private void BakePointClouds()
        {
            if (pclouds != null && pclouds.Count > 0)
            {
                // Get the Rhino document
                var doc = Rhino.RhinoDoc.ActiveDoc;
                if (doc != null)
                {
                    // Bake each point cloud
                    foreach (var pc in pclouds)
                    {
                        if (pc != null && pc.Count > 0)
                        {
                            // A returned Guid.Empty means Rhino did not add the object, so no
                            // success line is written. One line is printed for each cloud that is
                            // added.
                            Guid objId = doc.Objects.AddPointCloud(pc);

                            if (objId != Guid.Empty)
                            {
                                Rhino.RhinoApp.WriteLine("PointCloud baked successfully.");
                            }
                        }
                    }

                    // Redraw the Rhino viewport to show changes
                    doc.Views.Redraw();

                }
            }
        }

    }
}
