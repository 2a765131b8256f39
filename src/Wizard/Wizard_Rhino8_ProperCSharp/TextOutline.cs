/*
 * Turns a text string into Rhino outline curves on the world XY plane. The font is named on an
 * input, but the font size comes from a context-menu control rather than an input. The menu holds
 * a numeric up-down for size (1 to 500) and a Close Loops toggle. Each change updates a field and
 * expires the solution, and SolveInstance passes both fields to RhinoCommon's text outline call.
 * Size and toggle are written to and read from the saved document.
 */
using System;
using System.Timers;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;
using GH_IO.Serialization;
using Rhino.Geometry.Collections;
using Rhino.DocObjects;
using System.Windows.Forms;
using Grasshopper.GUI;

namespace NorriNex
{
        /// <summary>
        /// Component that outputs text outline curves, drawn on the canvas by
        /// AttributesTextOutlines.
        /// </summary>
        public class TextOutline : GH_Component
        {
        public System.Drawing.Drawing2D.GraphicsPath path;public double pathwidth;
        public Color pathcolor;
        public bool lockunlock = false;
        public bool closeloops = false;
        /// <summary>
        /// Font size passed as the outline text height. It is set only from the context menu or
        /// from saved data.
        /// </summary>
        private double textheight = 10;
        public TextOutline() : base("Text Outlines", "TxtOutline", "Creates outline curves created from a text string", "Wizard", "A | Legacy")
        {
        }
        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            GH_DocumentObject.Menu_AppendSeparator(menu);
            // Auto-sizing two-column panel hosting the label and the numeric up-down inside the
            // context menu.
            var panel = new TableLayoutPanel
            {
                ColumnCount = 2,
                AutoSize = true,
                Height = 30,
                Width = 140,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                BackColor = Color.Transparent
            };
            var label = new System.Windows.Forms.Label
            {
                Text = "Font Size ",
                AutoSize = true,
                Anchor = AnchorStyles.Right
            };
            var numericupdown = new NumericUpDown
            {
                Minimum = 1,
                Maximum = 500,
                DecimalPlaces = 0,
                Value = (decimal)textheight,
                Increment = 1,
                Width = 60,
                Anchor = AnchorStyles.Left
            };
            panel.Controls.Add(label, 0, 0);
            panel.Controls.Add(numericupdown, 1, 0);
            // Marking wheel events handled stops scrolling over the menu from changing the font
            // size.
            numericupdown.MouseWheel += (sender, e) => { ((HandledMouseEventArgs)e).Handled = true; };
            numericupdown.ValueChanged += Menu_BarCountChanged;
            GH_DocumentObject.Menu_AppendCustomItem(menu, panel);

            // The checkmark mirrors closeloops. Clicking it calls CloseLoops, which flips the
            // value and re-solves.
            var Close = GH_DocumentObject.Menu_AppendItem(menu, "Close Loops", CloseLoops, true, closeloops);

        }
    
            protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Text", "", "", GH_ParamAccess.item, "Rhinoceros");
            pManager.AddTextParameter("Font", "", "", GH_ParamAccess.item, "SLF-RHN Architect");
            pManager[0].Optional = true;
            pManager[1].Optional = true;
        }
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Outlines", "", "Text outlines", GH_ParamAccess.list);
        }
        /// <summary>
        /// Unconnected inputs fall back to the default text and font set below, since GetData
        /// leaves the variable unchanged when it finds no data.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string s = "Rhinoceros";
            string f = "SLF-RHN Architect";
            DA.GetData(0, ref s);
            DA.GetData(1, ref f);
            // Displays the current font size on the component, for example "Font size: 10".
            Message = "Font size: " + textheight.ToString();

            var curves = CreateOutlines(s, f, textheight, closeloops);
            DA.SetDataList(0, curves);
        }
        public void CloseLoops(Object sender, EventArgs e)
        {
            closeloops = !closeloops;
            ExpireSolution(true);
        }
        /// <summary>
        /// Calls RhinoCommon with text style 0 and small-caps scale 0 on the world XY plane, using
        /// the active Rhino document's absolute tolerance. It depends on a Rhino document being
        /// open.
        /// </summary>
        static Curve[] CreateOutlines(String text, String font, double height, bool closel)
        {
            return Curve.CreateTextOutlines(text, font, height, 0, closel, Plane.WorldXY, 0, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
        }
        /// <summary>
        /// Copies the up-down's decimal value into textheight and re-solves, so size changes apply
        /// immediately.
        /// </summary>
        protected void Menu_BarCountChanged(object sender, EventArgs e)
        {
            var updown = (NumericUpDown)sender;
            textheight = System.Convert.ToDouble(updown.Value);
            ExpireSolution(true);
        }
        protected override System.Drawing.Bitmap Icon
        {
            get { return Properties.Resources.outl; }
        }
        public override Guid ComponentGuid => new Guid("44D97DDA-A1DA-47D8-B4D0-EFF94766200C");

        public override GH_Exposure Exposure => GH_Exposure.primary;
        public override bool IconCapableUI => false;
        public override void CreateAttributes() { m_attributes = new AttributesTextOutlines(this); }
        /// <summary>
        /// Each key is read only if present, so files saved without these settings keep the
        /// defaults (loops open, size 10).
        /// </summary>
        public override bool Read(GH_IReader reader) 
        {
            if (reader.ItemExists("CloseLoopsText"))
                closeloops = reader.GetBoolean("CloseLoopsText");
            if (reader.ItemExists("TextHeight"))
                textheight = reader.GetDouble("TextHeight");
            return base.Read(reader); 
        }
        /// <summary>
        /// Saves the Close Loops flag and font size under the same keys Read looks for.
        /// </summary>
        public override bool Write(GH_IWriter writer) 
        {
            writer.SetBoolean("CloseLoopsText", closeloops);
            writer.SetDouble("TextHeight", textheight);
            return base.Write(writer); 
        }
    }

    
}
