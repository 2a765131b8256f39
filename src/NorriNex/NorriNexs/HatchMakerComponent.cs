/*
 * Turns one set of curves and points into a single hatch pattern whose tile is the fixed unit
 * square from (0,0) to (1,1). HatchPatternUtils produces the pattern lines, which are written to a
 * temp .pat file named after the cleaned pattern name and read back with
 * HatchPattern.ReadFromFile. The first parsed pattern is registered in the active document,
 * replacing a same-named one, and its index is used to hatch the unit square as a preview. Nothing
 * runs until Run is true.
 */
#nullable disable
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;

namespace NorriNex
{
    public class HatchMakerComponent : GH_Component
    {
        public HatchMakerComponent()
            : base(
                "Hatch Maker",
                "HatchMk",
                "Creates a custom hatch pattern from curves and points inside a 1×1 tile, writes a .pat file, registers the pattern in the active document, and outputs a sample Hatch geometry.",
                "Wizard",
                "B | Extra")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGeometryParameter("Geometry", "G", "Curves and/or points that define the hatch pattern tile. Non-linear curves are automatically approximated as polylines.", GH_ParamAccess.list);
            pManager.AddTextParameter("Name", "N", "Pattern name. Illegal filename characters are stripped automatically.", GH_ParamAccess.item, "CustomHatch");
            pManager.AddTextParameter("Description", "D", "Optional description stored in the .pat header.", GH_ParamAccess.item, "");
            pManager.AddNumberParameter("Scale", "S", "Scale multiplier applied to the tile geometry.", GH_ParamAccess.item, 1.0);
            pManager.AddNumberParameter("Pat Scale Info", "PS", "Value written into the ;%SCALE metadata comment. Defaults to the Scale value if unset.", GH_ParamAccess.item, 0.0);
            pManager.AddBooleanParameter("Run", "R", "Set to True to execute. The component does nothing when False, so you can wire up inputs safely before triggering.", GH_ParamAccess.item, false);

            // Only geometry and Run must be wired; name, description, scale and pattern scale info
            // fall back to their defaults.
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGeometryParameter("Hatch", "H", "The resulting Hatch geometry (single tile preview).", GH_ParamAccess.item);
            pManager.AddTextParameter("Name", "N", "The resolved (cleaned) pattern name.", GH_ParamAccess.item);
            pManager.AddTextParameter("Pat File", "F", "Path to the generated .pat file.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            bool run = false;
            DA.GetData(5, ref run);

            if (!run)
            {
                Message = "Idle";
                return;
            }

            var ghGeoms = new List<IGH_GeometricGoo>();
            if (!DA.GetDataList(0, ghGeoms) || ghGeoms.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No geometry supplied.");
                return;
            }

            // Each input becomes either a Curve copy or a Point3d; lines and arcs become LineCurve
            // and ArcCurve, and inputs that cast to neither are dropped, which is why this list
            // can be empty even when ghGeoms was not.
            var geoms = new List<object>();
            foreach (var g in ghGeoms)
            {
                if (g == null) continue;
                if (g is GH_Curve ghCurve && ghCurve.Value != null) geoms.Add(ghCurve.Value.DuplicateCurve());
                else if (g is GH_Point ghPt) geoms.Add(ghPt.Value);
                else if (g is GH_Line ghLine) geoms.Add(new LineCurve(ghLine.Value));
                else if (g is GH_Arc ghArc) geoms.Add(new ArcCurve(ghArc.Value));
                else if (g.CastTo<Curve>(out var crv) && crv != null) geoms.Add(crv.DuplicateCurve());
                else if (g.CastTo<Point3d>(out var pt)) geoms.Add(pt);
            }

            if (geoms.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No valid curves or points found in input.");
                return;
            }

            // Pattern name
            string name = "CustomHatch";
            DA.GetData(1, ref name);
            // The cleaned name serves as the pattern name, the temp file name and the document
            // lookup key, so it is settled before any of them.
            name = HatchPatternUtils.CleanPatternName(name, "CustomHatch");

            // Description
            string description = "";
            DA.GetData(2, ref description);

            // Scale
            double scale = 1.0;
            DA.GetData(3, ref scale);
            // A zero or negative scale falls back to 1.0.
            if (scale <= 0) scale = 1.0;

            // PatScaleInfo (SCALE in ;%SCALE line)
            double patScaleInfo = 0.0;
            DA.GetData(4, ref patScaleInfo);
            if (patScaleInfo <= 0) patScaleInfo = scale; // default to Scale if not set

            // Default tile: 1x1 unit square
            string unit = HatchPatternUtils.GetUnitString();
            double tol = RhinoDoc.ActiveDoc?.ModelAbsoluteTolerance ?? 0.001;

            // The tile is the unit square in the XY plane, closed by repeating the first point;
            // the same curve is hatched for the preview.
            var boundaryPlaceholder = new PolylineCurve(new[]
            {
                new Point3d(0, 0, 0),
                new Point3d(1, 0, 0),
                new Point3d(1, 1, 0),
                new Point3d(0, 1, 0),
                new Point3d(0, 0, 0)
            });

            // Generate pattern lines using the shared utility
            var patternLines = new List<string>
            {
                ";%VERSION=3.0",
                ""
            };
            patternLines.AddRange(HatchPatternUtils.GetPatternLines(geoms, boundaryPlaceholder, name, description, unit, scale, patScaleInfo));
            patternLines.Add("");

            string patContent = string.Join("\n", patternLines);

            // The file goes into the temp folder under the pattern name, so a later run with the
            // same name replaces it.
            string tempPath = Path.Combine(Path.GetTempPath(), name + ".pat");
            File.WriteAllText(tempPath, patContent);

            // Only the first parsed pattern is used below.
            var hatchPatterns = HatchPattern.ReadFromFile(tempPath, true);
            if (hatchPatterns == null || hatchPatterns.Length == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to parse the generated .pat file. Check your input curves.");
                return;
            }

            // Register in active document
            var doc = RhinoDoc.ActiveDoc;
            // The document check comes after the file is written, so without a document the .pat
            // file still exists but no outputs are set.
            if (doc == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "No active Rhino document.");
                return;
            }

            var existing = doc.HatchPatterns.FindName(name);
            int patIdx;
            // If a same-named pattern exists and can be deleted, the new one is added; if deletion
            // fails, that slot is overwritten with Modify and keeps its index, and a failed Modify
            // yields -1. With no existing pattern, it is simply added.
            if (existing != null && !doc.HatchPatterns.Delete(existing.Index))
                patIdx = doc.HatchPatterns.Modify(hatchPatterns[0], existing.Index, true) ? existing.Index : -1;
            else
                patIdx = doc.HatchPatterns.Add(hatchPatterns[0]);

            if (patIdx < 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to register the hatch pattern in the document.");
                return;
            }

            // Create hatch from boundary
            var sampleHatches = Hatch.Create(boundaryPlaceholder, patIdx, 0.0, 1.0, tol);
            if (sampleHatches != null && sampleHatches.Length > 0)
            {
                DA.SetData(0, sampleHatches[0]);
                DA.SetData(1, name);
                DA.SetData(2, tempPath);
                Message = name;
            }
            else
            {
                // The name and path are still output, since the pattern was registered even though
                // no preview hatch came back.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Pattern was registered but Hatch.Create returned no geometry.");
                DA.SetData(1, name);
                DA.SetData(2, tempPath);
            }
        }

        protected override Bitmap Icon => Properties.Resources.hatch;

        public override Guid ComponentGuid =>
            new Guid("A1F83C92-7B5E-4D3A-9E01-6C8A4F2D7B10");

        public override GH_Exposure Exposure => GH_Exposure.primary;
    }
}
