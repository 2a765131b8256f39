/*
 * Adds a clipping plane to Rhino viewport previews and draws section hatches where that plane cuts
 * the input meshes. SolveInstance stores the plane origin, its optionally flipped normal, the
 * colours and the clipping flag in fields. It merges the valid meshes into one to set a preview
 * bounding box, and when clipping and section display are both on, it intersects that mesh with
 * the plane. The resulting polylines become solid and patterned hatches kept in two lists.
 * DrawViewportWires and DrawViewportMeshes read those fields later to add the plane and draw the
 * hatches. LoadDefaultHatchPatterns fills an empty document hatch table before a pattern is looked
 * up by index.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.DocObjects.Tables;
using Rhino.Geometry.Intersect;

namespace NorriNex
{
    public class ClippingPlaneHatchComponent : GH_Component
    {
        /// <summary>
        /// State shared between SolveInstance, which writes it, and the preview draw methods, which
        /// read it during redraws.
        /// </summary>
        Point3d _point; Vector3d _vector; bool _enableClipping;
        List<Hatch> _solidHatches; List<Hatch> _hatches;
        Color _solidColor; Color _hatchColor;

        /// <summary>
        /// Reset and rebuilt on every solve, then reported to Grasshopper through the ClippingBox
        /// override.
        /// </summary>
        BoundingBox _clippingBox = BoundingBox.Empty;

        /// <summary>
        /// Both hatch lists are created once here and only cleared afterwards, so the draw methods
        /// can iterate them before any solve has run.
        /// </summary>
        public ClippingPlaneHatchComponent() : base("Clipping Plane", "CPlane", "Clipping plane with section hatches", "Wizard", "D | Utils") {
            _hatches = new List<Hatch>();
            _solidHatches = new List<Hatch>();
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager) {
            pManager.AddPlaneParameter("Plane", "P", "Clipping plane", GH_ParamAccess.item, Plane.WorldXY);
            pManager.AddMeshParameter("Meshes", "M", "Meshes to intersect with plane", GH_ParamAccess.list);
            pManager.AddBooleanParameter("Enable Clipping", "EC", "Enable clipping plane display", GH_ParamAccess.item, false);
            pManager.AddBooleanParameter("Flip", "F", "Flip clipping plane direction", GH_ParamAccess.item, false);
            pManager.AddBooleanParameter("Show Section", "Ss", "Enable section", GH_ParamAccess.item, false);
            pManager.AddColourParameter("Section Color", "SC", "Color for solid hatch", GH_ParamAccess.item, Color.Empty);
            pManager.AddBooleanParameter("Show Hatch", "SH", "Show pattern hatch", GH_ParamAccess.item, false);
            pManager.AddIntegerParameter("Hatch Index", "HI", "Hatch pattern index", GH_ParamAccess.item, 1);
            pManager.AddNumberParameter("Hatch Scale", "HS", "Hatch pattern scale", GH_ParamAccess.item, 1.0);
            pManager.AddNumberParameter("Hatch Rotation", "HR", "Hatch pattern rotation (degrees)", GH_ParamAccess.item, 45.0);
            pManager.AddColourParameter("Hatch Color", "HC", "Color for pattern hatch", GH_ParamAccess.item, Color.Black);

            // Inputs 0, 2, 3 and 4 stay required, although each has a default value.
            pManager[1].Optional = true;
            pManager[5].Optional = true;
            pManager[6].Optional = true;
            pManager[7].Optional = true;
            pManager[8].Optional = true;
            pManager[9].Optional = true;
            pManager[10].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager) {
            pManager.AddCurveParameter("Sections", "S", "Curves from mesh-plane intersection", GH_ParamAccess.list);
            // Hides the section curves' own preview, so the viewport shows the clipping plane and
            // the hatches drawn by this component.
            pManager.HideParameter(0);
        }

        protected override void SolveInstance(IGH_DataAccess DA) {
            Plane plane = Plane.WorldXY;
            List<Mesh> meshes = new List<Mesh>();

            bool enableClipping = false;
            bool flip = false;
            bool showSection = false;
            Color solidColor = Color.Empty;
            bool showPattern = false;
            int hatchIndex = 1;
            double hatchScale = 1.0;
            double hatchRotDegrees = 45.0;
            Color patternColor = Color.Black;

            if (!DA.GetData(0, ref plane)) return;
            DA.GetDataList(1, meshes);
            DA.GetData(2, ref enableClipping);
            DA.GetData(3, ref flip);
            DA.GetData(4, ref showSection);
            DA.GetData(5, ref solidColor);
            DA.GetData(6, ref showPattern);
            DA.GetData(7, ref hatchIndex);
            DA.GetData(8, ref hatchScale);
            DA.GetData(9, ref hatchRotDegrees);
            DA.GetData(10, ref patternColor);

            _point = plane.Origin;
            // Flip negates the plane normal handed to AddClippingPlane, so the clipping plane
            // faces the opposite direction.
            _vector = flip ? -plane.ZAxis : plane.ZAxis;
            _enableClipping = enableClipping;
            _solidColor = solidColor;
            _hatchColor = patternColor;

            // Clearing on every solve keeps hatches from an earlier run from being drawn after the
            // inputs change or clipping is turned off.
            _hatches.Clear();
            _solidHatches.Clear();

            // bbox
            _clippingBox = BoundingBox.Empty;

            // Merging lets one intersection call cover every mesh. Null or invalid meshes are
            // skipped.
            Mesh mergedMesh = new Mesh();
            foreach (var mesh in meshes) {
                if (mesh != null && mesh.IsValid) {
                    mergedMesh.Append(mesh);
                }
            }

            // Starts from an empty box, so the result is the merged mesh's box grown by 1 unit on
            // each side.
            _clippingBox.Union(mergedMesh.GetBoundingBox(true));
            _clippingBox.Inflate(1);

            RhinoDoc doc = RhinoDoc.ActiveDoc;
            LoadDefaultHatchPatterns(doc);
            var hatchFill = doc.HatchPatterns;

            // Shows the name of the pattern at the requested index. The null-conditional yields
            // null when that table entry is null.
            Message = hatchFill[hatchIndex]?.Name;

            if (enableClipping) {
                if (showSection) {

                    Polyline[] plines = Intersection.MeshPlane(mergedMesh, plane);
                    var curves = new List<Curve>();
                    if (plines != null) {
                        foreach (var pl in plines) {
                            if (pl != null && pl.IsValid) curves.Add(pl.ToPolylineCurve());
                        }
                    }

                    if (curves != null) {

                        //Solid Hatch 
                        if (solidColor.A != 0 || solidColor.IsEmpty) {
                            // Uses pattern index 0 with rotation 0 and tolerance 0.001. When
                            // LoadDefaultHatchPatterns fills an empty table, index 0 is the Solid
                            // pattern.
                            Hatch[] solidHatches = Hatch.Create(curves, 0, 0, hatchScale, 0.001);
                            if (solidHatches != null) {
                                foreach (Hatch s in solidHatches) {
                                    if (s != null) {
                                        _solidHatches.Add(s);
                                    }
                                }
                            }
                        }

                        if (showPattern) {
                            // Converts the input from degrees to radians for Hatch.Create. For
                            // example, 45 becomes about 0.785.
                            double angleRad = RhinoMath.ToRadians(hatchRotDegrees);

                            // Selected Hatch
                            if (doc != null) {
                                // The index is raised to at least 1, so 0 or -3 becomes 1. It must
                                // also be below the pattern count, otherwise no pattern hatches
                                // are made.
                                int idx = Math.Max(1, hatchIndex);
                                if (idx < doc.HatchPatterns.Count) {

                                    Hatch[] hatches = Hatch.Create(curves, idx, angleRad, hatchScale, 0.001);
                                    if (hatches != null) {
                                        foreach (Hatch h in hatches){
                                            if (h != null) {
                                                _hatches.Add(h);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // The raw polylines are output only when clipping and section are both
                    // enabled. Otherwise the output stays empty.
                    DA.SetDataList(0, plines);
                }
            }
        }


        /// <summary>
        /// Adds the built-in patterns only when the table is completely empty. FindName also skips
        /// any pattern name already present, so no name is added twice.
        /// </summary>
        private void LoadDefaultHatchPatterns(RhinoDoc doc) {
            if (doc == null) return;

            if (doc.HatchPatterns.Count == 0) {
                var defaults = new HatchPattern[] {
                HatchPattern.Defaults.Solid,
                HatchPattern.Defaults.Hatch1, HatchPattern.Defaults.Hatch2, HatchPattern.Defaults.Hatch3,
                HatchPattern.Defaults.Dash, HatchPattern.Defaults.Grid, HatchPattern.Defaults.Grid60,
                HatchPattern.Defaults.Plus, HatchPattern.Defaults.Squares};

                foreach (var pat in defaults) {
                    if (pat == null) continue;
                    var existing = doc.HatchPatterns.FindName(pat.Name);
                    if (existing == null) {
                        doc.HatchPatterns.Add(pat);
                    }
                }
            }
        }


        /// <summary>
        /// Gives Grasshopper the preview extents so the clipping geometry falls inside the view
        /// bounds.
        /// </summary>
        public override BoundingBox ClippingBox => _clippingBox;

        /// <summary>
        /// Adds the clipping plane only while clipping is enabled, using the origin and normal
        /// saved by the last solve.
        /// </summary>
        public override void DrawViewportWires(IGH_PreviewArgs args) {
            if (_enableClipping) {
                args.Display.AddClippingPlane(_point, _vector);
            }
        }

        /// <summary>
        /// Draws the pattern hatches first, then the solid ones, each in its stored colour with a
        /// black boundary colour.
        /// </summary>
        public override void DrawViewportMeshes(IGH_PreviewArgs args)
        {
            foreach (Hatch c in _hatches)
            {
                if (c != null)
                {
                    args.Display.DrawHatch(c, _hatchColor, Color.Black);
                }
            }
             foreach (Hatch c in _solidHatches)
            {
                if (c != null)
                {
                    args.Display.DrawHatch(c, _solidColor, Color.Black);
                }
            }
        }
        public override Guid ComponentGuid => new Guid("528CFDC8-737F-4C33-9820-51E7F56EA8CD");

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override System.Drawing.Bitmap Icon => Properties.Resources.clip;
    }
}
