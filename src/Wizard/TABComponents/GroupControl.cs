/*
 * Hides or shows, and disables or enables, the member objects of canvas groups chosen by nickname.
 * SolveInstance reads the names and two flags, then defers the work to a scheduled solution.
 * There, DisableHide gathers the members of matching groups through GrpObjs and sets their Hidden
 * and Locked flags. The component keeps the document it was added to for that scheduling, along
 * with a serialized pin flag that its custom attributes read while drawing. A second route selects
 * group members and clicks entries of the editor's main menu.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;
using System.Security.Authentication;
using Grasshopper.Kernel;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Special;
using Grasshopper;
using System.Windows.Forms;
using NorriNex.Properties;
using System.Drawing;

namespace NorriNex
{
    public class GroupControlComponent : GH_Component
    {
        /// <summary>
        /// Pin state, toggled from the context menu, saved with the file, and read by the
        /// attributes to keep the component unselected.
        /// </summary>
        public bool lockunlock = false;
        /// <summary>
        /// Set in AddedToDocument and used by SolveInstance to schedule the deferred update.
        /// </summary>
        private GH_Document doc = null;
        private bool prevHidden = false;
        private bool prevDisable = false;

        public GroupControlComponent()
          : base("Group Control", "GrpCtrl", "Disable/Enable & Hide/Show Children of list of Groups", "Wizard", "A | Legacy")
        {
        }

        // Add our custom Pin option to the context menu
        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);

            GH_DocumentObject.Menu_AppendSeparator(menu);

            // The item shows a check mark while pinned, and clicking it calls LockUnlock.
            var mnu_unlock = GH_DocumentObject.Menu_AppendItem(menu, "Pin", LockUnlock, true, lockunlock);
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Groups", "", "Groups Names", GH_ParamAccess.list);
            pManager.AddBooleanParameter("Hide", "", "Hide/Show Groups children", GH_ParamAccess.item, false);
            pManager.AddBooleanParameter("Disable", "", "Disable/Enable Groups children", GH_ParamAccess.item, false);

            // Optional, so an unconnected Groups input raises no missing-input warning, and
            // SolveInstance simply returns when it gets no names.
            pManager[0].Optional = true;
            pManager[0].MutableNickName = false;

        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        { }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<string> names;
            List<string> checkNames = new List<string>();
            bool hidden = false;
            bool disable = false;

            // Missing or empty names leave every group as it is, whatever the Hide and Disable
            // inputs say.
            if (!DA.GetDataList(0, checkNames) || checkNames.Count == 0) { return; }

            if (!DA.GetData(1, ref hidden)) return;
            if (!DA.GetData(2, ref disable)) return;

            // A single multi-line string, such as a panel's text, is split into one name per line.
            // For example, A, carriage return, line feed, B yields the two names A and B, and the
            // empty piece between the two break characters is dropped.
            if (checkNames.Count == 1 && checkNames[0].Contains('\n'))
            {
                names = checkNames[0].Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            }
            else { names = checkNames; }

            if (names != null)
            {
                // The changes run in the callback of a solution scheduled 10 ms later rather than
                // inside this solve, so Hidden and Locked are not altered while the current
                // solution runs.
                doc.ScheduleSolution(10, d =>
                        DisableHide(names, disable, hidden)
                                     );
            }
        }

        public override void AddedToDocument(GH_Document document)
        {
            base.AddedToDocument(document);
            doc = document; // Store the reference to the active document
        }

        public void LockUnlock(object sender, EventArgs e)
        {
            lockunlock = !lockunlock;
            // Expiring makes the attributes repaint with the new pin state.
            ExpireSolution(true);
        }

        public override bool IconCapableUI { get { return false; } }
        public override Guid ComponentGuid
        {
            get { return new Guid("94FA049D-44F1-45BE-AC4A-BB036C6556F9"); }
        }
        /// <summary>
        /// Hidden exposure keeps the component off the toolbar panels.
        /// </summary>
        public override GH_Exposure Exposure { get { return GH_Exposure.hidden; } }
        protected override System.Drawing.Bitmap Icon
        {
            get { return Resources.grp; }
        }

        public override void CreateAttributes()
        {
            m_attributes = new AttributesCustomGorCompHere(this);
        }

        private void HideGroups(List<string> names, bool hide)
        {// Get selection
            SelectObjsGroup(names);
            PreviewOnoff(hide);
            UnSelectObjs();
        }

        private void LockGroups(List<string> names, bool disable)
        {
            SelectObjsGroup(names);
            DisableOnOff(disable);
            UnSelectObjs();
        }

        /// <summary>
        /// Clears the selection of each document object it passes, and selects the direct members
        /// of every exact GH_Group whose nickname is in names. A null object ends the walk early.
        /// </summary>
        private void SelectObjsGroup(List<string> names)
        {
            GH_Document GrasshopperDocument = Instances.ActiveCanvas.Document;
            if (GrasshopperDocument != null)
            {
                foreach (IGH_DocumentObject obj in GrasshopperDocument.Objects)
                {
                    if (obj == null) { return; }
                    obj.Attributes.Selected = false;

                    if (obj.GetType() == typeof(GH_Group))
                    {
                        GH_Group group = (GH_Group)obj;
                        foreach (string name in names)
                        {
                            if (group.NickName == name)
                            {
                                foreach (IGH_DocumentObject grpobj in group.Objects())
                                {
                                    grpobj.Attributes.Selected = true;
                                }
                            }
                        }
                    }
                }
            }
        }

        private void UnSelectObjs()
        {
            GH_Document GrasshopperDocument = Instances.ActiveCanvas.Document;
            if (GrasshopperDocument != null)
            {
                foreach (IGH_DocumentObject obj in GrasshopperDocument.Objects)
                {
                    if (obj == null) continue;

                    obj.Attributes.Selected = false;
                }
            }
            // Repaints so the cleared selection shows on the canvas.
            Instances.ActiveCanvas.Refresh();

        }

        private void PreviewOnoff(bool state)
        {
            // Nothing runs while the global solver switch is off.
            if (GH_Document.EnableSolutions)
            {
                if (state)
                    RunMenu(4, 11);
                else
                    RunMenu(4, 12);
            }
        }

        private void DisableOnOff(bool state)
        {
            if (GH_Document.EnableSolutions)
            {
                // DISABLE COMPONENTS
                if (state)
                    RunMenu(4, 15);
                // ENABLE COMPONENTS
                else
                    RunMenu(4, 16);
            }
        }

        /// <summary>
        /// Reaches into the document editor: control index 4 is taken as the main MenuStrip, item
        /// mnu as a top-level menu, and id as an entry in its drop-down. The entry is clicked only
        /// if every cast succeeds and the entry is enabled.
        /// </summary>
        private void RunMenu(int mnu, int id)
        {
            Grasshopper.GUI.GH_DocumentEditor editor = Instances.DocumentEditor;
            MenuStrip mainMenuStrip = editor.Controls[4] as MenuStrip;
            if (mainMenuStrip != null)
            {
                ToolStripMenuItem workspaceItem = mainMenuStrip.Items[mnu] as ToolStripMenuItem;
                if (workspaceItem != null)
                {
                    ToolStripMenuItem enableComponentsItem = workspaceItem.DropDownItems[id] as ToolStripMenuItem;
                    if (enableComponentsItem != null && enableComponentsItem.Enabled)
                    {
                        enableComponentsItem.PerformClick();
                    }
                }
            }
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // Files saved without this key keep the default unpinned state.
            if (reader.ItemExists("PinLockPosition")) lockunlock = reader.GetBoolean("PinLockPosition");
            return base.Read(reader);
        }

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            writer.SetBoolean("PinLockPosition", lockunlock);
            return base.Write(writer);
        }

        /// <summary>
        /// Collects the direct members of each group, matched by the Name "Group", whose nickname
        /// exactly equals any entry. A group named twice in the list, or an object in several
        /// matching groups, appears more than once.
        /// </summary>
        private List<IGH_DocumentObject> GrpObjs(List<string> names)
        {
            GH_Document GrasshopperDocument = Instances.ActiveCanvas.Document;
            var Objs = new List<IGH_DocumentObject>();

            foreach (IGH_DocumentObject obj in GrasshopperDocument.Objects)
            {
                if (obj.Name == "Group")
                {
                    GH_Group group = (GH_Group)obj;
                    foreach (string name in names)
                    {
                        if (group.NickName == name)
                        {
                            Objs.AddRange(group.Objects());
                        }
                    }
                }
            }

            return Objs;
        }

        private void DisableHide(List<string> names, bool disable, bool hidden)
        {
            // Each step calls GrpObjs again, so the document is walked three times, and hiding
            // comes before disabling.
            HideDisableState(names);

            // HIDE
            HideComps(names, hidden);
            // DISABLE
            DisableComps(names, disable);
        }

        /// <summary>
        /// For each member, a preview object overwrites prevHidden and any other active object
        /// overwrites prevDisable, so both end up holding the state of the last such member.
        /// Objects that are preview objects never touch prevDisable.
        /// </summary>
        private void HideDisableState(List<string> names)
        {
            foreach (var obj in GrpObjs(names))
            {
                if (obj != null)
                {
                    var preview = obj as IGH_PreviewObject;
                    if (preview != null)
                    {
                        prevHidden = preview.Hidden;
                    }
                    else
                    {
                        var active = obj as IGH_ActiveObject;
                        if (active != null) prevDisable = active.Locked;
                    }
                }
            }
        }

        private void DisableComps(List<string> names, bool disable)
        {
            foreach (var obj in GrpObjs(names))
            {
                if (obj != null)
                {
                    var com = obj as IGH_ActiveObject;
                    // Every active member gets the same Locked value, so one input sets all the
                    // named groups at once.
                    if (com != null) com.Locked = disable;
                }
            }
        }

        private void HideComps(List<string> names, bool hidden)
        {
            foreach (var obj in GrpObjs(names))
            {
                if (obj != null)
                {
                    var comp = obj as IGH_PreviewObject;
                    if (comp != null)
                    {
                        // Applied to preview objects only; members without a geometry preview are
                        // skipped.
                        if (comp != null) comp.Hidden = hidden;
                    }
                }
            }
        }

    }
}
