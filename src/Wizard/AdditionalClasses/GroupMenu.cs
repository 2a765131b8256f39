using System;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Undo;

namespace NorriNex
{
    /// <summary>
    /// Loaded at priority so it can hook the first canvas and add a double-click menu for groups.
    /// </summary>
    public class GroupMenuInjector : GH_AssemblyPriority
    {

        public override GH_LoadingInstruction PriorityLoad()
        {
            Grasshopper.Instances.CanvasCreated += OnCanvasCreated;
            return GH_LoadingInstruction.Proceed;
        }

        private void OnCanvasCreated(GH_Canvas canvas)
        {
            // Unsubscribe to ensure this only runs once per session, not per canvas creation
            Grasshopper.Instances.CanvasCreated -= OnCanvasCreated;

            // Subscribe to the double-click event to find our groups
            canvas.MouseDoubleClick += OnCanvasMouseDoubleClick;
        }

        private void OnCanvasMouseDoubleClick(object sender, MouseEventArgs e)
        {
            // We are interested in double left-clicks
            if (e.Button != MouseButtons.Left || e.Clicks != 2)
                return;

            GH_Canvas canvas = sender as GH_Canvas;
            if (canvas?.Document == null)
                return;

            // Attribute bounds are in canvas coordinates, so the mouse point is converted.
            // e.Location stays in control pixels for placing the menu.
            PointF pt = canvas.Viewport.UnprojectPoint(e.Location);

            GH_Group topmostGroup = null;

            // ✅ Reverse iteration: The topmost object is added last.
            // Iterate downwards from the end of the list to find the object on top.
            for (int i = canvas.Document.Objects.Count - 1; i >= 0; i--)
            {
                IGH_DocumentObject obj = canvas.Document.Objects[i];
                GH_Group currentGroup = obj as GH_Group;

                // If we find a group that is picked, it's the topmost one at that location.
                if (currentGroup != null && obj.Attributes.IsPickRegion(pt))
                {
                    topmostGroup = currentGroup;
                    break; // Stop searching, we've found the one we want.
                }
            }
            if (topmostGroup == null)
                return;

            // Group bounds minus every member's bounds, nested members included, leaves only the
            // empty area of the group. A double-click on a member inside the group therefore opens
            // no menu.
            using (var strictRegion = new Region(topmostGroup.Attributes.Bounds))
            {
                var children = topmostGroup.ObjectsRecursive();
                foreach (var child in children)
                {
                    // The group itself is skipped so that its own bounds are never excluded, which
                    // would remove its whole area.
                    if (child == topmostGroup) continue;
                    strictRegion.Exclude(child.Attributes.Bounds);
                }

                if (strictRegion.IsVisible(pt))
                {
                    canvas.ShowComponentSearchBox(Point.Empty);
                    ShowCustomGroupMenu(canvas, topmostGroup, e.Location);
                }
            }
        }

        private void ShowCustomGroupMenu(GH_Canvas canvas, GH_Group group, Point location)
        {
            // Create the menu to show
            ContextMenuStrip menu = new ContextMenuStrip
            {
                BackColor = Color.FromArgb(180, 240, 240, 240),
                ForeColor = Color.Black,
                AutoSize = true,
                ShowImageMargin = false
            };

            // --- Not Clickable Section ---
            ToolStripLabel label = new ToolStripLabel("Group Actions")
            {
                Font = new Font(menu.Font, FontStyle.Bold),
                ForeColor = Color.Black,
                Padding = new Padding(5, 2, 5, 2)
            };

            // Add Action Options
            AddActionMenuItems(menu, group);

            // Show the menu at the click location
            Point screenLocation = canvas.PointToScreen(location);
            // Redraws after the menu closes so that changed preview or lock states show.
            menu.Closed += (s, args) => canvas.Refresh(); // Ensure canvas updates after closing
            menu.Show(screenLocation);

        }

        private void AddActionMenuItems(ContextMenuStrip menu, GH_Group group)
        {
            // Display: Hide All Children
            var childrenObjects = group.ObjectsRecursive();

            // The item reads Hide while at least one previewable child is visible. Show appears
            // only when all are hidden or there are none.
            bool anyShown = childrenObjects.OfType<IGH_PreviewObject>().Any(child => !child.Hidden);

            // Button 'Hide All Children'/'Show All Children'
            ToolStripMenuItem hideMenuItem = new ToolStripMenuItem();

            if (anyShown)
            {
                hideMenuItem.Text = " 🚫  Hide All Children";
                hideMenuItem.Click += (s, e) => HideComps(group, true);
            }
            else
            {
                hideMenuItem.Text = " 👁  Show All Children";
                hideMenuItem.Click += (s, e) => HideComps(group, false);
            }

            hideMenuItem.Padding = new Padding(8, 3, 8, 3);

            // Disable All Children
            bool anyEnabled = childrenObjects.OfType<IGH_ActiveObject>().Any(child => !child.Locked);

            // Button 'Disable All Children'/'Enable All Children'
            ToolStripMenuItem toggleStateItemEna = new ToolStripMenuItem();

            // The same rule applies to locking: Disable shows while any active child is unlocked,
            // and Enable only when all are locked or none are active.
            if (anyEnabled)
            {
                toggleStateItemEna.Text = " 🔒  Disable All Children";
                toggleStateItemEna.Click += (s, e) => DisableComps(group, true);
            }
            else
            {
                toggleStateItemEna.Text = " ✓  Enable All Children";
                toggleStateItemEna.Click += (s, e) => DisableComps(group, false);
            }

            toggleStateItemEna.Padding = new Padding(8, 3, 8, 3);

            menu.Items.Add(hideMenuItem);
            menu.Items.Add(toggleStateItemEna);
        }

        private void HideComps(GH_Group group, bool hidden)
        {
            // Nothing is changed when the group is not in a document.
            GH_Document doc = group.OnPingDocument();
            if (doc == null) return;

            doc.UndoUtil.RecordEvent(hidden ? "Hide Group Children" : "Show Group Children");

            var preview = group.ObjectsRecursive().OfType<IGH_PreviewObject>();

            foreach (var child in preview)
            {
                child.Hidden = hidden;
            }

            // Signal the document that things have changed
            doc.NewSolution(false);
        }

        private void DisableComps(GH_Group group, bool disable)
        {
            GH_Document doc = group.OnPingDocument();
            if (doc == null) return;

            doc.UndoUtil.RecordEvent(disable ? "Disable Group Children" : "Enable Group Children");

            var activeObjs = group.ObjectsRecursive().OfType<IGH_ActiveObject>();
            foreach (var child in activeObjs)
            {
                child.Locked = disable;
            }

            // Passing false starts a new solution without first expiring every object.
            doc.NewSolution(false);
        }

    }
}
