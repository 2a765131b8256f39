using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace NorriNex
{
    /// <summary>
    /// Builds one tooth outline (tip arc, right flank, root fillet and root arc, left flank),
    /// copies it Z times about the origin and joins the copies into the gear outline.
    /// </summary>
    public class SpurGearComponent : GH_Component
    {
        /// <summary>
        /// Set as a side effect of CreateToothProfile and read back in SolveInstance, so they must
        /// be assigned before SetData runs.
        /// </summary>
        private Curve debugInvoluteCurve;
        /// <summary>
        /// Only reassigned when the root circle lies inside the base circle; otherwise it keeps the
        /// curve from an earlier solve, or null.
        /// </summary>
        private Curve debugTrochoidCurve;

        public SpurGearComponent()
          : base("Gear Generator", "Gear",
              "Generate involute gear profile with trochoid root fillet",
              "Fennec", "Gear")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("Module", "M", "Gear module", GH_ParamAccess.item, 1.0);
            pManager.AddNumberParameter("Pressure Angle", "PA", "Pressure angle in degrees", GH_ParamAccess.item, 20.0);
            pManager.AddIntegerParameter("Teeth Count", "Z", "Number of teeth", GH_ParamAccess.item, 20);
            pManager.AddNumberParameter("Profile Shift", "X", "Profile shift coefficient", GH_ParamAccess.item, 0.0);
            pManager.AddNumberParameter("Rotation", "R", "Rotation angle in degrees", GH_ParamAccess.item, 0.0);
            pManager.AddIntegerParameter("Points Count", "N", "Number of points for involute curve", GH_ParamAccess.item, 50);
            pManager.AddNumberParameter("Root Fillet Radius", "RF", "Root fillet radius (fraction of module)", GH_ParamAccess.item, 0.3);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Gear Profile", "G", "Generated gear profile curve", GH_ParamAccess.item);
            pManager.AddPointParameter("Pitch Point", "PP", "Pitch point", GH_ParamAccess.item);
            pManager.AddPointParameter("Base Point", "BP", "Base point", GH_ParamAccess.item);
            pManager.AddNumberParameter("Reference Diameter", "RD", "Reference diameter", GH_ParamAccess.item);
            pManager.AddNumberParameter("Base Diameter", "BD", "Base diameter", GH_ParamAccess.item);
            pManager.AddNumberParameter("Tip Diameter", "TD", "Tip diameter", GH_ParamAccess.item);
            pManager.AddNumberParameter("Root Diameter", "ROD", "Root diameter", GH_ParamAccess.item);
            pManager.AddCurveParameter("Debug Involute", "DI", "Debug involute curve", GH_ParamAccess.item);
            pManager.AddCurveParameter("Debug Trochoid", "DT", "Debug trochoid curve", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Input variables
            double module = 1.0;
            double pressureAngleDeg = 20.0;
            int teethCount = 20;
            double profileShift = 0.0;
            double rotationDeg = 0.0;
            int pointsCount = 50;
            double rootFilletRadius = 0.3;

            // Retrieve input data
            if (!DA.GetData(0, ref module)) return;
            if (!DA.GetData(1, ref pressureAngleDeg)) return;
            if (!DA.GetData(2, ref teethCount)) return;
            if (!DA.GetData(3, ref profileShift)) return;
            if (!DA.GetData(4, ref rotationDeg)) return;
            if (!DA.GetData(5, ref pointsCount)) return;
            if (!DA.GetData(6, ref rootFilletRadius)) return;

            // Calculate gear parameters
            double pitchDiameter = teethCount * module;
            // Example with M=1, Z=20, X=0: pitch diameter 20, addendum 1, dedendum 1.25, tip
            // diameter 22, root diameter 17.5. A shift X moves both addendum and dedendum by X·M,
            // so tip and root diameters both grow by 2·X·M.
            double addendum = (1 + profileShift) * module;
            double dedendum = (1.25 - profileShift) * module; // Standard: 1.25 addendum + dedendum
            double tipDiameter = pitchDiameter + 2 * addendum;
            double rootDiameter = pitchDiameter - 2 * dedendum;

            // For PA=20 the cosine is about 0.9397, giving a base diameter of about 18.79 on a
            // pitch diameter of 20.
            double baseDiameter = pitchDiameter * Math.Cos(Math.PI * pressureAngleDeg / 180.0);
            double basePitch = Math.PI * module;
            // Half the circular pitch plus the widening from the shift; M=1, X=0 gives about
            // 1.5708.
            double toothThickness = basePitch / 2 + 2 * profileShift * module * Math.Tan(Math.PI * pressureAngleDeg / 180.0);
            // Arc length over diameter is half the angle the tooth spans on the reference circle:
            // 1.5708 / 20 ≈ 0.0785 rad, about 4.5°, which is 90°/Z when X=0.
            double halfToothAngle = toothThickness / pitchDiameter;

            // Generate single tooth profile
            Curve singleToothProfile = CreateToothProfile(module, pressureAngleDeg, teethCount,
                profileShift, rootFilletRadius, pointsCount, halfToothAngle);

            if (singleToothProfile == null)
                return;

            // Create full gear by repeating tooth profile
            Curve gearProfile = CreateFullGear(singleToothProfile, teethCount);

            // Apply rotation
            if (Math.Abs(rotationDeg) > 0.001)
            {
                Transform rotation = Transform.Rotation(Math.PI * rotationDeg / 180.0, Point3d.Origin);
                gearProfile?.Transform(rotation);
            }

            // Calculate points and diameters for output
            double pitchRadius = pitchDiameter / 2;
            double baseRadius = baseDiameter / 2;
            // Both points lie on the +X axis turned by R; they do not depend on the tooth
            // geometry.
            Point3d pitchPoint = new Point3d(pitchRadius * Math.Cos(Math.PI * rotationDeg / 180.0),
                pitchRadius * Math.Sin(Math.PI * rotationDeg / 180.0), 0);
            Point3d basePoint = new Point3d(baseRadius * Math.Cos(Math.PI * rotationDeg / 180.0),
                baseRadius * Math.Sin(Math.PI * rotationDeg / 180.0), 0);

            // Set outputs
            DA.SetData(0, gearProfile);
            DA.SetData(1, pitchPoint);
            DA.SetData(2, basePoint);
            DA.SetData(3, pitchDiameter);
            DA.SetData(4, baseDiameter);
            DA.SetData(5, tipDiameter);
            DA.SetData(6, rootDiameter);
            DA.SetData(7, debugInvoluteCurve);
            DA.SetData(8, debugTrochoidCurve);
        }

        /// <summary>
        /// Create a single tooth profile of the gear
        /// </summary>
        private Curve CreateToothProfile(double module, double pressureAngle, int teethCount,
            double profileShift, double rootFilletRadius, int pointsCount, double halfToothAngle)
        {
            // Calculate basic dimensions
            double pitchDiameter = teethCount * module;
            double addendum = (1 + profileShift) * module;
            double dedendum = (1.25 - profileShift) * module;
            double tipRadius = pitchDiameter / 2 + addendum;     // Tip radius
            double rootRadius = pitchDiameter / 2 - dedendum;    // Root radius
            double baseRadius = pitchDiameter / 2 * Math.Cos(Math.PI * pressureAngle / 180.0);  // Base circle radius

            // Collection to store curve segments
            List<Curve> segments = new List<Curve>();

            // 1. Create right involute curve (from base to tip)
            Curve rightInvolute = CreateInvoluteCurve(baseRadius, tipRadius, pointsCount, true);
            // This refers to the same object as rightInvolute, so the rotation below also moves
            // it, while the later trim assigns a new curve and leaves this one at full length.
            debugInvoluteCurve = rightInvolute;
            // 2. Create left involute curve (from base to tip)
            Curve leftInvolute = CreateInvoluteCurve(baseRadius, tipRadius, pointsCount, false);

            if (rightInvolute == null || leftInvolute == null)
                return null;

            // 3. Position involutes at correct angular positions in circular pitch
            double involuteAngle = Math.Tan(Math.PI * pressureAngle / 180.0) - Math.PI * pressureAngle / 180.0;  // Involute function: the flank turns this much from base to pitch circle
            Transform rotateRight = Transform.Rotation(halfToothAngle + involuteAngle, Point3d.Origin);
            Transform rotateLeft = Transform.Rotation(-halfToothAngle - involuteAngle, Point3d.Origin);
            // Z=20 gives 0.3142 rad. Applied only to left-flank points, it moves them to the
            // following tooth, so the root arc spans the gap on the right side of this tooth.
            Transform nextTooth = Transform.Rotation(2 * Math.PI / teethCount, Point3d.Origin);  // The root arc ends at the next tooth's left flank

            rightInvolute.Transform(rotateRight);
            leftInvolute.Transform(rotateLeft);
            // When the root circle is at or outside the base circle, the flanks begin inside it,
            // so each is cut where it first meets the root circle and the part out to the tip is
            // kept.
            if (rootRadius >= baseRadius)
            {
                rightInvolute = TrimToRadius(rightInvolute, rootRadius);
                leftInvolute = TrimToRadius(leftInvolute, rootRadius);
            }

            // 4. Adjust both involute endpoints to the same radius (tip diameter)
            Point3d rightTipEnd = rightInvolute.PointAtEnd;
            Point3d leftTipEnd = leftInvolute.PointAtEnd;

            // Ensure both tip points have the same radius
            rightTipEnd = AdjustPointToRadius(rightTipEnd, tipRadius);
            leftTipEnd = AdjustPointToRadius(leftTipEnd, tipRadius);

            // 5. Create top arc connecting the two involute endpoints
            Curve topArc = CreateTipArc(leftTipEnd, rightTipEnd, tipRadius);
            if (topArc != null)
            {
                // Segments are listed in the order they meet around the tooth: tip arc, right
                // flank, right trochoid, root arc, left trochoid, left flank.
                segments.Add(topArc);     // Add properly aligned top arc first
            }
            segments.Add(rightInvolute);  // Add right flank

            // 6. Get the inner endpoints of the involutes
            Point3d rightInvoluteStart = rightInvolute.PointAtStart;
            Point3d leftInvoluteStart = leftInvolute.PointAtStart;

            // 7. Trochoid only extends when the root circle lies inside the base circle
            if (rootRadius < baseRadius)
            {
                // 8. Create trochoid curve using involute start point and root
                Curve rightTrochoid = CreateTrochoidCurve(baseRadius, rootRadius, rootFilletRadius * module,
                    rightInvoluteStart, halfToothAngle, pointsCount / 2, false);
                debugTrochoidCurve = rightTrochoid;
                Curve leftTrochoid = CreateTrochoidCurve(baseRadius, rootRadius, rootFilletRadius * module,
                    leftInvoluteStart, -halfToothAngle, pointsCount / 2, true);
                if (rightTrochoid != null) segments.Add(rightTrochoid);  // Add right trochoid
                // The root arc needs both trochoid end points, so it is skipped when either
                // trochoid is null.
                if (rightTrochoid != null && leftTrochoid != null)
                {
                    Point3d rightRootEnd = rightTrochoid.PointAtEnd;
                    Point3d leftRootEnd = leftTrochoid.PointAtEnd;

                    // Create root arc with the root radius
                    Curve rootArc = CreateRootArc(rightRootEnd, nextTooth * leftRootEnd, rootRadius);
                    if (rootArc != null)
                        segments.Add(rootArc);
                }
                if (leftTrochoid != null) segments.Add(leftTrochoid);    // Add left trochoid
            }
            else
            {
                // Without trochoids the root arc joins the trimmed flank starts directly, with the
                // left start moved to the next tooth.
                Curve rootArc = CreateRootArc(rightInvoluteStart, nextTooth * leftInvoluteStart, rootRadius);
                if (rootArc != null) segments.Add(rootArc);
            }


            segments.Add(leftInvolute);   // Add left flank

            // 9. Join all segments
            try
            {
                // Gaps above 0.001 model units leave several pieces; only the first joined piece
                // is returned.
                Curve[] joinedCurves = Curve.JoinCurves(segments, 0.001);
                if (joinedCurves.Length > 0)
                {
                    return joinedCurves[0];
                }
            }
            catch
            {
                // If joining fails, return null
                return null;
            }

            return null;
        }

        /// <summary>
        /// Create involute curve based on base radius
        /// </summary>
        private Curve CreateInvoluteCurve(double baseRadius, double maxRadius, int pointsCount, bool mirror)
        {
            List<Point3d> points = new List<Point3d>();

            // Calculate maximum angle
            double maxAngle = Math.Sqrt((maxRadius / baseRadius) * (maxRadius / baseRadius) - 1);
            double angleStep = maxAngle / pointsCount;

            // Generate points along curve
            for (int i = 0; i <= pointsCount; i++)
            {
                double theta = i * angleStep;
                double x = baseRadius * (Math.Cos(theta) + theta * Math.Sin(theta));
                double y = baseRadius * (Math.Sin(theta) - theta * Math.Cos(theta));

                // Flipping y yields the left flank as the mirror of the right across the X axis;
                // both get pointsCount + 1 samples.
                if (mirror)
                    y = -y;

                points.Add(new Point3d(x, y, 0));
            }

            try
            {
                // Create the curve
                return Curve.CreateInterpolatedCurve(points, 3, CurveKnotStyle.Chord);
            }
            catch
            {
                // If curve creation fails, return null
                return null;
            }
        }

        /// <summary>
        /// Create the trochoid curve (root fillet)
        /// </summary>
        private Curve CreateTrochoidCurve(double baseRadius, double rootRadius, double filletRadius,
            Point3d startPoint, double toothAngle, int pointsCount, bool reverse)
        {
            // Samples start with startPoint and add pointsCount points for θ up to π/6, each
            // turned by toothAngle ± θ. filletRadius must be nonzero, since bRadius / aRadius
            // divides by it.
            List<Point3d> points = new List<Point3d>();

            // Calculate attributes
            double aRadius = filletRadius;       // Small circle radius
            double bRadius = baseRadius - aRadius; // Large circle radius

            // Add start point
            points.Add(startPoint);

            // Calculate maximum angle to root - modified for curtate cycloid
            double maxAngle = Math.PI / 6; // 30 degrees in radians
            double angleStep = maxAngle / pointsCount;

            // Generate trochoid points
            for (int i = 1; i <= pointsCount; i++)
            {
                double theta = i * angleStep;

                // Curtate cycloid parametric equations - the key difference from prolate cycloid
                // x = (R-r)cos(θ) + r·cos((R-r)θ/r)
                // y = (R-r)sin(θ) - r·sin((R-r)θ/r)
                double x = bRadius * Math.Cos(theta) + aRadius * Math.Cos((bRadius / aRadius) * theta);
                double y = bRadius * Math.Sin(theta) - aRadius * Math.Sin((bRadius / aRadius) * theta);

                // Apply tooth angle and mirroring
                if (!reverse)
                    y = -y;
                double rotatedAngle = toothAngle + (reverse ? -theta : theta);
                double newX = x * Math.Cos(rotatedAngle) - y * Math.Sin(rotatedAngle);
                double newY = x * Math.Sin(rotatedAngle) + y * Math.Cos(rotatedAngle);

                // Check if point has reached root circle
                double pointRadius = Math.Sqrt(newX * newX + newY * newY);
                // Samples that fall inside the root circle are pushed radially out onto it, so no
                // sample lies inside rootRadius.
                if (pointRadius < rootRadius)
                {
                    // Scale point to root circle
                    double scale = rootRadius / pointRadius;
                    newX *= scale;
                    newY *= scale;
                }

                points.Add(new Point3d(newX, newY, 0));
            }

            try
            {
                // Create the curve
                return Curve.CreateInterpolatedCurve(points, 3, CurveKnotStyle.Chord);
            }
            catch
            {
                // If curve creation fails, return null
                return null;
            }
        }

        /// <summary>
        /// Creates a curve that follows the outer radius between two points
        /// </summary>
        private Curve CreateTipArc(Point3d start, Point3d end, double radius)
        {
            // The sum of the two unit directions bisects the smaller angle between them, so the
            // arc takes the shorter way round through a midpoint on the radius.
            try
            {
                // Extract the angles of the two points from the origin
                Vector3d startVec = new Vector3d(start);
                Vector3d endVec = new Vector3d(end);

                startVec.Unitize();
                endVec.Unitize();

                // Calculate midpoint direction
                Vector3d midVec = (startVec + endVec);
                midVec.Unitize();

                // Calculate the midpoint on the outer radius
                Point3d midPoint = Point3d.Origin + midVec * radius;

                // Create arc through these points
                Arc arc = new Arc(start, midPoint, end);

                // Return the arc as a curve
                return arc.ToNurbsCurve();
            }
            catch
            {
                // Fall back to a simple line if arc creation fails
                return new Line(start, end).ToNurbsCurve();
            }
        }
        private Curve CreateRootArc(Point3d start, Point3d end, double radius)
        {
            // Same construction as the tip arc; the end points are not moved onto the root radius,
            // so the arc passes through them exactly and only its midpoint is forced onto the root
            // circle.
            try
            {
                // Extract angles and create a smoother transition
                Vector3d startVec = new Vector3d(start);
                Vector3d endVec = new Vector3d(end);

                startVec.Unitize();
                endVec.Unitize();

                // Create a midpoint along the root circle's path
                Vector3d midVec = (startVec + endVec);
                midVec.Unitize();

                // Position the midpoint exactly on the root circle
                Point3d midPoint = Point3d.Origin + midVec * radius;

                // Create arc through these points with exact radius
                Arc arc = new Arc(start, midPoint, end);

                return arc.ToNurbsCurve();
            }
            catch
            {
                return new Line(start, end).ToNurbsCurve();
            }
        }
        /// <summary>
        /// Adjusts a point to be on a specific radius while maintaining its angle
        /// </summary>
        private Point3d AdjustPointToRadius(Point3d point, double radius)
        {
            // Keeps the direction from the origin and replaces the length; a point at the origin
            // has no direction to keep.
            Vector3d vec = new Vector3d(point);
            vec.Unitize();
            return Point3d.Origin + vec * radius;
        }

        private Curve TrimToRadius(Curve curve, double radius)
        {
            // The circle is centred at the origin in the XY plane. Only the first intersection is
            // used and the part from there to the curve's end is kept; with no intersection or a
            // failed trim the input comes back unchanged.
            CurveIntersections events = Intersection.CurveCurve(curve, new Circle(radius).ToNurbsCurve(), 0.001, 0.001);
            if (events == null || events.Count == 0) return curve;
            Curve trimmed = curve.Trim(events[0].ParameterA, curve.Domain.Max);
            return trimmed ?? curve;
        }

        /// <summary>
        /// Create full gear by joining all teeth profiles
        /// </summary>
        private Curve CreateFullGear(Curve toothProfile, int teethCount)
        {
            // Copies are turned by i·2π/Z about the origin, 18° apart for Z=20. They join end to
            // end because each tooth's root arc ends at the next copy's left flank start.
            List<Curve> allTeeth = new List<Curve>();

            // Calculate rotation angle for each tooth
            double rotationAngle = 2 * Math.PI / teethCount;

            // Rotate and add each tooth profile
            for (int i = 0; i < teethCount; i++)
            {
                double angle = i * rotationAngle;
                Transform rotation = Transform.Rotation(angle, Point3d.Origin);

                // Duplicate tooth profile and apply rotation
                Curve rotatedTooth = toothProfile.Duplicate() as Curve;
                rotatedTooth?.Transform(rotation);

                if (rotatedTooth != null)
                    allTeeth.Add(rotatedTooth);
            }

            // Join all teeth to create the complete gear
            try
            {
                Curve[] joinedCurves = Curve.JoinCurves(allTeeth, 0.001);
                if (joinedCurves.Length > 0)
                {
                    return joinedCurves[0];
                }
            }
            catch
            {
                // If joining fails, return null
                return null;
            }

            return null;
        }
        protected override Bitmap Icon => null;

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        /// <summary>
        /// Grasshopper identifies the component by this GUID in saved definitions, so it must stay
        /// fixed.
        /// </summary>
        public override Guid ComponentGuid => new Guid("73E5E96C-5AC2-4662-9654-426142FD12B7");
    }
}
