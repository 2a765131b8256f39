/*
 * Grasshopper components that build RhinoCommon space-morph objects from their inputs, plus one
 * component that applies such a morph to a copy of geometry. Each of the five builder components
 * reads its required inputs first and returns with no output if any is missing. It then reads
 * optional booleans that fall back to their registered defaults, constructs the morph, sets
 * PreserveStructure and QuickPreview, and writes it to a generic output. The apply component takes
 * a morph from any of them, unwraps it if needed, deforms a duplicate of the input geometry and
 * outputs that duplicate. The components share no state; each SolveInstance call depends only on
 * its current inputs.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using Rhino.Geometry.Morphs;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace NorriNex
{
    /// <summary>
    /// Produces a TwistSpaceMorph; the angle is entered in degrees and converted before it is
    /// stored.
    /// </summary>
    public class TwistSpaceMorphComponent : GH_Component
    {
        public TwistSpaceMorphComponent()
            : base("Twist Morph", "Twist", "Creates a TwistSpaceMorph.", "Wizard", "E | Morph") { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // SolveInstance reads inputs by position (0 to 4), so the registration order here must
            // stay in step with the indices used there.
            pManager.AddLineParameter("Axis", "A", "The axis of rotation.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Angle", "An", "The twist angle in degrees.", GH_ParamAccess.item);
            // If these optional inputs are unconnected, Grasshopper supplies the defaults given
            // here: false, false and true. The locals in SolveInstance start with the same values.
            pManager.AddBooleanParameter("Infinite", "I", "If true, the twist is applied infinitely.", GH_ParamAccess.item, false);
            pManager.AddBooleanParameter("Preserve Structure", "P", "If true, the morph preserves the geometry's structure.", GH_ParamAccess.item, false);
            pManager.AddBooleanParameter("Quick Preview", "Q", "If true, a faster, lower-quality preview is performed.", GH_ParamAccess.item, true);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Morph", "M", "The resulting TwistSpaceMorph.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Line axis = Line.Unset;
            double angle = 0;
            bool infinite = false;
            bool preserve = false;
            bool quick = true;

            // The check short-circuits, so a missing axis means the angle is never read, and the
            // method returns without setting any output.
            if (!DA.GetData(0, ref axis) || !DA.GetData(1, ref angle)) return;
            DA.GetData(2, ref infinite);
            DA.GetData(3, ref preserve);
            DA.GetData(4, ref quick);

            // ToRadians turns, for example, 90 degrees into about 1.5708 radians. Unlike the other
            // builders, this morph is output without an IsValid check once both required inputs
            // exist.
            var morph = new TwistSpaceMorph()
            {
                TwistAxis = axis,
                TwistAngleRadians = Rhino.RhinoMath.ToRadians(angle),
                InfiniteTwist = infinite,
                PreserveStructure = preserve,
                QuickPreview = quick
            };
            DA.SetData(0, morph);
        }

        /// <summary>
        /// The Guid identifies this component type in saved definitions, so the value returned by
        /// ComponentInfos must stay fixed for this class.
        /// </summary>
        public override Guid ComponentGuid => ComponentInfos.TwistGuid;
        protected override Bitmap Icon => ComponentInfos.TwistIcon;
    }

    /// <summary>
    /// Produces a StretchSpaceMorph that stretches along a line to a new length.
    /// </summary>
    public class StretchSpaceMorphComponent : GH_Component
    {
        public StretchSpaceMorphComponent()
            : base("Stretch Morph", "Stretch", "Creates a StretchSpaceMorph.", "Wizard", "E | Morph") { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddLineParameter("Axis", "A", "The stretch axis line.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Length", "L", "The new length.", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Preserve Structure", "P", "If true, the morph preserves the geometry's structure.", GH_ParamAccess.item, false);
            pManager.AddBooleanParameter("Quick Preview", "Q", "If true, a faster, lower-quality preview is performed.", GH_ParamAccess.item, true);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Morph", "M", "The resulting StretchSpaceMorph.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Line axis = Line.Unset;
            double length = 0;
            bool preserve = false;
            bool quick = true;

            // Both the axis and the length are required; the two booleans are optional and keep
            // their defaults when absent.
            if (!DA.GetData(0, ref axis) || !DA.GetData(1, ref length)) return;
            DA.GetData(2, ref preserve);
            DA.GetData(3, ref quick);

            // The axis line is split into its start and end points, which become the constructor's
            // first two arguments, with the length as the third.
            var morph = new StretchSpaceMorph(axis.From, axis.To, length)
            {
                PreserveStructure = preserve,
                QuickPreview = quick
            };
            // An invalid morph is dropped silently, leaving the output empty with no runtime
            // message.
            if (morph.IsValid) DA.SetData(0, morph);
        }

        public override Guid ComponentGuid => ComponentInfos.StretchGuid;
        protected override Bitmap Icon => ComponentInfos.StretchIcon;
    }

    /// <summary>
    /// Produces a BendSpaceMorph from a spine line, a point to bend through and an angle in
    /// degrees.
    /// </summary>
    public class BendSpaceMorphComponent : GH_Component
    {
        public BendSpaceMorphComponent()
            : base("Bend Morph", "Bend", "Creates a BendSpaceMorph.", "Wizard", "E | Morph") { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddLineParameter("Spine", "S", "The bend spine line.", GH_ParamAccess.item);
            pManager.AddPointParameter("Point", "P", "Point to bend through.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Angle", "A", "The bend angle in degrees.", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Straight", "St", "If true, only the spine region is bent.", GH_ParamAccess.item, false);
            pManager.AddBooleanParameter("Symmetric", "Sy", "If true, both ends of the object bend.", GH_ParamAccess.item, false);
            pManager.AddBooleanParameter("Preserve Structure", "PS", "If true, the morph preserves the geometry's structure.", GH_ParamAccess.item, false);
            pManager.AddBooleanParameter("Quick Preview", "Q", "If true, a faster, lower-quality preview is performed.", GH_ParamAccess.item, true);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Morph", "M", "The resulting BendSpaceMorph.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Line spine = Line.Unset;
            Point3d point = Point3d.Unset;
            double angle = 0;
            bool straight = false;
            bool symmetric = false;
            bool preserve = false;
            bool quick = true;

            // The spine, point and angle are all required; if any is missing, nothing is output.
            if (!DA.GetData(0, ref spine) || !DA.GetData(1, ref point) || !DA.GetData(2, ref angle)) return;
            DA.GetData(3, ref straight);
            DA.GetData(4, ref symmetric);
            DA.GetData(5, ref preserve);
            DA.GetData(6, ref quick);

            // The two booleans Straight and Symmetric go straight into the constructor after the
            // spine endpoints, the point and the angle in radians. For example, 45 degrees becomes
            // about 0.7854.
            var morph = new BendSpaceMorph(spine.From, spine.To, point, Rhino.RhinoMath.ToRadians(angle), straight, symmetric)
            {
                PreserveStructure = preserve,
                QuickPreview = quick
            };
            // As with Stretch, the morph is emitted only when RhinoCommon reports it valid.
            if (morph.IsValid) DA.SetData(0, morph);
        }

        public override Guid ComponentGuid => ComponentInfos.BendGuid;
        protected override Bitmap Icon => ComponentInfos.BendIcon;
    }

    /// <summary>
    /// Produces a FlowSpaceMorph that maps geometry from a base curve onto a target curve.
    /// </summary>
    public class FlowSpaceMorphComponent : GH_Component
    {
        public FlowSpaceMorphComponent()
            : base("Flow Morph", "Flow", "Creates a FlowSpaceMorph.", "Wizard", "E | Morph") { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Base Curve", "B", "The base curve.", GH_ParamAccess.item);
            pManager.AddCurveParameter("Target Curve", "T", "The target curve.", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Reverse Base", "RB", "If true, the direction of the base curve is reversed.", GH_ParamAccess.item, false);
            pManager.AddBooleanParameter("Reverse Target", "RT", "If true, the direction of the target curve is reversed.", GH_ParamAccess.item, false);
            pManager.AddBooleanParameter("Stretch", "S", "If true, the geometry is stretched to fit the target curve.", GH_ParamAccess.item, false);
            pManager.AddBooleanParameter("Preserve Structure", "P", "If true, the morph preserves the geometry's structure.", GH_ParamAccess.item, false);
            pManager.AddBooleanParameter("Quick Preview", "Q", "If true, a faster, lower-quality preview is performed.", GH_ParamAccess.item, true);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Morph", "M", "The resulting FlowSpaceMorph.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Curve baseCurve = null;
            Curve targetCurve = null;
            bool reverseBase = false;
            bool reverseTarget = false;
            bool stretch = false;
            bool preserve = false;
            bool quick = true;

            // Both curve locals start null and are only used after both reads succeed.
            if (!DA.GetData(0, ref baseCurve) || !DA.GetData(1, ref targetCurve)) return;
            DA.GetData(2, ref reverseBase);
            DA.GetData(3, ref reverseTarget);
            DA.GetData(4, ref stretch);
            DA.GetData(5, ref preserve);
            DA.GetData(6, ref quick);

            // RhinoCommon's fifth constructor argument is a prevent-stretching flag, so the user's
            // Stretch value is inverted here. Stretch = true passes false, which allows
            // stretching.
            var morph = new FlowSpaceMorph(baseCurve, targetCurve, reverseBase, reverseTarget, !stretch)
            {
                PreserveStructure = preserve,
                QuickPreview = quick
            };
            if (morph.IsValid) DA.SetData(0, morph);
        }

        public override Guid ComponentGuid => ComponentInfos.FlowGuid;
        protected override Bitmap Icon => ComponentInfos.FlowIcon;
    }

    /// <summary>
    /// Produces a MaelstromSpaceMorph and also outputs two circles showing its start and end radii.
    /// </summary>
    public class MaelstromSpaceMorphComponent : GH_Component
    {
        public MaelstromSpaceMorphComponent()
            : base("Maelstrom Morph", "Maelstrom", "Creates a MaelstromSpaceMorph.", "Wizard", "E | Morph") { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddPlaneParameter("Plane", "P", "The plane of the morph.", GH_ParamAccess.item);
            // The interval's T0 is used as the start radius and T1 as the end radius. For example,
            // an interval from 2 to 10 gives radii 2 and 10, and the order is kept even if the
            // interval decreases.
            pManager.AddIntervalParameter("Radii", "R", "The start and end radii as an interval.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Angle", "A", "The coil angle in degrees.", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Preserve Structure", "PS", "If true, the morph preserves the geometry's structure.", GH_ParamAccess.item, false);
            pManager.AddBooleanParameter("Quick Preview", "Q", "If true, a faster, lower-quality preview is performed.", GH_ParamAccess.item, true);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Morph", "M", "The resulting MaelstromSpaceMorph.", GH_ParamAccess.item);
            // This second output uses list access, matching the SetDataList call that fills it.
            pManager.AddGenericParameter("Circles", "C", "Preview MaelstromSpaceMorph limits.", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Plane plane = Plane.Unset;
            Interval radii = Interval.Unset;
            double angle = 0;
            bool preserve = false;
            bool quick = true;

            if (!DA.GetData(0, ref plane) || !DA.GetData(1, ref radii) || !DA.GetData(2, ref angle)) return;
            DA.GetData(3, ref preserve);
            DA.GetData(4, ref quick);

            var morph = new MaelstromSpaceMorph(plane, radii.T0, radii.T1, Rhino.RhinoMath.ToRadians(angle))
            {
                PreserveStructure = preserve,
                QuickPreview = quick
            };
            // Both circles lie on the same plane as the morph, centred at its origin.
            var previewCircles = new List<Circle>
            {
                new Circle(plane, radii.T0),
                new Circle(plane, radii.T1)
            };
            if (morph.IsValid) DA.SetData(0, morph);
            // The circles are output even when the morph failed its validity check, so the preview
            // still shows the requested radii.
            DA.SetDataList(1, previewCircles);
        }

        public override Guid ComponentGuid => ComponentInfos.MaelstromGuid;
        protected override Bitmap Icon => ComponentInfos.MaelstromIcon;
    }

    /// <summary>
    /// Applies any SpaceMorph arriving on a generic input to a single geometry item.
    /// </summary>
    public class ApplyMorphComponent : GH_Component
    {
        public ApplyMorphComponent()
            : base("ApplyMorph", "ApplyMorph", "Applies a space morph to geometry.", "Wizard", "E | Morph") { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Geometry is input 0 and the morph is input 1; SolveInstance reads them in the
            // opposite order.
            pManager.AddGeometryParameter("Geometry", "G", "The geometry to morph.", GH_ParamAccess.item);
            pManager.AddGenericParameter("Morph", "M", "The space morph to apply.", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGeometryParameter("Result", "R", "The morphed geometry.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            object morphObj = null;
            GeometryBase geometry = null;

            // If either input is missing, the method returns before any type check, so no error
            // message is raised for absent data.
            if (!DA.GetData(1, ref morphObj) || !DA.GetData(0, ref geometry)) return;

            SpaceMorph morph = null;
            // A value on a generic parameter may arrive wrapped in GH_ObjectWrapper, so the
            // wrapped value is tried first. The raw object is used as a fallback.
            var wrapper = morphObj as Grasshopper.Kernel.Types.GH_ObjectWrapper;
            if (wrapper != null)
            {
                morph = wrapper.Value as SpaceMorph;
            }
            else
            {
                morph = morphObj as SpaceMorph;
            }

            // This covers both a non-morph object and a wrapper holding something other than a
            // SpaceMorph.
            if (morph == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The Morph input is not a valid SpaceMorph.");
                return;
            }

            // Morph changes the geometry passed to it, so it works on a duplicate; the incoming
            // geometry object is left as it was.
            var morphedGeometry = geometry.Duplicate();
            if (morphedGeometry != null)
            {
                morph.Morph(morphedGeometry);
                DA.SetData(0, morphedGeometry);
            }
        }

        public override Guid ComponentGuid => ComponentInfos.ApplyMorphGuid;
        protected override Bitmap Icon => ComponentInfos.ApplyMorphIcon;
    }
}
