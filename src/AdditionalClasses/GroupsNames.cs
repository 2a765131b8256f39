/*
 * Outputs the nicknames of all groups in the active canvas's document as a text list, and keeps
 * that list current without any inputs. Each solve hooks the canvas Click event, so every click
 * expires the component, and the next solution walks the document again through GrpNames.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices.ComTypes;
using System.Security.Authentication;
using Grasshopper.Kernel;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel.Attributes;
using Grasshopper.GUI;
using System.Windows.Forms;
using Grasshopper.Kernel.Special;
using Grasshopper;
using System.Security.Policy;
using NorriNex.Properties;
using System.Drawing;

namespace NorriNex
{
    public class GroupsNamesComp : GH_Component
    {
        public GroupsNamesComp()
          : base("Groups Names", "GrpsNames", "", "Wizard", "A | Legacy")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        { }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Groups", "", "", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var canvas = Grasshopper.Instances.ActiveCanvas;
            // Removing the handler before adding it keeps exactly one handler attached however
            // many times the component solves, so one click causes one expiry.
            canvas.Click -= ExpireSol;
            canvas.Click += ExpireSol;
            DA.SetDataList(0, GrpNames());
        }

        private void ExpireSol(object sender, EventArgs e)
        {
            ExpireSolution(true);
        }

        private List<string> GrpNames()
        {
            GH_Document GrasshopperDocument = Instances.ActiveCanvas.Document;
            List<string> names = new List<string>();

            // Names come out in document object order. Groups sharing a nickname each add their
            // own entry, and a document with no groups yields an empty list.
            foreach (IGH_DocumentObject obj in GrasshopperDocument.Objects)
            {
                if (obj.Name == "Group")
                {
                    GH_Group group = (GH_Group)obj;
                    names.Add(group.NickName);
                }
            }
            return names;
        }

        public override bool IconCapableUI { get { return false; } }
        public override Guid ComponentGuid
        {
            // This GUID identifies the component type in saved files, so changing it stops
            // existing definitions from finding this component.
            get { return new Guid("57DF5BDF-F324-44C1-902A-048EAC06A1A8"); }
        }
        public override GH_Exposure Exposure { get { return GH_Exposure.quinary; } }
        protected override System.Drawing.Bitmap Icon
        {
            get { return Resources.names; }
        }

        public override void CreateAttributes()
        {
            m_attributes = new AttributesCustomGorComp(this);
        }
    }
}
