/*
 * Canvas attributes for a group-locking component. Layout picks a padlock or padunlock icon from
 * groupSelection, and a left double-click flips groupSelection together with menuenabled and
 * childrenSelection. On the Objects and Groups channels, Render swaps the static skin palettes
 * around the base drawing and restores them. It then scans the active document's groups, clearing
 * their selection and optionally their members', either for every group or only for those whose
 * nickname is in comp.groupNames, depending on isright. The scan fills rectangles with group
 * bounds, which are outlined in orange-red when groupSelection and isright are both true.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Special;

namespace NorriNex
{
    public class LockGroupComponentAttributes : GH_ComponentAttributes
    {
        private readonly LockGroupComponent comp;
        /// <summary>
        /// Bounds of the groups found by the latest scan. The list is cleared at the start of each
        /// scan and drawn only in the named-group case.
        /// </summary>
        private List<RectangleF> rectangles = new List<RectangleF>();
        public LockGroupComponentAttributes(GH_Component owner) : base(owner)
        {
         // The as-cast gives null for any owner that is not a LockGroupComponent.
         comp = owner as LockGroupComponent;
        }

        protected override void Layout()
        {
            base.Layout();

            comp.MutableNickName = false;

            // The icon follows groupSelection and is reapplied on each layout pass.
            if (comp.groupSelection)  comp.SetIconOverride(Properties.Resources.padlock); 
            else comp.SetIconOverride(Properties.Resources.padunlock);
        }

        public override GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (e.Button == MouseButtons.Left)
            {
                comp.groupSelection = !comp.groupSelection;

                // Turning the group lock off also switches off menuenabled and childrenSelection.
                // Turning it on only re-enables the menu and leaves childrenSelection false until
                // it is set elsewhere.
                if (!comp.groupSelection)
                {
                   comp.menuenabled = false;
                   comp.childrenSelection = false;
                } 
                else  comp.menuenabled = true;
                    

                // Expiring starts a new solution, whose redraw runs Layout and Render with the new
                // state.
                comp.ExpireSolution(true);
                return GH_ObjectResponse.Handled;
            }

            return base.RespondToMouseDoubleClick(sender, e);
        }


        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
           
            if (comp.lockunlock) 
            {
                // While pinned, this component's own selection is cleared on every redraw.
                Selected = false;

            }

            GH_PaletteStyle palette_normal_standard_copy = null;
            GH_PaletteStyle palette_normal_selected_copy = null;
            GH_PaletteStyle palette_hidden_standard_copy = null;
            GH_PaletteStyle palette_hidden_selected_copy = null;
            GH_PaletteStyle palette_locked_standard_copy = null;
            GH_PaletteStyle palette_locked_selected_copy = null;
            GH_PaletteStyle palette_error_standard_copy = null;
            GH_PaletteStyle palette_error_selected_copy = null;
            GH_PaletteStyle palette_warning_standard_copy = null;
            GH_PaletteStyle palette_warning_selected_copy = null;

            // The swap covers both the Objects and Groups channels. The backups stay null on other
            // channels, where nothing is written back.
            if (channel == GH_CanvasChannel.Objects || channel == GH_CanvasChannel.Groups)
            {
                palette_normal_standard_copy = Grasshopper.GUI.Canvas.GH_Skin.palette_normal_standard;
                palette_normal_selected_copy = Grasshopper.GUI.Canvas.GH_Skin.palette_normal_selected;
                palette_hidden_standard_copy = Grasshopper.GUI.Canvas.GH_Skin.palette_hidden_standard;
                palette_hidden_selected_copy = Grasshopper.GUI.Canvas.GH_Skin.palette_hidden_selected;
                palette_locked_standard_copy = Grasshopper.GUI.Canvas.GH_Skin.palette_locked_standard;
                palette_locked_selected_copy = Grasshopper.GUI.Canvas.GH_Skin.palette_locked_selected;
                palette_error_standard_copy = Grasshopper.GUI.Canvas.GH_Skin.palette_error_standard;
                palette_error_selected_copy = Grasshopper.GUI.Canvas.GH_Skin.palette_error_selected;
                palette_warning_standard_copy = Grasshopper.GUI.Canvas.GH_Skin.palette_warning_standard;
                palette_warning_selected_copy = Grasshopper.GUI.Canvas.GH_Skin.palette_warning_selected;

                Grasshopper.GUI.Canvas.GH_Skin.palette_normal_standard = new Grasshopper.GUI.Canvas.GH_PaletteStyle(Color.FromArgb(80, 200, 200, 200), Color.FromArgb(240, 50, 70, 100), Color.Black);
                Grasshopper.GUI.Canvas.GH_Skin.palette_normal_selected = new Grasshopper.GUI.Canvas.GH_PaletteStyle(Color.FromArgb(150, 80, 255, 0), Color.FromArgb(240, 40, 100, 100), Color.Black);
                Grasshopper.GUI.Canvas.GH_Skin.palette_hidden_standard = new Grasshopper.GUI.Canvas.GH_PaletteStyle(Color.FromArgb(80, 200, 200, 200), Color.FromArgb(240, 50, 70, 100), Color.Black);
                Grasshopper.GUI.Canvas.GH_Skin.palette_hidden_selected = new Grasshopper.GUI.Canvas.GH_PaletteStyle(Color.FromArgb(140, 220, 250, 0), Color.FromArgb(240, 40, 100, 100), Color.FromArgb(200, 80, 80, 80));
                Grasshopper.GUI.Canvas.GH_Skin.palette_locked_standard = new Grasshopper.GUI.Canvas.GH_PaletteStyle(Color.FromArgb(210, 120, 120, 120), Color.FromArgb(240, 80, 80, 80), Color.FromArgb(210, 100, 100, 100));
                Grasshopper.GUI.Canvas.GH_Skin.palette_locked_selected = new Grasshopper.GUI.Canvas.GH_PaletteStyle(Color.FromArgb(210, 140, 160, 140), Color.FromArgb(240, 30, 100, 100), Color.FromArgb(210, 100, 100, 100));
                Grasshopper.GUI.Canvas.GH_Skin.palette_error_standard = new Grasshopper.GUI.Canvas.GH_PaletteStyle(Color.FromArgb(210, 255, 10, 10), Color.FromArgb(240, 80, 100, 100), Color.FromArgb(210, 50, 50, 50));
                Grasshopper.GUI.Canvas.GH_Skin.palette_error_selected = new Grasshopper.GUI.Canvas.GH_PaletteStyle(Color.FromArgb(200, 255, 30, 150), Color.FromArgb(240, 80, 100, 100), Color.FromArgb(210, 50, 50, 50));
                Grasshopper.GUI.Canvas.GH_Skin.palette_warning_standard = new Grasshopper.GUI.Canvas.GH_PaletteStyle(Color.FromArgb(210, 255, 160, 20), Color.FromArgb(240, 80, 100, 100), Color.FromArgb(210, 50, 50, 50));
                Grasshopper.GUI.Canvas.GH_Skin.palette_warning_selected = new Grasshopper.GUI.Canvas.GH_PaletteStyle(Color.FromArgb(200, 150, 255, 150), Color.FromArgb(240, 80, 100, 100), Color.FromArgb(210, 50, 50, 50));
            }

            base.Render(canvas, graphics, channel);

            if (channel == GH_CanvasChannel.Objects || channel == GH_CanvasChannel.Groups)
            {
                // Restores the shared palettes right after the base drawing, so other objects keep
                // the normal skin.
                Grasshopper.GUI.Canvas.GH_Skin.palette_normal_standard = palette_normal_standard_copy;
                Grasshopper.GUI.Canvas.GH_Skin.palette_normal_selected = palette_normal_selected_copy;
                Grasshopper.GUI.Canvas.GH_Skin.palette_hidden_standard = palette_hidden_standard_copy;
                Grasshopper.GUI.Canvas.GH_Skin.palette_hidden_selected = palette_hidden_selected_copy;
                Grasshopper.GUI.Canvas.GH_Skin.palette_locked_standard = palette_locked_standard_copy;
                Grasshopper.GUI.Canvas.GH_Skin.palette_locked_selected = palette_locked_selected_copy;
                Grasshopper.GUI.Canvas.GH_Skin.palette_error_standard = palette_error_standard_copy;
                Grasshopper.GUI.Canvas.GH_Skin.palette_error_selected = palette_error_selected_copy;
                Grasshopper.GUI.Canvas.GH_Skin.palette_warning_standard = palette_warning_standard_copy;
                Grasshopper.GUI.Canvas.GH_Skin.palette_warning_selected = palette_warning_selected_copy;


                Pen border = new Pen(Color.Red, 1f);
                float[] pattern = {2f, 2f};
                border.DashPattern = pattern;
              


                // Runs inside the channel check, so the scan happens on both the Objects and
                // Groups passes of each redraw. isright selects name-filtered groups or every
                // group.
                if (comp.isright) 
                {
                    UnselectGrpsNames(comp.groupNames, comp.groupSelection, comp.childrenSelection);
                }
                else  UnselectGrps(comp.groupSelection, comp.childrenSelection); 

                // rectangles was refilled by the scan just above, in the same pass.
                if (comp.groupSelection && comp.isright && rectangles.Count > 0)  graphics.DrawRectangles(new Pen(Color.OrangeRed, 1),  rectangles.ToArray());
                    
                
            }
        }


        /// <summary>
        /// Clears Selected on each group whose NickName exactly equals an entry in names
        /// (case-sensitive) and, when child is true, on every object inside it. A repeated name
        /// adds the same bounds again: names {"A","A"} gives two rectangles for group A. With grp
        /// and child both false, it only collects bounds.
        /// </summary>
        private void UnselectGrpsNames(List<string> names, bool grp, bool child)
        {
            rectangles.Clear();
            GH_Document doc = Instances.ActiveCanvas.Document;
            foreach (IGH_DocumentObject obj in doc.Objects)
            {
                // A null entry ends the whole scan, leaving later groups unchanged and
                // uncollected.
                if (obj == null) return;
                if (obj.ComponentGuid != comp.ComponentGuid)
                {
                    // This is an exact type test, so subclasses of GH_Group are not matched.
                    if (obj.GetType() == typeof(GH_Group))
                    {
                        GH_Group g = (GH_Group)obj;

                        foreach (string name in names)
                        {
                            if (g.NickName == name)
                            {
                                rectangles.Add(g.Attributes.Bounds);

                                if (grp) g.Attributes.Selected = false;

                                if (child)
                                {
                                    foreach (IGH_DocumentObject childObj in g.Objects())
                                    {
                                        childObj.Attributes.Selected = false;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

    

        /// <summary>
        /// The same walk as UnselectGrpsNames without the name filter. Every group's bounds is
        /// collected, and selection is cleared according to grp and child.
        /// </summary>
        private void UnselectGrps(bool grp, bool child)
        {
            rectangles.Clear();
            GH_Document doc = Instances.ActiveCanvas.Document;
            foreach (IGH_DocumentObject obj in doc.Objects)
            {
                if (obj == null) return;
                // Excludes objects sharing this component's type GUID before the group test.
                if (obj.ComponentGuid != comp.ComponentGuid)
                {
                    if (obj.GetType() == typeof(GH_Group))
                    {
                        GH_Group g = (GH_Group)obj;

                        rectangles.Add(g.Attributes.Bounds);

                        if (grp) g.Attributes.Selected = false;

                        if (child)
                        {
                            foreach (IGH_DocumentObject childObj in g.Objects())
                            {
                                childObj.Attributes.Selected = false;
                            }
                        }
                    }
                }
            }
        }
    }
}
