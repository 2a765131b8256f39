/*
 * Takes an optional list of group names and parses it into groupNames. It keeps three persisted
 * toggles: pin, lock group and lock children. SolveInstance only parses the names and sets
 * isright; it does not change any document object. The parsed names and the toggles are exposed as
 * public fields for LockGroupComponentAttributes to use.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace NorriNex
{
    public class LockGroupComponent : GH_Component
    {


        /// <summary>
        /// Pin toggle, flipped by the "Pin" menu item and saved under PinLockPosition.
        /// </summary>
        public bool lockunlock;
        /// <summary>
        /// Last parsed names. When a solve receives no names, isright turns false but this keeps
        /// its previous value.
        /// </summary>
        public List<string> groupNames;

        /// <summary>
        /// True only when the latest solve received at least one name.
        /// </summary>
        public bool isright;



        public bool groupSelection = false;
        public bool childrenSelection = false;
        public bool menuenabled = false;



        public LockGroupComponent()
          : base(name: "Lock Groups Position", nickname: "LockGrp", description: "Lock position of a list of Groups and their Children (optional)", category: "Wizard", subCategory: "A | Legacy")
        {
        }



        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            Menu_AppendSeparator(menu);
            // Each check mark mirrors its field, and clicking flips that field and expires the
            // solution.
            Menu_AppendItem(menu, "Pin", LockUnlock, true, lockunlock);
            Menu_AppendItem(menu, "Lock Group", LockPositionGrps, true, groupSelection);
            Menu_AppendItem(menu, "Lock Children", LockPositionGrpsChilds, true, childrenSelection);

        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Groups", "", "Groups Names", GH_ParamAccess.list);
            // Optional, so the component still solves with nothing connected; isright then becomes
            // false.
            pManager[0].Optional = true;
            pManager[0].MutableNickName = false;
        }


        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {



            List<string> grplist = new List<string>();
            GH_Document doc = Grasshopper.Instances.ActiveCanvas.Document;
         
           

            // GetDataList returns false when no data could be collected, and an empty list is
            // treated the same way.
            if (DA.GetDataList(0, grplist) && grplist.Count > 0)
            {
                // A single string containing newlines is treated as multi-line text. For example,
                // "A\r\nB\n\nC" splits on both \r and \n, and removing empty entries yields
                // ["A","B","C"].
                if (grplist.Count == 1 && grplist[0].Contains('\n'))
                {
                    groupNames = grplist[0].Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                }
                else
                {
                     // groupNames refers to the same list object that this solve created; each
                     // solve builds a new one.
                     groupNames= grplist;
                }
               
                isright = true;

            }
            else
            {
                isright = false;
            }
        }
        public override bool IconCapableUI => false;
        public override Guid ComponentGuid
        {
            get { return new Guid("32B55181-7635-4B37-8BA9-AF499BC4EC75"); }
        }

        public override GH_Exposure Exposure => GH_Exposure.quinary;

        protected override System.Drawing.Bitmap Icon => Properties.Resources.groups;

        public override void CreateAttributes()
        {
            m_attributes = new LockGroupComponentAttributes(this);
        }


        public void LockPositionGrps(object sender, EventArgs e)
        {
            groupSelection = !groupSelection;
            ExpireSolution(true);
        }

        public void LockPositionGrpsChilds(object sender, EventArgs e)
        {
            childrenSelection = !childrenSelection;
            ExpireSolution(true);
        }



        public void LockUnlock(object sender, EventArgs e)
        {
            lockunlock = !lockunlock;
            ExpireSolution(true);
        }




        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // Keys are read only if present, so older files keep the current field values.
            if (reader.ItemExists("EnableLockPositionGrps")) groupSelection = reader.GetBoolean("EnableLockPositionGrps");
            if (reader.ItemExists("EnableLockPositionChilds")) childrenSelection = reader.GetBoolean("EnableLockPositionChilds");
            if (reader.ItemExists("PinLockPosition")) lockunlock = reader.GetBoolean("PinLockPosition");
            return base.Read(reader);
        }

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            // These key names differ from LockGroup's, so the two components' saved states stay
            // separate.
            writer.SetBoolean("EnableLockPositionGrps", groupSelection);
            writer.SetBoolean("EnableLockPositionChilds", childrenSelection);
            writer.SetBoolean("PinLockPosition", lockunlock);
            return base.Write(writer);
        }





    }
}
