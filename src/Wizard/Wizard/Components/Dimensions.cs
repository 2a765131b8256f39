/*
 * Applies Grasshopper inputs to the current dimension style of the active Rhino document and
 * reports what was set. The integer inputs for text location, suffix, arrow type and arrow fit are
 * indexes into the four private lists, whose order must match the named values registered in
 * RegisterInputParams. SolveInstance reads every input and validates the four indices. It then
 * writes the scale, text, suffix and arrow settings onto the current style, commits it with
 * DimStyles.Modify and redraws the views. The Status output and the component Message then
 * summarise the chosen arrow, fit, text location and suffix.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using Grasshopper;
using Grasshopper.Kernel;
using Rhino;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;

namespace NorriNex {
    public class DimensionStyleEditor : GH_Component {
        /// <summary>
        /// Index 0 (empty) means no suffix, and index 11 means the Custom Suffix Text input is
        /// used; every other entry is appended after a space.
        /// </summary>
        private List<string> unitSuffixes = new List<string>() { "", "mm", "cm", "m", "km", "in", "ft", "yd", "mi", "μm", "nm", "custom" };
        /// <summary>
        /// Positions 0 to 9 match the Arrow Type named values, so the default of 6 selects
        /// SolidTriangle.
        /// </summary>
        private List<DimensionStyle.ArrowType> arrowTypes = new List<DimensionStyle.ArrowType>() {
            DimensionStyle.ArrowType.Dot,
            DimensionStyle.ArrowType.LongerTriangle,
            DimensionStyle.ArrowType.LongTriangle,
            DimensionStyle.ArrowType.OpenArrow,
            DimensionStyle.ArrowType.Rectangle,
            DimensionStyle.ArrowType.ShortTriangle,
            DimensionStyle.ArrowType.SolidTriangle,
            DimensionStyle.ArrowType.Tick,
            DimensionStyle.ArrowType.UserBlock,
            DimensionStyle.ArrowType.None
        };
        /// <summary>
        /// Positions 0 to 2 match the Text Location named values, with 0 being AboveDimLine.
        /// </summary>
        private List<DimensionStyle.TextLocation> textLocations = new List<DimensionStyle.TextLocation>() {
            DimensionStyle.TextLocation.AboveDimLine,
            DimensionStyle.TextLocation.BelowDimLine,
            DimensionStyle.TextLocation.InDimLine
        };
        /// <summary>
        /// Positions 0 to 2 match the Arrow Fit named values, and the default of 2 is Auto.
        /// </summary>
        private List<DimensionStyle.ArrowFit> arrowFits = new List<DimensionStyle.ArrowFit>() {
            DimensionStyle.ArrowFit.ArrowsInside,
            DimensionStyle.ArrowFit.ArrowsOutside,
            DimensionStyle.ArrowFit.Auto
        };

        public DimensionStyleEditor() : base("Dimension Style Editor", "DimStyle",
            "Modifies dimension style settings including scale, arrows, text height and positioning",
            "Wizard", "D | Utils") { }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("Dimension Scale", "Scale", "Overall dimension scale factor", GH_ParamAccess.item, 1.0);
            pManager.AddNumberParameter("Text Height", "TxtH", "Height of dimension text", GH_ParamAccess.item, 0.125);
            pManager.AddIntegerParameter("Text Location", "TxtLoc", "Text location relative to dimension line", GH_ParamAccess.item, 0);
            pManager.AddIntegerParameter("Text Suffix", "Suffix", "Unit suffix to add to dimension text", GH_ParamAccess.item, 0);
            
            // Add new arrow parameters
            pManager.AddNumberParameter("Arrow Length", "ArrLen", "Length of dimension arrows", GH_ParamAccess.item, 0.125);
            pManager.AddIntegerParameter("Arrow Type", "ArrType", "Arrow type selection", GH_ParamAccess.item, 6);
            pManager.AddIntegerParameter("Arrow Fit", "ArrFit", "Arrow fitting behavior", GH_ParamAccess.item, 2);
            pManager.AddParameter(new Grasshopper.Kernel.Parameters.Param_Guid(), "Arrow Block ID", "BlockID", "GUID of custom arrow block (for UserBlock arrow type)", GH_ParamAccess.item);

            // Populate dropdown menus for new parameters
            if (pManager[2] is Grasshopper.Kernel.Parameters.Param_Integer param2) {
                param2.AddNamedValue("Above Dimension Line", 0);
                param2.AddNamedValue("Below Dimension Line", 1);
                param2.AddNamedValue("In Dimension Line", 2);
            }
            if (pManager[3] is Grasshopper.Kernel.Parameters.Param_Integer param3) {
                param3.AddNamedValue("None", 0);
                param3.AddNamedValue("mm", 1);
                param3.AddNamedValue("cm", 2);
                param3.AddNamedValue("m", 3);
                param3.AddNamedValue("km", 4);
                param3.AddNamedValue("in", 5);
                param3.AddNamedValue("ft", 6);
                param3.AddNamedValue("yd", 7);
                param3.AddNamedValue("mi", 8);
                param3.AddNamedValue("μm", 9);
                param3.AddNamedValue("nm", 10);
                param3.AddNamedValue("Custom", 11);
            }
            var arrowTypeParam = pManager[5] as Grasshopper.Kernel.Parameters.Param_Integer;
            if (arrowTypeParam != null) {
                arrowTypeParam.AddNamedValue("Dot", 0);
                arrowTypeParam.AddNamedValue("Longer Triangle", 1);
                arrowTypeParam.AddNamedValue("Long Triangle", 2);
                arrowTypeParam.AddNamedValue("Open Arrow", 3);
                arrowTypeParam.AddNamedValue("Rectangle", 4);
                arrowTypeParam.AddNamedValue("Short Triangle", 5);
                arrowTypeParam.AddNamedValue("Solid Triangle", 6);
                arrowTypeParam.AddNamedValue("Tick", 7);
                arrowTypeParam.AddNamedValue("User Block", 8);
                arrowTypeParam.AddNamedValue("None", 9);
            }
            var arrowFitParam = pManager[6] as Grasshopper.Kernel.Parameters.Param_Integer;
            if (arrowFitParam != null) {
                arrowFitParam.AddNamedValue("Arrows Inside", 0);
                arrowFitParam.AddNamedValue("Arrows Outside", 1);
                arrowFitParam.AddNamedValue("Auto", 2);
            }

            // Add custom suffix text parameter and make it optional
            pManager[7].Optional = true;
            pManager.AddTextParameter("Custom Suffix Text", "CSuffix", "Custom text suffix (used when Suffix is set to Custom)", GH_ParamAccess.item, "");
            // Index 8 exists only after the AddTextParameter call above, so this line must come
            // after it.
            pManager[8].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Status", "Status", "Status message showing current arrow type and fit setting", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // These local defaults mirror the parameter defaults. Only the optional block ID and
            // custom suffix can keep them, because a failed read of inputs 0 to 6 ends the solve.
            double scale = 1.0;
            double textHeight = 0.125;
            int textLocIndex = 0;
            int suffixIndex = 0;
            double arrowLength = 0.125;
            int arrowTypeIndex = 6;
            int arrowFitIndex = 2;
            Guid arrowBlockId = Guid.Empty;
            string customSuffix = "";

            if (!DA.GetData(0, ref scale)) return;
            if (!DA.GetData(1, ref textHeight)) return;
            if (!DA.GetData(2, ref textLocIndex)) return;
            if (!DA.GetData(3, ref suffixIndex)) return;
            if (!DA.GetData(4, ref arrowLength)) return;
            if (!DA.GetData(5, ref arrowTypeIndex)) return;
            if (!DA.GetData(6, ref arrowFitIndex)) return;
            // The results of the optional reads are ignored; with nothing connected, arrowBlockId
            // stays Guid.Empty and customSuffix stays empty.
            DA.GetData(7, ref arrowBlockId);
            DA.GetData(8, ref customSuffix);

            string statusMessage = "";
            bool success = false;

            try {
                // Validate indices
                if (arrowTypeIndex < 0 || arrowTypeIndex >= arrowTypes.Count) {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                        string.Format("Arrow type index {0} out of range (0-{1})", arrowTypeIndex, arrowTypes.Count - 1));
                    DA.SetData(0, "Error: Invalid arrow type index");
                    DA.SetData(1, false);
                    return;
                }
                if (textLocIndex < 0 || textLocIndex >= textLocations.Count) {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                        string.Format("Text location index {0} out of range (0-{1})", textLocIndex, textLocations.Count - 1));
                    DA.SetData(0, "Error: Invalid text location index");
                    DA.SetData(1, false);
                    return;
                }
                if (arrowFitIndex < 0 || arrowFitIndex >= arrowFits.Count) {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                        string.Format("Arrow fit index {0} out of range (0-{1})", arrowFitIndex, arrowFits.Count - 1));
                    DA.SetData(0, "Error: Invalid arrow fit index");
                    DA.SetData(1, false);
                    return;
                }
                if (suffixIndex < 0 || suffixIndex >= unitSuffixes.Count) {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                        string.Format("Suffix index {0} out of range (0-{1})", suffixIndex, unitSuffixes.Count - 1));
                    DA.SetData(0, "Error: Invalid suffix index");
                    DA.SetData(1, false);
                    return;
                }

                // The active document's current style is the one edited; its index is read here so
                // that Modify replaces the same entry.
                var dimStyles = RhinoDoc.ActiveDoc.DimStyles;
                int currentDimStyleIndex = dimStyles.Current.Index;
                var currentStyle = dimStyles.Current;

                // Build suffix string
                string suffix = "";
                // Example: suffix 1 gives " mm", and 11 with "units" gives " units". Index 0, or
                // 11 with empty text, gives an empty suffix, which clears any existing one.
                if (suffixIndex == 11) {
                    suffix = string.IsNullOrEmpty(customSuffix) ? "" : " " + customSuffix;
                }
                else if (suffixIndex > 0) {
                    suffix = " " + unitSuffixes[suffixIndex];
                }

                // Modify all properties
                currentStyle.DimensionScale = scale;
                currentStyle.TextHeight = textHeight;
                currentStyle.DimTextLocation = textLocations[textLocIndex];
                currentStyle.Suffix = suffix;
                currentStyle.ArrowLength = arrowLength;
                // The chosen arrow type is applied to both dimension ends and to leaders.
                currentStyle.ArrowType1 = arrowTypes[arrowTypeIndex];
                currentStyle.ArrowType2 = arrowTypes[arrowTypeIndex];
                currentStyle.LeaderArrowType = arrowTypes[arrowTypeIndex];
                currentStyle.FitArrow = arrowFits[arrowFitIndex];

                // Set block ID if one is supplied
                if (arrowBlockId != Guid.Empty) {
                    currentStyle.LeaderArrowBlockId = arrowBlockId;
                    currentStyle.ArrowBlockId1 = arrowBlockId;
                    currentStyle.ArrowBlockId2 = arrowBlockId;
                }

                // The edits reach the document only once Modify is called, and the redraw then
                // shows them in the viewports.
                dimStyles.Modify(currentStyle, currentDimStyleIndex, false);
                RhinoDoc.ActiveDoc.Views.Redraw();

                // The status shows the raw custom text, or "None" when the suffix is blank, as
                // with index 0 or Custom with empty text.
                string suffixDisplay = suffixIndex == 11 ? customSuffix : unitSuffixes[suffixIndex];
                if (string.IsNullOrEmpty(suffixDisplay)) suffixDisplay = "None";

                statusMessage = string.Format("Arrow: {0} | Fit: {1} | Text: {2} | Suffix: {3}",
                    arrowTypes[arrowTypeIndex],
                    arrowFits[arrowFitIndex],
                    textLocations[textLocIndex],
                    suffixDisplay);
                success = true;
            }
            catch (Exception ex) {
                // Any exception from the document update is reported on the component and in the
                // status rather than propagating.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Error updating dimension style: " + ex.Message);
                statusMessage = "Error: " + ex.Message;
                success = false;
            }

            // Update component message
            this.Message = arrowTypes[arrowTypeIndex].ToString() + "\n" + arrowFits[arrowFitIndex].ToString();

            // The status starts with True or False on its own line, followed by the summary or the
            // error text.
            DA.SetData(0, success.ToString() + "\n" + statusMessage);
        }

        /// <summary>
        /// A fixed GUID by which Grasshopper identifies this component in saved definitions;
        /// changing it stops existing files from finding it.
        /// </summary>
        public override Guid ComponentGuid => new Guid("A25EF409-2303-4F85-B7E4-310D41DF76A0");
        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override Bitmap Icon {
            get {
                return Properties.Resources.editdim;
            }
        }
    }
}
