/*
 * Builds flat cutting outlines for the faces of a box, drawn in the world XY plane, with
 * square-wave tabs of depth Thickness along their edges. Three rectangles are made from the brep's
 * face dimensions. TopBottom, FrontBack and LeftRight each return four edge curves ordered bottom,
 * one side, top, other side. Each later method takes edge curves from the earlier results, so the
 * two panels meeting at a box edge use the same tab layout. CurvePoints makes a tab profile as
 * points along X, and ResultWave centres it on an edge and stretches or trims it to that edge's
 * length. SolveInstance joins each set into one outline, places the three pieces in a row, adds a
 * second row of copies, and drops the second top/bottom copy when Open is true.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Grasshopper.Kernel;
using Rhino.Geometry;

namespace NorriNex
{
    public class BoxPatternComponent : GH_Component
    {
        public BoxPatternComponent()
            : base("Box Pattern", "BoxPattern",
                "",
                "Wizard", "A | Legacy")
        {
        }

        // Register the input parameters for the component
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // brep box
            pManager.AddBrepParameter("Input Box", "", "", GH_ParamAccess.item);

            //step
            pManager.AddNumberParameter("Step", "", "", GH_ParamAccess.item, 1.00);

            // height of the cut
            pManager.AddNumberParameter("Thickness", "", "", GH_ParamAccess.item, 1.00);

            // close or open boolean
            pManager.AddBooleanParameter("Open", "", "True: Open, False: Close", GH_ParamAccess.item, false);

            // Input Box is marked optional, but a missing box still ends the solve at the first
            // GetData with no outputs.
            pManager[0].Optional = true;
        }

        // Register the output parameters for the component
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Top Bottom", "", "", GH_ParamAccess.list);
            pManager.AddGenericParameter("Front Back", "", "", GH_ParamAccess.list);
            pManager.AddGenericParameter("Left Right", "", "", GH_ParamAccess.list);
        }

        // Solve instance
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Brep box = null;
            double step = 1.00;
            double height = 1.00;
            bool close_open = false;

            if (!DA.GetData(0, ref box)) return;
            if (!DA.GetData(1, ref step)) return;
            if (!DA.GetData(2, ref height)) return;
            if (!DA.GetData(3, ref close_open)) return;

            // extraction rectangles of box by normal
            Rectangle3d RectA = CreateRect(box, 4, true);
            // Fixed face indices pick three faces of the brep, so the result depends on the brep's
            // face order. Only the faces' edge lengths are used, and the first rectangle has its
            // sides swapped.
            Rectangle3d RectB = CreateRect(box, 0, false);
            Rectangle3d RectC = CreateRect(box, 3, false);

            // create the polyline and calculate the nurb curve on it
            Curve NurbA = RectA.ToNurbsCurve();
            // A rectangle's curve splits into four segments starting at its origin corner. Indices
            // 0 and 2 run along X (the width) and 1 and 3 along Y (the height). Every method below
            // relies on this order.
            Curve[] segA = NurbA.DuplicateSegments();

            // create the polyline and calculate the nurb curve on it
            Curve NurbB = RectB.ToNurbsCurve();
            Curve[] segB = NurbB.DuplicateSegments();

            // maxLength is the larger Y side of the first two rectangles. It sets how far up the
            // second row of copies is shifted.
            List<double> lengths = new List<double> { segA[1].GetLength(), segB[1].GetLength() };
            // The three builders must run in this order. FrontBack takes TopBot[0], the bottom
            // edge of the top/bottom piece. LeftRight takes TopBot[1] and FrontBack[1], plus the
            // plain Y sides segA[1] and segB[1] that mark where those two curves were placed.
            double maxLength = lengths.Max();

            // method Top/Bottom
            List<Curve> TopBot = TopBottom(RectA, step, height);
            // method Front/Back
            List<Curve> FrontBack = this.FrontBack(RectB, TopBot[0], step, height, close_open);
            // method Right/Left
            List<Curve> LeftRight = this.LeftRight(RectC, segA[1], segB[1], TopBot[1], FrontBack[1], step, height, close_open);

            // for output
            // flat
            Transform transform1 = Transform.Translation(Vector3d.XAxis * (segA[0].GetLength() + height));
            // flat
            Transform transform2 = Transform.Translation(Vector3d.XAxis * 2 * (segA[0].GetLength() + height));
            //// parallel
            Transform transform3 = Transform.Translation(Vector3d.YAxis * (maxLength + height));

            // Top Bottom

            Curve crvTopBottom = Curve.JoinCurves(TopBot)[0];

            // The second copies go up by maxLength plus Thickness. The front/back and left/right
            // copies are made after their X shift, so each stays in its own column. The column
            // spacing is the first rectangle's width plus Thickness: width 10 and Thickness 1 put
            // the pieces at x offsets 0, 11 and 22.
            Curve crvTopBottom2 = crvTopBottom.DuplicateCurve();
            crvTopBottom2.Transform(transform3);

            // Front Back

            Curve crvFrontBack = Curve.JoinCurves(FrontBack)[0];
            crvFrontBack.Transform(transform1);

            Curve crvFrontBack2 = crvFrontBack.DuplicateCurve();
            crvFrontBack2.Transform(transform3);

            // Right Left

            Curve crvRightLeft = Curve.JoinCurves(LeftRight)[0];
            crvRightLeft.Transform(transform2);

            Curve crvRightLeft2 = crvRightLeft.DuplicateCurve();
            crvRightLeft2.Transform(transform3);

            // assigning outputs
            List<Curve> crvTopBottomAll;
            // When Open is true only one top/bottom outline is output. Front/back and left/right
            // always output two outlines each.
            if (close_open == true)

                crvTopBottomAll = new List<Curve> { crvTopBottom }; // open

            else

                crvTopBottomAll = new List<Curve> { crvTopBottom, crvTopBottom2 }; // close

            List<Curve> crvFrontBackAll = new List<Curve> { crvFrontBack, crvFrontBack2 };
            List<Curve> crvRightLeftAll = new List<Curve> { crvRightLeft, crvRightLeft2 };

            // output
            DA.SetDataList(0, crvTopBottomAll);
            DA.SetDataList(1, crvFrontBackAll);
            DA.SetDataList(2, crvRightLeftAll);

        }

        // TopBottom function
        private List<Curve> TopBottom(Rectangle3d rectangle, double step, double height)
        {
            // create the polyline and calculate the nurb curve on it
            Curve nurb = rectangle.ToNurbsCurve();
            // the segment side A and Side B
            Curve[] segments = nurb.DuplicateSegments();

            // The profile for the Y side is first laid along X at that side's midpoint. A quarter
            // turn about the Z axis through that midpoint then stands it along the side.
            List<Curve> TopBottom = new List<Curve>();

            // the segment of side A
            Curve crvA = ResultWave(CurvePoints(segments[0], step, height), segments[0]);
            // the segment of side B
            Curve crvB = ResultWave(CurvePoints(segments[1], step, height), segments[1]);

            Transform r1 = Transform.Rotation(Math.PI / 2, (crvB.PointAtStart + crvB.PointAtEnd) / 2);
            crvB.Transform(r1);

            // right and left top
            Curve crvA_Mirrored = crvA.DuplicateCurve();
            // Mirroring across the plane through the centre whose normal is world Y copies the
            // bottom edge to the top. Mirroring across the plane whose normal is world X copies
            // the right edge to the left.
            Plane yz = Plane.WorldZX;
            yz.Origin = rectangle.Center;
            Transform mirror_yz = Transform.Mirror(yz);
            crvA_Mirrored.Transform(mirror_yz);

            Curve crvB_Mirrored = crvB.DuplicateCurve();
            Plane xz = Plane.WorldYZ;
            xz.Origin = rectangle.Center;
            Transform mirror_xz = Transform.Mirror(xz);
            crvB_Mirrored.Transform(mirror_xz);

            // The order is bottom, right, top, left. Index 0 is reused by FrontBack and index 1 by
            // LeftRight.
            TopBottom.Add(crvA);
            TopBottom.Add(crvB);
            TopBottom.Add(crvA_Mirrored);
            TopBottom.Add(crvB_Mirrored);

            return TopBottom;
        }

        // FrontBack function
        private List<Curve> FrontBack(Rectangle3d rectangle, Curve curveA, double step, double height, bool close_open)
        {
            // create the polyline and calculate the nurb curve on it
            Curve nurb = rectangle.ToNurbsCurve();
            // The rectangle is offset by Thickness with sharp corners, and the first result is
            // kept. The side profile is then built on the offset's Y side with a negative height,
            // so its tabs point the opposite way to those on the top/bottom piece's sides.
            nurb = nurb.Offset(Plane.WorldXY, -height, 0.001, CurveOffsetCornerStyle.Sharp)[0];
            // the segment side A and Side B
            Curve[] segments = nurb.DuplicateSegments();

            List<Curve> FrontBack = new List<Curve>();

            // the segment of side A now B
            Curve crvA = curveA.DuplicateCurve();
            // The top/bottom piece's bottom edge is reused here. Thickness is cut from each of its
            // ends, and it is moved up by the offset's Y side plus Thickness to become this
            // piece's top edge.
            crvA = crvA.Trim(CurveEnd.Both, height);

            Transform t1 = Transform.Translation(Vector3d.YAxis * (segments[1].GetLength() + height));
            crvA.Transform(t1);

            Curve crvB = ResultWave(CurvePoints(segments[1], step, -height), segments[1]);

            Transform r1 = Transform.Rotation(Math.PI / 2, (crvB.PointAtStart + crvB.PointAtEnd) / 2);
            crvB.Transform(r1);

            // right and left top
            Curve crvA_Mirrored = crvA.DuplicateCurve();
            Plane yz = Plane.WorldZX;
            yz.Origin = rectangle.Center;
            Transform mirror_yz = Transform.Mirror(yz);
            crvA_Mirrored.Transform(mirror_yz);

            Curve crvB_Mirrored = crvB.DuplicateCurve();
            Plane xz = Plane.WorldYZ;
            xz.Origin = rectangle.Center;
            Transform mirror_xz = Transform.Mirror(xz);
            crvB_Mirrored.Transform(mirror_xz);

            // open or close
            Curve crvB_Extend_A = crvB.DuplicateCurve();
            Curve crvB_Mirrored_Extend_A = crvB_Mirrored.DuplicateCurve();
            Line connectLine = new Line();

            // When Open is true the top tab edge is replaced by a straight line. Both side
            // profiles are extended straight at their end by Thickness, and the line joins those
            // two new ends.
            if (close_open == true)
            {
                // extended to close the boxes halves
                crvB_Extend_A = crvB_Extend_A.Extend(CurveEnd.End, height, CurveExtensionStyle.Line);
                crvB_Mirrored_Extend_A = crvB_Mirrored_Extend_A.Extend(CurveEnd.End, height, CurveExtensionStyle.Line);
                connectLine = new Line(crvB_Mirrored_Extend_A.PointAtEnd, crvB_Extend_A.PointAtEnd);
            }

            // The order is bottom, right, top, left. Index 1 is the right side, extended when Open
            // is true, and LeftRight reuses it.
            FrontBack.Add(crvA_Mirrored);
            FrontBack.Add(crvB_Extend_A);
            if (close_open == false)
                FrontBack.Add(crvA);
            else
                FrontBack.Add(connectLine.ToNurbsCurve());
            FrontBack.Add(crvB_Mirrored_Extend_A);

            return FrontBack;
        }

        // LeftRight function
        private List<Curve> LeftRight(Rectangle3d rectangleA, Curve crvRb, Curve crvRc, Curve crvA, Curve crvB, double step, double height, bool close_open)
        {
            // create the polyline and calculate the nurb curve on it
            Curve nurb = rectangleA.ToNurbsCurve();
            // the segment side A and Side B
            Curve[] segments = nurb.DuplicateSegments();

            List<Curve> LeftRight = new List<Curve>();

            // the segment of side A
            Curve crvA_Up = crvA.DuplicateCurve();

            // crvA is TopBot[1], centred on the midpoint of crvRb. The planes move that midpoint
            // onto the midpoint of this rectangle's bottom side. A quarter turn there makes the
            // curve run along X, and a shift of Thickness along Y places it as this piece's bottom
            // edge.
            Point3d point_crvRb = (crvRb.PointAtStart + crvRb.PointAtEnd) / 2;
            Point3d point_segBot = (segments[0].PointAtStart + segments[0].PointAtEnd) / 2;
            Plane p1 = Plane.WorldXY;
            Plane p2 = Plane.WorldXY;
            p1.Origin = point_crvRb;
            p2.Origin = point_segBot;
            Transform move = Transform.PlaneToPlane(p1, p2);
            Transform r1 = Transform.Rotation(Math.PI / 2, point_segBot);
            Transform t1 = Transform.Translation(Vector3d.YAxis * height);

            crvA_Up.Transform(move);
            crvA_Up.Transform(r1);
            crvA_Up.Transform(t1);

            // the segment of side B
            Curve crvB_Up = crvB.DuplicateCurve();

            // crvB is FrontBack[1]. The move that takes crvRc's midpoint to the midpoint of this
            // rectangle's left side is applied to it. No rotation is needed because both run along
            // Y, and it is then shifted by Thickness along X.
            Point3d point_crvRc = (crvRc.PointAtStart + crvRc.PointAtEnd) / 2;
            Point3d point_segTop = (segments[3].PointAtStart + segments[3].PointAtEnd) / 2;
            Plane p3 = Plane.WorldXY;
            Plane p4 = Plane.WorldXY;
            p3.Origin = point_crvRc;
            p4.Origin = point_segTop;
            Transform move2 = Transform.PlaneToPlane(p3, p4);
            Transform t2 = Transform.Translation(Vector3d.XAxis * height);

            crvB_Up.Transform(move2);
            crvB_Up.Transform(t2);

            // right and left
            Curve crvA_Up_Mirrored = crvA_Up.DuplicateCurve();
            Plane yz = Plane.WorldZX;
            yz.Origin = rectangleA.Center;
            Transform mirror_yz = Transform.Mirror(yz);
            crvA_Up_Mirrored.Transform(mirror_yz);

            Curve crvB_Up_Mirrored = crvB_Up.DuplicateCurve();
            Plane xz = Plane.WorldYZ;
            xz.Origin = rectangleA.Center;
            Transform mirror_xz = Transform.Mirror(xz);
            crvB_Up_Mirrored.Transform(mirror_xz);

            // close / open
            Line connectLine = new Line(crvB_Up_Mirrored.PointAtEnd, crvB_Up.PointAtEnd);

            // The order is bottom, left, top, right.
            LeftRight.Add(crvA_Up);
            LeftRight.Add(crvB_Up);

            if (close_open == false)
                LeftRight.Add(crvA_Up_Mirrored);
            else
                LeftRight.Add(connectLine.ToNurbsCurve());

            LeftRight.Add(crvB_Up_Mirrored);

            return LeftRight;
        }

        // create List of point of Curve
        private List<Point3d> CurvePoints(Curve curve, double step, double height)
        {

            // Returns a square-wave profile starting at x = 0 with y at 0 or height, spanning
            // (n_len - 1) * step. A negative height turns the tabs to the other side.
            List<Point3d> points = new List<Point3d>();

            // the calculation of n
            double n_double = curve.GetLength() / step;
            // n is the number of steps that fit along the curve, forced to be even. With
            // round-half-to-even, an odd n always has n_double - n below 0.5, so it is lowered by
            // one. Length 7 and step 1 give n = 7, which becomes 6.
            int n = (int)Math.Round(n_double);
            if (n % 2 != 0)
            {
                n += (n_double - n < 0.5) ? -1 : 1;
            }

            // the calculation of new step
            double newstep = step * n;

            int n_len;

            // factor of n
            // number to short
            if (newstep >= curve.GetLength() || newstep >= curve.GetLength() / 2)
            {
                // newstep is within about a step of the curve length, so this is the usual branch.
                // With a positive step, the else branch is reached only when n is 0. For example,
                // length 1 and step 4 give n = 0 and newstep 0, and n_len = 2 still yields a short
                // profile.
                n_len = n;
            }
            else
            {
                n_len = n + 2;
            }

            List<double> xPoint = new List<double>();

            // x-axis
            for (int i = 0; i < n_len; i++)
            {

                // The x values are spaced by step, not newstep, so the profile's span depends only
                // on n_len.
                double value_x = i * step;

                xPoint.Add(value_x);

            }

            // Longitudinal projection
            List<double> leftxPoint = xPoint.SelectMany(x => new[] { x, x }).ToList();

            // cut of the values of first and last to have values of middle
            leftxPoint = leftxPoint.Skip(1).Take(leftxPoint.Count() - 2).ToList();

            // Each x is doubled and the first and last copies dropped, so pairs of points share an
            // x and form the vertical risers. n_len is always even, which gives 4k + 2 x values. k
            // repeats of this pattern plus a leading and trailing 0 give the same count. For n_len
            // 4 and step 1 the points are (0,0), (1,0), (1,h), (2,h), (2,0), (3,0), a single tab
            // in the middle.
            List<double> patternYPoint = new List<double> { 0, height, height, 0 };

            // how many times of repetition
            int repetitionCount = leftxPoint.Count() / 4;

            // pattern is repeated this time
            List<double> yPoint = Enumerable.Repeat(patternYPoint, repetitionCount)
                     .SelectMany(x => x).ToList();

            // add first and last value 0
            yPoint.Insert(0, 0);
            yPoint.Add(0);

            for (int i = 0; i < leftxPoint.Count; i++)
            {
                // get the x, y position
                double xvalue = leftxPoint[i];
                double yvalue = yPoint[i];
                // there is no z
                double zvalue = 0;
                // assign the value to point
                Point3d pointNew = new Point3d(xvalue, yvalue, zvalue);

                points.Add(pointNew);
            }

            return points;
        }

        // result wave
        private Curve ResultWave(List<Point3d> points, Curve curve)
        {

            // Fits a profile onto an edge. The profile's chord is centred on the edge's midpoint,
            // then lengthened or shortened by the same amount at both ends to match the edge's
            // length.
            Polyline polyline = new Polyline(points);
            Curve crv = polyline.ToPolylineCurve().ToNurbsCurve();

            Line line = new Line(crv.PointAtStart, crv.PointAtEnd);

            // This is positive when the profile is shorter than the edge. An edge of 3.4 and a
            // chord of 3 add 0.2 of straight line at each end, while a chord of 4 loses 0.3 from
            // each end.
            double extend = curve.GetLength() - line.Length;

            // move
            Point3d movePoint3d = (crv.PointAtStart + crv.PointAtEnd) / 2;
            Point3d curvePoint3d = (curve.PointAtStart + curve.PointAtEnd) / 2;

            Plane p1 = Plane.WorldXY;
            Plane p2 = Plane.WorldXY;
            p1.Origin = movePoint3d;
            p2.Origin = curvePoint3d;
            // Both planes share the world XY axes, so this only translates the chord midpoint onto
            // the edge midpoint. The profile stays parallel to X, which is why callers rotate it
            // for edges along Y.
            Transform move = Transform.PlaneToPlane(p1, p2);
            crv.Transform(move);

            // extend the length
            Curve crvResult;
            if (extend > 0)
                crvResult = crv.Extend(CurveEnd.Both, extend / 2, CurveExtensionStyle.Line);
            else
                crvResult = crv.Trim(CurveEnd.Both, Math.Abs(extend / 2));

            return crvResult;
        }

        // create Rect of Brep
        private Rectangle3d CreateRect(Brep box, int n, bool flip)
        {

            // Only the lengths of two isocurves of the face are used. The rectangle always sits at
            // the world origin in the XY plane, so the face's position and orientation in the box
            // are dropped, and flip swaps which length becomes the width.
            Rectangle3d rect1 = Rectangle3d.Unset;

            BrepFace face = box.Faces[n];
            Curve crvUDir = face.IsoCurve(0, 0);
            Curve crvVDir = face.IsoCurve(1, 0);

            // flip or not flip
            if (flip == false)
                rect1 = new Rectangle3d(Plane.WorldXY, crvUDir.GetLength(), crvVDir.GetLength());
            if (flip == true)
                rect1 = new Rectangle3d(Plane.WorldXY, crvVDir.GetLength(), crvUDir.GetLength());

            return rect1;
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.wave;
        public override GH_Exposure Exposure => GH_Exposure.octonary;
        public override Guid ComponentGuid => new Guid("271426B9-DCE6-47D9-9FCF-34F958868C6A");

        public override void CreateAttributes()
        {
            // Supplies an AttributesCustomGorComp instance bound to this component in place of the
            // default attributes.
            m_attributes = new AttributesCustomGorComp(this);
        }
    }
}
