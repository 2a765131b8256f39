/*
 * Builds one multi-pattern hatch library from several tile boundaries. When Run is true, each
 * input curve or point goes to every boundary whose XY bounding box, widened by the model
 * tolerance, contains its midpoint. HatchPatternUtils then turns each non-empty group into pattern
 * lines. All groups are written to a single .pat file, which is read back with
 * HatchPattern.ReadFromFile, and the parsed patterns replace same-named patterns in the active
 * document. A list of resolved names, kept index-aligned with the boundaries, links each boundary
 * to its registered pattern so a preview hatch and name are output on branch {i}.
 */
#nullable disable
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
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
    public class HatchLibraryMakerComponent : GH_Component
    {
        public HatchLibraryMakerComponent()
            : base(
                "Hatch Library Maker",
                "HatchLib",
                "Creates a multi-pattern .pat hatch library from boundary rectangles and a flat list of curves/points. Each curve is auto-assigned to the boundary whose bounding box contains its midpoint.",
                "Wizard",
                "B | Extra")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Boundaries", "B", "Closed rectangular boundary curves — one per pattern tile.", GH_ParamAccess.list);
            pManager.AddGeometryParameter("Geometry", "G", "Flat list of curves and/or points. Each is auto-assigned to the boundary whose bounding box contains it.", GH_ParamAccess.list);
            pManager.AddTextParameter("Names", "N", "Pattern names (one per boundary, index-matched). Defaults to Pattern_01, Pattern_02, … for missing entries.", GH_ParamAccess.list);
            pManager.AddTextParameter("Descriptions", "D", "Optional descriptions (one per boundary, index-matched).", GH_ParamAccess.list);
            pManager.AddNumberParameter("Scale", "S", "Scale multiplier applied to tile geometry.", GH_ParamAccess.item, 1.0);
            pManager.AddNumberParameter("Pat Scale Info", "PS", "Value written into the ;%SCALE metadata comment. Defaults to the Scale value if unset.", GH_ParamAccess.item, 0.0);
            pManager.AddTextParameter("File Path", "F", "Output .pat file path. If empty, a temp path is used.", GH_ParamAccess.item, "");
            pManager.AddBooleanParameter("Run", "R", "Set to True to execute.", GH_ParamAccess.item, false);

            // Inputs 2 to 6 (names, descriptions, scale, pattern scale info, path) may be left
            // unwired; boundaries, geometry and Run are required.
            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;
            pManager[5].Optional = true;
            pManager[6].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGeometryParameter("Hatches", "H", "Hatch preview geometry — one branch per boundary.", GH_ParamAccess.tree);
            pManager.AddTextParameter("Names", "N", "Resolved (cleaned, de-duplicated) pattern names — one branch per boundary.", GH_ParamAccess.tree);
            pManager.AddTextParameter("File Path", "F", "Path to the generated .pat library file.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            bool run = false;
            // Run sits at input 7; while it is false the component only shows Idle, so no file is
            // written and the document is untouched.
            DA.GetData(7, ref run);

            if (!run)
            {
                Message = "Idle";
                return;
            }

            var boundaries = new List<Curve>();
            if (!DA.GetDataList(0, boundaries) || boundaries.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No boundaries supplied.");
                return;
            }

            var ghGeoms = new List<IGH_GeometricGoo>();
            if (!DA.GetDataList(1, ghGeoms) || ghGeoms.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No geometry supplied.");
                return;
            }

            // Inputs are normalised to either a Curve or a Point3d, the two kinds passed to
            // GetMidPoint and GetPatternLines; curves are duplicated, lines and arcs become
            // LineCurve and ArcCurve, and anything that casts to neither is dropped without a
            // message.
            var allGeoms = new List<object>();
            foreach (var g in ghGeoms)
            {
                if (g == null) continue;
                if (g is GH_Curve ghCurve && ghCurve.Value != null) allGeoms.Add(ghCurve.Value.DuplicateCurve());
                else if (g is GH_Point ghPt) allGeoms.Add(ghPt.Value);
                else if (g is GH_Line ghLine) allGeoms.Add(new LineCurve(ghLine.Value));
                else if (g is GH_Arc ghArc) allGeoms.Add(new ArcCurve(ghArc.Value));
                else if (g.CastTo<Curve>(out var crv) && crv != null) allGeoms.Add(crv.DuplicateCurve());
                else if (g.CastTo<Point3d>(out var pt)) allGeoms.Add(pt);
            }

            var names = new List<string>();
            DA.GetDataList(2, names);

            var descriptions = new List<string>();
            DA.GetDataList(3, descriptions);

            double scale = 1.0;
            DA.GetData(4, ref scale);
            // A zero or negative scale falls back to 1.0.
            if (scale <= 0) scale = 1.0;

            double patScaleInfo = 0.0;
            DA.GetData(5, ref patScaleInfo);
            // An unset pattern scale info (default 0) copies the scale, so Scale 2 with PS unwired
            // writes 2 into the metadata.
            if (patScaleInfo <= 0) patScaleInfo = scale;

            string path = "";
            DA.GetData(6, ref path);
            // An empty path writes HatchLibrary.pat in the temp folder; otherwise .pat is appended
            // only if missing, so "tiles" becomes "tiles.pat" while "tiles.PAT" is kept as is.
            if (string.IsNullOrWhiteSpace(path))
                path = Path.Combine(Path.GetTempPath(), "HatchLibrary.pat");
            if (!path.EndsWith(".pat", StringComparison.OrdinalIgnoreCase))
                path += ".pat";

            string unitStr = HatchPatternUtils.GetUnitString();
            var doc = RhinoDoc.ActiveDoc;
            // The model tolerance, or 0.001 without an active document, both widens each boundary
            // box for assignment and is passed to Hatch.Create.
            double tol = doc?.ModelAbsoluteTolerance ?? 0.001;

            // Build the combined .pat file
            var allLines = new List<string> { ";%VERSION=3.0", "" };
            // assignedNames keeps pattern names unique within the file; resolvedBranchNames gets
            // exactly one entry per boundary, null where nothing was assigned, so index i still
            // matches boundary i in the output loop.
            var assignedNames = new HashSet<string>();
            var resolvedBranchNames = new List<string>();

            for (int i = 0; i < boundaries.Count; i++)
            {
                BoundingBox bb = boundaries[i].GetBoundingBox(true);
                Point3d bmin = bb.Min;
                Point3d bmax = bb.Max;

                // Only X and Y are compared, so Z is ignored; a geometry whose midpoint lies in
                // two overlapping boxes goes into both patterns, one outside every box goes into
                // none, and invalid midpoints are excluded.
                var assignedGeoms = allGeoms
                    .Where(obj =>
                    {
                        Point3d m = HatchPatternUtils.GetMidPoint(obj);
                        if (!m.IsValid) return false;
                        return m.X >= bmin.X - tol && m.X <= bmax.X + tol &&
                               m.Y >= bmin.Y - tol && m.Y <= bmax.Y + tol;
                    })
                    .ToList();

                if (assignedGeoms.Count == 0)
                {
                    resolvedBranchNames.Add(null);
                    continue;
                }

                // Missing names default to Pattern_NN with a two-digit, one-based index, so
                // boundary 0 gives Pattern_01; the same text is the fallback handed to
                // CleanPatternName.
                string rawName = i < names.Count ? names[i] : $"Pattern_{i + 1:D2}";
                string cleaned = HatchPatternUtils.CleanPatternName(rawName, $"Pattern_{i + 1:D2}");
                string baseName = cleaned;
                int dup = 1;
                // Repeated names get a numeric suffix built from the base name: if Hatch is taken
                // the next becomes Hatch_1, and a third tries Hatch, then Hatch_1, and settles on
                // Hatch_2.
                while (assignedNames.Contains(cleaned))
                    cleaned = $"{baseName}_{dup++}";
                assignedNames.Add(cleaned);
                resolvedBranchNames.Add(cleaned);

                string description = i < descriptions.Count ? descriptions[i] : "";
                var lines = HatchPatternUtils.GetPatternLines(assignedGeoms, boundaries[i], cleaned, description, unitStr, scale, patScaleInfo);
                // When no lines come back, nothing is written for this boundary, although its name
                // stays reserved in assignedNames.
                if (lines.Count == 0) continue;

                allLines.AddRange(lines);
                allLines.Add("");
            }

            // Write the combined file
            try
            {
                // Missing parent folders are created first, lines are joined with \n, and any
                // exception ends the solve with an error before anything is parsed or registered.
                string dir = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                    Directory.CreateDirectory(dir);
                File.WriteAllText(path, string.Join("\n", allLines));
            }
            catch (Exception ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Failed to write .pat file: {ex.Message}");
                return;
            }

            // Parse all patterns back and register in the doc
            var parsedPatterns = HatchPattern.ReadFromFile(path, true);
            // If nothing parses from the written file, only the path output is set.
            if (parsedPatterns == null || parsedPatterns.Length == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No patterns could be parsed from the generated .pat file.");
                DA.SetData(2, path);
                return;
            }

            var registeredPatterns = new Dictionary<string, int>();
            // Without an active document the dictionary stays empty, so every boundary is skipped
            // below and only the path and the pattern count are output.
            if (doc != null)
            {
                foreach (var pat in parsedPatterns)
                {
                    // A document pattern with the same name is deleted before the parsed one is
                    // added, and the new index is stored by name for the per-boundary lookup.
                    var existing = doc.HatchPatterns.FindName(pat.Name);
                    if (existing != null)
                        doc.HatchPatterns.Delete(existing.Index);
                    int idx = doc.HatchPatterns.Add(pat);
                    registeredPatterns[pat.Name] = idx;
                }
            }

            // Build per-boundary hatch output trees
            var hatchTree = new GH_Structure<IGH_GeometricGoo>();
            var nameTree = new GH_Structure<GH_String>();

            for (int i = 0; i < boundaries.Count; i++)
            {
                string branchName = i < resolvedBranchNames.Count ? resolvedBranchNames[i] : null;
                // Boundaries that got no geometry, or whose name matches no registered pattern,
                // leave no branch.
                if (branchName == null || !registeredPatterns.TryGetValue(branchName, out int patIdx))
                    continue;

                // The branch path keeps the boundary's input index, so branch numbers have gaps
                // where boundaries were skipped.
                var path2 = new GH_Path(i);
                // The preview hatches the boundary itself with rotation 0 and scale 1; only the
                // first hatch is kept, and the name is appended only when a hatch exists, so both
                // trees share the same branches.
                var hatches = Hatch.Create(boundaries[i], patIdx, 0.0, 1.0, tol);
                if (hatches != null && hatches.Length > 0)
                {
                    hatchTree.Append(GH_Convert.ToGeometricGoo(hatches[0]), path2);
                    nameTree.Append(new GH_String(branchName), path2);
                }
            }

            DA.SetDataTree(0, hatchTree);
            DA.SetDataTree(1, nameTree);
            DA.SetData(2, path);
            // The count is of patterns parsed from the file, which can exceed the number of
            // branches output.
            Message = $"{parsedPatterns.Length} patterns";
        }

        protected override Bitmap Icon => Properties.Resources.multi_hatch;

        public override Guid ComponentGuid =>
            new Guid("B2E94DA3-8C6F-4E4B-AF12-7D9B5E3C8A21");

        public override GH_Exposure Exposure => GH_Exposure.primary;
    }
}
