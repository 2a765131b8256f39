/*
 * Collects every top-level DelayButtonComponent and DelayToggleComponent in its document into
 * FoundControls, ordered from top to bottom by canvas position, for its custom attributes to work
 * with. The list is rebuilt on each solve, when the component is added to a document, and when the
 * document adds or deletes any of those control types. A context-menu item pushes one
 * nickname-visibility flag to all found controls and re-solves them. The expanded state and the
 * nickname flag are saved with the file.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using GH_IO.Serialization;

namespace NorriNex
{
    public class RemoteControlComponent : GH_Component
    {
        /// <summary>
        /// Replaced as a whole by each scan rather than edited in place.
        /// </summary>
        public List<GH_Component> FoundControls = new List<GH_Component>();
        /// <summary>
        /// Set only once a document was found and handlers attached, so SolveInstance can try again
        /// later.
        /// </summary>
        private bool _subscribedToEvents = false;
        public bool IsExpanded { get; private set; } = true;
        public bool showAllNicknames = true;

        public RemoteControlComponent()
            : base("Delay Controller", "DelayCtrl", "Creates a remote to view and control all Delay Buttons and Toggles on the canvas.", "Wizard", "C | Controls") { }

        /// <summary>
        /// Flips the flag, then forces a new layout and a redraw so the attributes can show the new
        /// state.
        /// </summary>
        public void ToggleExpandedState()
        {
            IsExpanded = !IsExpanded;
            Attributes.ExpireLayout();
            Instances.ActiveCanvas.Refresh();
        }

        // --- Core Properties ---

        public override Guid ComponentGuid => new Guid("61FFC287-9BD8-47D1-A59D-E341EFEF8D86");
        public override GH_Exposure Exposure => GH_Exposure.quinary;
        protected override System.Drawing.Bitmap Icon => Properties.Resources.bctrl;

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            string menuText = showAllNicknames ? "Hide All Nicknames" : "Show All Nicknames";
            // The checkmark shows the current flag, while the label names the action a click will
            // take.
            Menu_AppendItem(menu, menuText, ShowHideNicknames_Clicked, true, showAllNicknames);
        }

        private void ShowHideNicknames_Clicked(object sender, EventArgs e)
        {
            // The undo record is made before the flag changes, so undo restores the earlier state.
            RecordUndoEvent("Toggle All Nicknames");
            showAllNicknames = !showAllNicknames;

            // Find and update all child components
            foreach (var control in FoundControls)
            {
                // Only the two known control types get the flag; each is re-solved so it updates,
                // and the remote re-solves last.
                if (control is DelayButtonComponent bc)
                {
                    bc.NicknameVisible = showAllNicknames;
                    bc.ExpireSolution(true);
                }
                else if (control is DelayToggleComponent dc)
                {
                    dc.NicknameVisible = showAllNicknames;
                    dc.ExpireSolution(true);
                }
            }
            // Refresh the remote's own solution
            this.ExpireSolution(true);
        }

        public override void CreateAttributes()
        {
            m_attributes = new RemoteControlAttributes(this);
        }

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            writer.SetBoolean("IsExpanded", IsExpanded);
            writer.SetBoolean("ShowAllNicknames", showAllNicknames);
            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // IsExpanded is read without an existence check; a missing ShowAllNicknames key falls
            // back to showing nicknames.
            IsExpanded = reader.GetBoolean("IsExpanded");
            if (reader.ItemExists("ShowAllNicknames"))
            {
                showAllNicknames = reader.GetBoolean("ShowAllNicknames");
            }
            else
            {
                showAllNicknames = true; // Default for old files
            }
            return base.Read(reader);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // The component has no data to process; solving serves only to refresh the list and to
            // attach handlers if that has not happened yet.
            ScanForControls();
            if (!_subscribedToEvents)
            {
                SubscribeToDocumentEvents();
            }
        }

        public void ScanForControls()
        {
            var doc = OnPingDocument();
            if (doc == null) return;

            var buttons = doc.Objects.OfType<DelayButtonComponent>();
            var toggles = doc.Objects.OfType<DelayToggleComponent>();

            // Controls nested below the top level are left out, and ascending Y puts the topmost
            // first: pivots at Y 50, 10 and 30 come out as 10, 30, 50. Moving controls later does
            // not reorder the list until the next scan.
            FoundControls = buttons.Cast<GH_Component>()
                .Concat(toggles.Cast<GH_Component>())
                .Where(c => c.Attributes?.IsTopLevel == true)
                .OrderBy(c => c.Attributes.Pivot.Y)
                .ToList();

            // Attributes may still be null before CreateAttributes runs, hence the
            // null-conditional call.
            Attributes?.ExpireLayout();
        }

        private void SubscribeToDocumentEvents()
        {
            var doc = OnPingDocument();
            if (doc != null)
            {
                doc.ObjectsAdded += OnDocumentObjectsChanged;
                doc.ObjectsDeleted += OnDocumentObjectsChanged;
                _subscribedToEvents = true;
            }
        }

        private void UnsubscribeFromDocumentEvents()
        {
            var doc = OnPingDocument();
            if (doc != null)
            {
                doc.ObjectsAdded -= OnDocumentObjectsChanged;
                doc.ObjectsDeleted -= OnDocumentObjectsChanged;
            }
        }

        private void OnDocumentObjectsChanged(object sender, GH_DocObjectEventArgs e)
        {
            // Batches that hold no button or toggle are ignored, so unrelated edits cause no
            // rescan.
            if (e.Objects.Any(obj => obj is DelayButtonComponent || obj is DelayToggleComponent))
            {
                this.ScanForControls();
                this.ExpireSolution(true);
            }
        }

        public override void AddedToDocument(GH_Document document)
        {
            base.AddedToDocument(document);
            this.SubscribeToDocumentEvents();
            this.ScanForControls();
        }

        public override void RemovedFromDocument(GH_Document document)
        {
            // Handlers are detached before the base removal runs.
            this.UnsubscribeFromDocumentEvents();
            base.RemovedFromDocument(document);
        }

        /// <summary>
        /// No parameters are registered, so the component does all its work on the canvas.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager) { }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager) { }
    }
}
