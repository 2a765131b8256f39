/*
 * A component with no inputs or outputs that applies its settings to the other members of the
 * canvas group it belongs to. Each solve finds the first group on the active canvas that contains
 * this component and stores its id. It then schedules a callback that locks or hides the group's
 * other members for whichever flags are on. Context-menu handlers flip a flag, apply it at once to
 * those members and expire the solution, so the solve path then reapplies the stored flags. The
 * three flags are saved and restored with the document.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Rhino.Geometry;

namespace NorriNex
{
    public class LockGroup : GH_Component
    {
        /// <summary>
        /// Refreshed by every solve through GrpId and equal to Guid.Empty when no group holds this
        /// component. The toggle handlers use it too, so before any solve they act on Guid.Empty
        /// and change nothing.
        /// </summary>
        public Guid grp_guid;
        /// <summary>
        /// Toggled by the "Lock" menu item, which also shows it as its checked state. It is saved
        /// under "GrpLockPosition".
        /// </summary>
        public bool groupSelection = false;
        /// <summary>
        /// Unlike the lock flag, this and groupDisable are pushed onto the group's members, both by
        /// their handlers and after each solve.
        /// </summary>
        bool groupHide = false;
        bool groupDisable = false;
        public LockGroup()
          : base(name: "Lock Group", nickname: "LockGrp", description: "Lock position of the parent Group and its children", category: "Wizard", subCategory: "A | Legacy")
        {
        }

        



        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            Menu_AppendSeparator(menu);
            Menu_AppendItem(menu, "Lock", LockPositionGrp, true, groupSelection);
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
        }


        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Looked up again on every solve, so if the component is moved into another group, the
            // next solution acts on that group.
            grp_guid = GrpId(this.InstanceGuid);
            GH_Document doc = Grasshopper.Instances.ActiveCanvas.Document;
            if (grp_guid != Guid.Empty)
            {
                // The 10 ms scheduled callback changes the other objects after the current
                // solution rather than during it.
                doc.ScheduleSolution(10, _ => DisableHide(grp_guid, this.InstanceGuid, groupDisable, groupHide));
            }
        }



        public override bool IconCapableUI => false;
        public override Guid ComponentGuid
        {
            get { return new Guid("E05734B6-04F6-41D9-A536-CFF3B017F34A"); }
        }

        public override GH_Exposure Exposure => GH_Exposure.quinary;

        protected override System.Drawing.Bitmap Icon => Properties.Resources.group;

        public override void CreateAttributes()
        {
            m_attributes = new LockGroupAttributes(this);
        }

        public void LockPositionGrp(object sender, EventArgs e)
        {
            groupSelection = !groupSelection;
            ExpireSolution(true);
        }

        public void HideComps(object sender, EventArgs e)
        {
            groupHide = !groupHide;
            HideComps(grp_guid, InstanceGuid, groupHide);
            ExpireSolution(true);
        }

        public void DisableComps(object sender, EventArgs e)
        {
            groupDisable = !groupDisable;
            // Passes the new value whether true or false, so unchecking unlocks the members again.
            // The scheduled path in DisableHide only ever sets flags that are true.
            DisableComps(grp_guid, InstanceGuid, groupDisable);
            ExpireSolution(true);
        }


        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // Each key is read only if present, so a file without a key keeps the field's default
            // of false.
            if (reader.ItemExists("GrpLockPosition")) groupSelection = reader.GetBoolean("GrpLockPosition");
            if (reader.ItemExists("GrpHideComps")) groupHide = reader.GetBoolean("GrpHideComps");
            if (reader.ItemExists("GrpDisableComps")) groupDisable = reader.GetBoolean("GrpDisableComps");
            return base.Read(reader);
        }

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            writer.SetBoolean("GrpLockPosition", groupSelection);
            writer.SetBoolean("GrpHideComps", groupHide);
            writer.SetBoolean("GrpDisableComps", groupDisable);
            return base.Write(writer);
        }

        /// <summary>
        /// Walks doc.Objects in order and returns the first group whose members include
        /// componentId. Any other group holding the component is ignored, and any exception yields
        /// Guid.Empty.
        /// </summary>
        private Guid GrpId(Guid componentId)
        {
            GH_Document doc = Grasshopper.Instances.ActiveCanvas.Document;
            try
            {
                foreach (var srcObject in doc.Objects)
                {
                    if (srcObject is GH_Group group)
                    {
                        if (GroupContainsComponent(group, componentId))
                        {
                            return group.InstanceGuid;
                        }
                    }
                }
                return Guid.Empty;
            }
            catch
            {
                return Guid.Empty;
            }
        }


        /// <summary>
        /// Yields no objects when no group has the id, for example Guid.Empty, so the callers
        /// simply do nothing.
        /// </summary>
        private IEnumerable<IGH_DocumentObject> GrpObjs(Guid grpId)
        {
            GH_Document doc = Grasshopper.Instances.ActiveCanvas.Document;
            foreach (var srcObject in doc.Objects)
            {
                if (srcObject.Name == "Group")
                {
                    var group = (GH_Group)srcObject;
                    if (group.InstanceGuid == grpId)
                    {
                        return group.Objects();
                    }
                }
            }
            return Enumerable.Empty<IGH_DocumentObject>();
        }




        private bool GroupContainsComponent(GH_Group group, Guid componentId)
        {

            foreach (var obj in group.Objects())
            {
                if (obj.InstanceGuid == componentId)
                {
                    return true;
                }
            }
            return false;
        }



        /// <summary>
        /// A false flag is skipped instead of applied. For example, with disable=false and
        /// hidden=true, only HideComps runs and the members' Locked state is left as it is.
        /// </summary>
        private void DisableHide(Guid grpId, Guid compId, bool disable, bool hidden)
        {
            if (disable) DisableComps(grpId, compId, disable);
            if (hidden) HideComps(grpId, compId, hidden);
        }
        private void DisableComps(Guid grpId, Guid compId, bool disable)
        {
            foreach (var obj in GrpObjs(grpId))
            {
                // Skipping compId keeps this component from locking or hiding itself.
                if (obj != null && obj.InstanceGuid != compId)
                {
                    var activeObj = obj as IGH_ActiveObject;
                    // Objects that are not IGH_ActiveObject, such as groups or scribbles, are left
                    // untouched.
                    if (activeObj is IGH_ActiveObject active) active.Locked = disable;
                }
            }
        }


        private void HideComps(Guid grpId, Guid compId, bool hidden)
        {
            foreach (var obj in GrpObjs(grpId))
            {
                if (obj != null && obj.InstanceGuid != compId)
                {
                    // Only objects that implement IGH_PreviewObject have a preview that can be
                    // hidden; all other members are skipped.
                    if (obj is IGH_PreviewObject preview) preview.Hidden = hidden;
                }
            }
        }



        private void jk(GH_Document d) => DisableHide(grp_guid, this.InstanceGuid, groupDisable, groupHide);
    }

}
