/*
 * Gathers every ArchitecturalSpaceComponent on the Grasshopper canvas and rebuilds its layout as
 * Rhino curves, along with each space's label. The curves are a boundary outline with filleted or
 * chamfered corners, door panels, door swing arcs, and wall-cut rectangles for doors and openings.
 * SolveInstance does this work only while the Up input is true. It reads each space's canvas
 * bounds and door and opening data, and builds the geometry in canvas coordinates with the helper
 * methods. It then mirrors every curve across the world ZX plane, so the canvas's downward Y
 * becomes Rhino's upward Y. Document add and delete events and per-space named callbacks expire
 * the solution so the outputs follow canvas changes, and RemovedFromDocument detaches the document
 * events.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Rhino.Runtime;

namespace NorriNex
{
    /// <summary>
    /// All outputs are trees whose branch {i} belongs to the i-th space found in the document's
    /// object list.
    /// </summary>
    public class ExtractAllSpaceGeometryComponent : GH_Component
    {
        /// <summary>
        /// Overwritten with each space's guid string during the registration loop, so after a solve
        /// it holds the guid of the last space listed. OnSpaceComponentChanged uses it as the
        /// parameter key it looks up.
        /// </summary>
        private string argumentName;
        /// <summary>
        /// Guids of spaces whose named callback is already registered. A false result from
        /// HashSet.Add stops a second registration, and HandleObjectsDeleted drops the guids of
        /// deleted spaces.
        /// </summary>
        private readonly HashSet<Guid> _registeredGuids = new HashSet<Guid>();


        // A flag to ensure we only subscribe to document events once.
        private bool _isSubscribedToDocEvents = false;

        public ExtractAllSpaceGeometryComponent()
          : base("Extract All Space Geometry", "ExtractAllGeos",
                "Extracts all geometry from all ArchitecturalSpaceComponents with correct orientation.", "Wizard", "A | Legacy") { }

        public override Guid ComponentGuid => new Guid("C4F6DA0C-CA9C-46CE-8F6E-1E5E98370EFA");

        public override GH_Exposure Exposure => GH_Exposure.obscure;
        protected override System.Drawing.Bitmap Icon => NorriNex.Properties.Resources.dshapes;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Gate input that defaults to false. While it is false, SolveInstance returns before
            // subscribing, registering callbacks or setting any output.
            pManager.AddBooleanParameter("Up", "Up", "", GH_ParamAccess.item, false);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Every tree is keyed by space index. GH_Structure.Append creates a branch only when
            // an item is added, so a space without doors or openings has no branch in those trees
            // rather than an empty one.
            pManager.AddCurveParameter("Space Bounds", "B", "The main boundary curve of each space.", GH_ParamAccess.tree);
            pManager.AddCurveParameter("Door Panels", "DP", "The line curves representing each door panel.", GH_ParamAccess.tree);
            pManager.AddCurveParameter("Door Arcs", "DA", "The arc curves representing each door swing.", GH_ParamAccess.tree);
            pManager.AddCurveParameter("Door Bounds", "DB", "The rectangular boundary curves (holes) for each door.", GH_ParamAccess.tree);
            pManager.AddCurveParameter("Opening Bounds", "OB", "The rectangular boundary curves (holes) for each opening.", GH_ParamAccess.tree);
            pManager.AddTextParameter("Labels", "L", "The label of each space.", GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            bool _up = false;

            DA.GetData(0, ref _up);

            if (!_up) return;


            var doc = OnPingDocument();
            // A component that is not placed in a document has no document, so there is nothing to
            // search or subscribe to.
            if (doc == null) return;


            // Subscribe to document events only once.
            if (!_isSubscribedToDocEvents)
            {
                // These handlers belong to this document; RemovedFromDocument detaches them and
                // resets the flag.
                doc.ObjectsAdded += HandleObjectsAdded;
                doc.ObjectsDeleted += HandleObjectsDeleted;
                _isSubscribedToDocEvents = true;
            }

            // The order of this list sets the branch index used in every output tree below.
            var spaceComponents = doc.Objects.OfType<ArchitecturalSpaceComponent>().ToList();

            if (!spaceComponents.Any())
            {
                // Outputs stay unset when no space exists, so downstream components receive
                // nothing.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "No ArchitecturalSpaceComponent found on the canvas.");
                return;
            }

            foreach (var component in spaceComponents)
            {
                argumentName = component.InstanceGuid.ToString();
                // Add returns false for a guid already seen, so each space gets one registration
                // unless its guid was removed when the space was deleted.
                if (_registeredGuids.Add(component.InstanceGuid))
                {
                    // Embedding the guid gives each space its own callback name, and each name
                    // routes to OnSpaceComponentChanged.
                    string callbackName = $"OnSpaceComponentChanged_{argumentName}";
                    HostUtils.RegisterNamedCallback(callbackName, OnSpaceComponentChanged);
                }
            }
            var spaceBoundsTree = new GH_Structure<GH_Curve>();
            var doorPanelsTree = new GH_Structure<GH_Curve>();
            var doorArcsTree = new GH_Structure<GH_Curve>();
            var doorOpeningsTree = new GH_Structure<GH_Curve>();
            var openingsTree = new GH_Structure<GH_Curve>();
            var labelsTree = new GH_Structure<GH_String>();

            // Reflection through the world ZX plane negates Y, so (5, 20, 0) becomes (5, -20, 0).
            // It is applied only after all geometry is built in canvas coordinates.
            var mirrorPlane = Transform.Mirror(Plane.WorldZX);

            for (int i = 0; i < spaceComponents.Count; i++)
            {
                var component = spaceComponents[i];
                var path = new GH_Path(i);

                // These are the component's on-canvas bounds, so every curve is in canvas units
                // with Y growing downward until the mirror step.
                var bounds = component.Attributes.Bounds;
                // The border thickness becomes the depth of every door and opening rectangle,
                // centered on the wall line.
                var wallThickness = component.BorderThickness;

                var spaceBoundary = CreateRhinoRoundedRectangle(bounds, component.CornerRadii, component.CornerStyles);
                spaceBoundsTree.Append(new GH_Curve(spaceBoundary), path);
                // The label shares the space's path but holds text, so the mirror step leaves it
                // untouched.
                labelsTree.Append(new GH_String(component.LabelText), path);

                foreach (var door in component.Doors)
                {

                    var correctHingePoint = GetHingePoint_YDown(door, bounds);


                    var doorLine = new LineCurve(correctHingePoint, GetDoorPanelEndPoint_YDown(door, correctHingePoint));

                    // Start and sweep come from the space component itself and are treated as
                    // degrees by CreateArcFromCanvasParams.
                    var (startAngle, sweepAngle) = component.GetDoorArcParameters(door);



                    // The swing radius is the door width, centered on the same hinge as the panel.
                    var doorArc = CreateArcFromCanvasParams(correctHingePoint, door.Width, startAngle, sweepAngle);



                    // The hole runs along the wall from the hinge for one door width, in the
                    // direction given by the door's VectorX or VectorY.
                    var doorOpeningRect = GetDoorOpeningRectangle(door, bounds, wallThickness);

                    var doorOpeningCurve = CanvasRectToRhinoCurve_YDown(doorOpeningRect);


                    doorPanelsTree.Append(new GH_Curve(doorLine), path);
                    doorArcsTree.Append(new GH_Curve(doorArc), path);
                    doorOpeningsTree.Append(new GH_Curve(doorOpeningCurve), path);
                }

                foreach (var opening in component.Openings)
                {

                    var openingRect = GetOpeningRectangle(opening, bounds, wallThickness);

                    var rhinoRect = CanvasRectToRhinoCurve_YDown(openingRect);
                    openingsTree.Append(new GH_Curve(rhinoRect), path);
                }
            }

            // Transform mutates each curve in place, so the trees handed to the outputs already
            // hold the mirrored geometry.
            foreach (var branch in spaceBoundsTree.Branches)
                foreach (var item in branch)
                {
                    item.Value.Transform(mirrorPlane);
                }
            foreach (var branch in doorPanelsTree.Branches)
                foreach (var item in branch)
                {
                    item.Value.Transform(mirrorPlane);
                }
            foreach (var branch in doorArcsTree.Branches)
                foreach (var item in branch)
                {
                    item.Value.Transform(mirrorPlane);
                }
            foreach (var branch in doorOpeningsTree.Branches)
                foreach (var item in branch)
                {
                    item.Value.Transform(mirrorPlane);
                }
            foreach (var branch in openingsTree.Branches)
                foreach (var item in branch)
                {
                    item.Value.Transform(mirrorPlane);
                }

            // Output indices follow the order used in RegisterOutputParams.
            DA.SetDataTree(0, spaceBoundsTree);
            DA.SetDataTree(1, doorPanelsTree);
            DA.SetDataTree(2, doorArcsTree);
            DA.SetDataTree(3, doorOpeningsTree);
            DA.SetDataTree(4, openingsTree);
            DA.SetDataTree(5, labelsTree);
        }
        /// <summary>
        /// Both branches call ExpireSolution(true), so any invocation of a registered named
        /// callback recomputes this component, whatever the parameters carry.
        /// </summary>
        private void OnSpaceComponentChanged(object sender, NamedParametersEventArgs e)
        {
            if (e.TryGetBool(argumentName, out bool upValue) && upValue)
            {
                ExpireSolution(true);
            }
            else ExpireSolution(true);
            
        }

        /// <summary>
        /// Only additions that include a space trigger a recompute. The new space's callback is
        /// registered on the next solve that runs with Up set to true.
        /// </summary>
        private void HandleObjectsAdded(object sender, GH_DocObjectEventArgs e)
        {
            // Check if any of the newly added objects are relevant.
            if (e.Objects.OfType<ArchitecturalSpaceComponent>().Any())
            {
                ExpireSolution(true);
            }
        }

        /// <summary>
        /// Handles the event when one or more objects are deleted.
        /// </summary>
        private void HandleObjectsDeleted(object sender, GH_DocObjectEventArgs e)
        {
            // Check if any of the objects being removed are ones we registered for.
            bool needsUpdate = e.Objects.Any(obj => _registeredGuids.Remove(obj.InstanceGuid));

            // Remove both tests membership and forgets the guid. Any stops at the first guid it
            // removes, and deleting spaces that were never registered leaves the outputs alone.
            if (needsUpdate)
            {
                // Update our tracking and refresh the component.
                ExpireSolution(true);
            }
        }
        /// <summary>
        /// Detaches from the document passed in. Resetting the flag lets a later solve in a
        /// document subscribe again.
        /// </summary>
        public override void RemovedFromDocument(GH_Document document)
        {
            // Unsubscribe from the events only if we are the ones who subscribed.
            if (_isSubscribedToDocEvents)
            {
                document.ObjectsAdded -= HandleObjectsAdded;
                document.ObjectsDeleted -= HandleObjectsDeleted;
                _isSubscribedToDocEvents = false;
            }

            // It's also important to call the base class method to ensure Grasshopper's own internal
            // cleanup logic is performed correctly.
            base.RemovedFromDocument(document);
        }

        #region Rhino & Geometry Helper Functions

        /// <summary>
        /// Converts a canvas `RectangleF` to a Rhino `Curve`, clamping the corner radii
        /// and building each corner as a fillet arc or a chamfer line.
        /// </summary>
        private static Curve CreateRhinoRoundedRectangle(RectangleF bounds, float[] radii, CornerStyle[] styles)
        {
            // No corner may exceed half the shorter side, and negative radii clamp to 0. For
            // example, bounds of 100×40 with radii [30, 10, 0, 50] clamp to [20, 10, 0, 20].
            var maxRadius = Math.Min(bounds.Width, bounds.Height) / 2;
            var clampedRadii = radii.Select(rad => Math.Max(0, Math.Min(rad, maxRadius))).ToArray();

            // When every corner is effectively sharp, a plain rectangle avoids building and
            // joining pieces.
            if (clampedRadii.All(rad => rad <= 1e-6))
            {
                return new Rectangle3d(Plane.WorldXY, new Point3d(bounds.Left, bounds.Top, 0), new Point3d(bounds.Right, bounds.Bottom, 0)).ToNurbsCurve();
            }

            // Corners run top-left, top-right, bottom-right, bottom-left, where Top is the smaller
            // Y. Index i of radii and styles belongs to corner i, so both arrays need at least
            // four entries.
            var canvasPoints = new Point3d[]
            {
                                new Point3d(bounds.Left, bounds.Top, 0),
                                new Point3d(bounds.Right, bounds.Top, 0),
                                new Point3d(bounds.Right, bounds.Bottom, 0),
                                new Point3d(bounds.Left, bounds.Bottom, 0)
            };

            var profileCurves = new List<Curve>();
            var groundPlane = Plane.WorldXY;

            // The first four entries are where each edge leaves corner i, and the last four are
            // where it stops before the next corner. For example, with a top-left radius of 20 at
            // (0,0), the top edge starts at (20,0) and the left edge ends at (0,20).
            var trimPoints = new[]
            {
                                canvasPoints[0] + new Vector3d(clampedRadii[0], 0, 0), canvasPoints[1] + new Vector3d(0, clampedRadii[1], 0),
                                canvasPoints[2] - new Vector3d(clampedRadii[2], 0, 0), canvasPoints[3] - new Vector3d(0, clampedRadii[3], 0),
                                canvasPoints[1] - new Vector3d(clampedRadii[1], 0, 0), canvasPoints[2] - new Vector3d(0, clampedRadii[2], 0),
                                canvasPoints[3] + new Vector3d(clampedRadii[3], 0, 0), canvasPoints[0] + new Vector3d(0, clampedRadii[0], 0)
            };

            // The edges are top, right, bottom and left. At a zero radius both ends land on the
            // corner, so adjacent edges meet without a corner piece.
            profileCurves.Add(new LineCurve(trimPoints[0], trimPoints[4]));
            profileCurves.Add(new LineCurve(trimPoints[1], trimPoints[5]));
            profileCurves.Add(new LineCurve(trimPoints[2], trimPoints[6]));
            profileCurves.Add(new LineCurve(trimPoints[3], trimPoints[7]));

            // Entry i is where the edge arriving at corner i ends. Paired with trimPoints[i], it
            // gives the two ends of corner piece i.
            var cornerArcs = new[]
            {
                // Corner 3→0
                trimPoints[7],
                // Corner 0→1
                trimPoints[4],
                // Corner 1→2
                trimPoints[5],
                // Corner 2→3
                trimPoints[6]
            };

            // Each center sits r in from both sides of its corner, moving inward in Y-down terms.
            // For example, a top-left radius of 20 at (0,0) gives the center (20,20).
            var cornerCenters = new[]
            {
                                canvasPoints[0] + new Vector3d(clampedRadii[0], clampedRadii[0], 0),
                                canvasPoints[1] + new Vector3d(-clampedRadii[1], clampedRadii[1], 0),
                                canvasPoints[2] + new Vector3d(-clampedRadii[2], -clampedRadii[2], 0),
                                canvasPoints[3] + new Vector3d(clampedRadii[3], -clampedRadii[3], 0)
            };

            for (int i = 0; i < 4; i++)
            {
                if (clampedRadii[i] > 1e-6)
                {
                    if (styles[i] == CornerStyle.Fillet)
                    {
                        var circle = new Circle(groundPlane, cornerCenters[i], clampedRadii[i]);
                        double t;
                        // The circle point closest to the sharp corner lies at the middle of the
                        // quarter arc, so the three-point arc bulges toward the corner. For center
                        // (20,20) and radius 20, that point is about (5.86, 5.86).
                        circle.ClosestParameter(canvasPoints[i], out t);
                        var arcControlPoint = circle.PointAt(t);

                        var arc = new Arc(cornerArcs[i], arcControlPoint, trimPoints[i]);
                        profileCurves.Add(new ArcCurve(arc));
                    }
                    else
                    {
                        // Any style other than Fillet gets a straight chamfer between the same two
                        // points.
                        profileCurves.Add(new LineCurve(cornerArcs[i], trimPoints[i]));
                    }
                }
            }

            // Null or invalid pieces are dropped before joining with a 1.0-unit tolerance. Only
            // the first joined curve is returned, after MakeClosed closes any gap within that
            // tolerance, and null comes back when nothing joined.
            var joined = Curve.JoinCurves(profileCurves.Where(s => s != null && s.IsValid), 1.0, false);
            if (joined != null && joined.Length > 0)
            {
                joined[0].MakeClosed(1.0);
                return joined[0];
            }

            return null;
        }

        /// <summary>
        /// Creates a Rhino `ArcCurve` from parameters typically used in canvas rendering.
        /// This correctly accounts for the Y-axis inversion in the UI.
        /// </summary>
        private static ArcCurve CreateArcFromCanvasParams(Rhino.Geometry.Point3d center, double radius, float startAngleDegrees, float sweepAngleDegrees)
        {

            // No Y flip happens here; the arc stays in canvas orientation until SolveInstance
            // mirrors it.
            var hingePlane = new Plane(center, Vector3d.ZAxis);


            var circle = new Circle(hingePlane, radius);


            double rhinoStartAngle = Rhino.RhinoMath.ToRadians(startAngleDegrees);
            // The end angle is start plus sweep. For example, start 90° with sweep 90° gives the
            // interval [π/2, π], a quarter circle.
            double rhinoEndAngle = Rhino.RhinoMath.ToRadians(startAngleDegrees + sweepAngleDegrees);


            var arc = new Arc(circle, new Interval(rhinoStartAngle, rhinoEndAngle));
            return new ArcCurve(arc);
        }
        #endregion

        #region Canvas-to-Rhino Conversion Helpers

        /// <summary>
        /// Converts a point from the Canvas coordinate system to the Rhino coordinate system.
        /// </summary>
        /// <param name="pt">The point in Canvas coordinates (Y-down).</param>
        /// <returns>The corresponding point in Rhino's model space (Z-is-up).</returns>
        private static Point3d CanvasToRhinoPoint_YDown(PointF pt) => new Point3d(pt.X, pt.Y, 0);

        /// <summary>
        /// Converts a canvas `RectangleF` to an accurate Rhino `Curve`.
        /// </summary>
        private static Curve CanvasRectToRhinoCurve_YDown(RectangleF rect)
        {
            // The top-left corner of the canvas rect becomes a corner of the new rect
            var p1 = CanvasToRhinoPoint_YDown(new PointF(rect.Left, rect.Top));
            // The bottom-right corner of the canvas rect becomes the diagonal corner
            var p2 = CanvasToRhinoPoint_YDown(new PointF(rect.Right, rect.Bottom));

            // A Rectangle3d defined by two corner points is a perfect representation.
            return new Rectangle3d(Plane.WorldXY, p1, p2).ToNurbsCurve();
        }

        #endregion

        #region Door and Opening Geometry Helpers (All Y-Down Corrected)

        /// <summary>
        /// RelativePosition is a fraction along the edge, measured from its left or top end. For
        /// example, bounds starting at x 10 with width 200 and position 0.25 put a top-edge hinge
        /// at x 60. Unknown edges fall to the top case.
        /// </summary>
        private static PointF GetHingePointCanvas(Door door, RectangleF b)
        {
            switch (door.Edge)
            {
                case EdgeLocation.Top:
                default: return new PointF(b.Left + (b.Width * door.RelativePosition), b.Top);
                case EdgeLocation.Bottom: return new PointF(b.Left + (b.Width * door.RelativePosition), b.Bottom);
                case EdgeLocation.Left: return new PointF(b.Left, b.Top + (b.Height * door.RelativePosition));
                case EdgeLocation.Right: return new PointF(b.Right, b.Top + (b.Height * door.RelativePosition));
            }
        }
        /// <summary>
        /// Only Z is added here; the Y flip is left to the mirror step.
        /// </summary>
        private static Point3d GetHingePoint_YDown(Door door, RectangleF b) => CanvasToRhinoPoint_YDown(GetHingePointCanvas(door, b));

        /// <summary>
        /// The panel stands perpendicular to the wall and is one door width long. With IsOpenInward
        /// it points into the space: down from the top edge in Y-down terms, up from the bottom,
        /// right from the left and left from the right. Otherwise it points outward.
        /// </summary>
        private static Point3d GetDoorPanelEndPoint_YDown(Door door, Point3d hinge)
        {
            var panelLength = door.Width;
            switch (door.Edge)
            {
                case EdgeLocation.Top:
                default: return hinge + new Vector3d(0, door.IsOpenInward ? panelLength : -panelLength, 0);
                case EdgeLocation.Bottom: return hinge + new Vector3d(0, door.IsOpenInward ? -panelLength : panelLength, 0);
                case EdgeLocation.Left: return hinge + new Vector3d(door.IsOpenInward ? panelLength : -panelLength, 0, 0);
                case EdgeLocation.Right: return hinge + new Vector3d(door.IsOpenInward ? -panelLength : panelLength, 0, 0);
            }
        }

        /// <summary>
        /// This point runs along the edge, not across it. The sign of VectorX (top and bottom) or
        /// VectorY (left and right) picks the direction, and zero counts as negative. For example,
        /// hinge x 60, width 30 and VectorX 0 give x 30.
        /// </summary>
        private static PointF GetCorrectCanvasArcEndPoint(Door door, PointF hinge)
        {
            var panelLength = door.Width;
            if(door.Edge==EdgeLocation.Top|| door.Edge == EdgeLocation.Bottom)
            {
                var directionX = (door.VectorX > 0) ? 1 : -1;
                return new PointF(hinge.X+(panelLength*directionX), hinge.Y);
            } else
            {
                var directionY = (door.VectorY > 0) ? 1 : -1;
                return new PointF(hinge.X, (panelLength * directionY)+ hinge.Y);
            }
        }

        /// <summary>
        /// The rectangle spans from the hinge to that end point along the wall and is wallThickness
        /// deep, centered on the edge line. Continuing the example, a top edge at y 0 with
        /// thickness 10 gives (30, -5, 30, 10). An edge outside the four cases gives an empty
        /// rectangle.
        /// </summary>
        private static RectangleF GetDoorOpeningRectangle(Door door, RectangleF bounds, float wallThickness)
        {
            var hingePoint = GetHingePointCanvas(door, bounds);
            var correctArcEndPoint = GetCorrectCanvasArcEndPoint(door, hingePoint);
            switch (door.Edge)
            {
                case EdgeLocation.Top: return new RectangleF(Math.Min(hingePoint.X, correctArcEndPoint.X),bounds.Top-wallThickness/2,Math.Abs(correctArcEndPoint.X-hingePoint.X),wallThickness);
                case EdgeLocation.Bottom: return new RectangleF(Math.Min(hingePoint.X, correctArcEndPoint.X), bounds.Bottom - wallThickness / 2, Math.Abs(correctArcEndPoint.X - hingePoint.X), wallThickness);
                case EdgeLocation.Left: return new RectangleF(bounds.Left-wallThickness/2, Math.Min(hingePoint.Y, correctArcEndPoint.Y), wallThickness, Math.Abs(correctArcEndPoint.Y - hingePoint.Y));
                case EdgeLocation.Right: return new RectangleF(bounds.Right-wallThickness/2, Math.Min(hingePoint.Y, correctArcEndPoint.Y), wallThickness, Math.Abs(correctArcEndPoint.Y - hingePoint.Y));
                default: return RectangleF.Empty;
            }
        }

        /// <summary>
        /// Openings are centered on their edge point, whereas doors start at the hinge. The first
        /// switch maps unknown edges to the top edge, but the second returns an empty rectangle for
        /// them.
        /// </summary>
        private static RectangleF GetOpeningRectangle(Opening opening, RectangleF bounds, float wallThickness)
        {
            PointF edgePoint;
            switch (opening.Edge)
            {
                case EdgeLocation.Top:
                default: edgePoint = new PointF(bounds.Left + (bounds.Width * opening.RelativePosition), bounds.Top); break;
                case EdgeLocation.Bottom: edgePoint = new PointF(bounds.Left + (bounds.Width * opening.RelativePosition), bounds.Bottom); break;
                case EdgeLocation.Left: edgePoint = new PointF(bounds.Left, bounds.Top + (bounds.Height * opening.RelativePosition)); break;
                case EdgeLocation.Right: edgePoint = new PointF(bounds.Right, bounds.Top + (bounds.Height * opening.RelativePosition)); break;
            }
            switch (opening.Edge)
            {
                // For example, edge point x 60, width 40 and thickness 10 on a top edge at y 0
                // give (40, -5, 40, 10).
                case EdgeLocation.Top: return new RectangleF(edgePoint.X - (opening.Width / 2), bounds.Top - (wallThickness / 2), opening.Width, wallThickness);
                case EdgeLocation.Bottom: return new RectangleF(edgePoint.X - (opening.Width / 2), bounds.Bottom - (wallThickness / 2), opening.Width, wallThickness);
                case EdgeLocation.Left: return new RectangleF(bounds.Left - (wallThickness / 2), edgePoint.Y - (opening.Width / 2), wallThickness, opening.Width);
                case EdgeLocation.Right: return new RectangleF(bounds.Right - (wallThickness / 2), edgePoint.Y - (opening.Width / 2), wallThickness, opening.Width);
                default: return RectangleF.Empty;
            }
        }
        #endregion
    }
}
