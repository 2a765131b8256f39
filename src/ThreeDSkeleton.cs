/*
 * Lifts chosen corners of flat region outlines to given heights and returns the outlines as closed
 * 3D polylines. SolveInstance reduces each region curve to its corners and matches each top point
 * to a corner it lies on. It maps every matched corner back to its top point to pick that point's
 * height from the parallel Heights list, then rewrites the Z of the matched corners. Every step
 * keeps tree path {i} for regions[i], so the lists line up when the lifted corners are swapped
 * back into each outline.
 */
using System;
using System.Collections.Generic;
using Grasshopper;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System.Linq;
using System.Windows;
using Grasshopper.Kernel.Data;
using Rhino.Collections;

namespace NorriNex
{
    public class ThreeDSkeleton : GH_Component
    {
        public ThreeDSkeleton()
          : base("3D Roof", "3DRoof",
              "",
              "Wizard", "A | Legacy")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Add input parameters
            pManager.AddCurveParameter("2D Regions", "", "", GH_ParamAccess.list);
            pManager.AddPointParameter("Top Points", "", "", GH_ParamAccess.list);
            // Heights is read by position: heights[k] becomes the Z of every corner matched by
            // topPts[k].
            pManager.AddNumberParameter("Heights", "", "", GH_ParamAccess.list);
            // Optional stops the canvas from flagging unconnected inputs, but SolveInstance still
            // stops early when any of the three lists is missing.
            pManager[0].Optional = true;
            pManager[1].Optional = true;
            pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Add output parameters
            pManager.AddCurveParameter("3D Regions", "", "", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Rhino.Geometry.Curve> regions = new List<Rhino.Geometry.Curve>();
            List<Point3d> topPts = new List<Point3d>();
            List<double> heights = new List<double>();
            // A missing list ends the solve before the output is set, so the component then
            // produces nothing.
            if (!DA.GetDataList(0, regions)) return;
            if (!DA.GetDataList(1, topPts)) return;
            if (!DA.GetDataList(2, heights)) return;

            // Item1 holds, per region, the corner indices the top points landed on, and Item2
            // holds those corners themselves in the same order.
            var indicesData = GetIndices(regions, topPts);
            DataTree<int> indices = indicesData.Item1;
            DataTree<Point3d> newIndices = indicesData.Item2;
            // Maps each matched corner back to the index of its nearest top point, which is also
            // the index of its height.
            DataTree<int> indices2 = GetIndices2(topPts, newIndices.Branches.ToList());
            DataTree<double> heightsTrees = CreateTreeFromIndices(heights, indices2);
            // Points are changed inside newIndices itself, so the branches read in the loop below
            // already carry their new heights.
            UpdateZCoordinates(newIndices, heightsTrees);

            // Init Outputs
            List<Curve> outputs = new List<Curve>();

            for (int i = 0; i < regions.Count; i++)
            {
                Rhino.Geometry.Curve item = regions[i];
                List<Point3d> pts = CurvePoints(item);
                List<int> indicesItemWithTrue = indices.Branch(i);
                pts = ReplaceItemsWithIndices(pts, newIndices.Branch(i), indicesItemWithTrue);
                // Repeat the first corner so the polyline closes again, since CurvePoints dropped
                // the closing duplicate.
                pts.Add(pts[0]);

                PolylineCurve polylineCurve = new Polyline(pts).ToPolylineCurve();
                outputs.Add(polylineCurve);
            }
            DA.SetDataList(0, outputs);
        }

        /// <summary>
        /// For listA [a0,a1,a2,a3], listC [2,0] and listB [b0,b1], the result is [b1,a1,b0,a3]:
        /// position i takes listB at the place where i appears in listC.
        /// </summary>
        private List<Point3d> ReplaceItemsWithIndices(List<Point3d> listA, List<Point3d> listB, List<int> listC)
        {
            List<Point3d> result = new List<Point3d>();
            for (int i = 0; i < listA.Count; i++)
            {
                // When listC repeats an index, its first occurrence wins.
                int index = listC.Contains(i) ? listC.IndexOf(i) : -1;
                if (index >= 0 && index < listB.Count)
                {
                    result.Add(listB[index]);
                }
                else
                {
                    result.Add(listA[i]);
                }
            }
            return result;
        }

        private List<Point3d> CurvePoints(Rhino.Geometry.Curve curve)
        {
            Rhino.Geometry.Polyline polyin;
            // Curves that already are polylines give their corners exactly. Others are
            // approximated within the document's distance and angle tolerances, and a failed
            // conversion yields an empty polyline.
            if (!curve.TryGetPolyline(out polyin))
            {
                PolylineCurve approx = curve.ToPolyline(DocumentTolerance(), DocumentAngleTolerance(), 0, 0);
                polyin = approx != null ? approx.ToPolyline() : new Rhino.Geometry.Polyline();
            }
            List<Point3d> regionPoints = new List<Point3d>();
            regionPoints.AddRange(polyin);
            // A closed polyline ends on a copy of its first corner; removing it leaves each corner
            // once, so an index names one distinct corner.
            if (regionPoints.Count > 0)
            {
                regionPoints.RemoveAt(regionPoints.Count - 1);
            }
            return regionPoints;
        }

        private Tuple<DataTree<int>, DataTree<Point3d>> GetIndices(List<Rhino.Geometry.Curve> curves, List<Point3d> inpts)
        {
            List<List<int>> allIndices = new List<List<int>>();
            List<List<Point3d>> points = new List<List<Point3d>>();

            foreach (Rhino.Geometry.Curve curve in curves)
            {
                List<int> curveIndices = new List<int>();
                List<Point3d> point = new List<Point3d>();
                List<Point3d> regionPoints = CurvePoints(curve);
                List<bool> flags = new List<bool>();
                foreach (Point3d ipt in inpts)
                {
                    // This finds the nearest corner of this region, so a top point is recorded
                    // only by regions that have it as a corner.
                    int index = Point3dList.ClosestIndexInList(regionPoints, ipt);
                    double closestPt = ipt.DistanceTo(regionPoints[index]);
                    // Rounding to two decimals accepts distances below about 0.005: 0.004 rounds
                    // to 0.00 and matches, while 0.006 rounds to 0.01 and does not.
                    bool flag = Math.Round(closestPt, 2) == 0;
                    if (flag == true)
                    {
                        flags.Add(flag);
                        curveIndices.Add(index);
                        point.Add(regionPoints[index]);
                    }
                }
                allIndices.Add(curveIndices);
                points.Add(point);
            }

            // Path {i} in both trees belongs to regions[i], matching the loop index used in
            // SolveInstance.
            DataTree<int> indices = new DataTree<int>();
            DataTree<Point3d> newIndices = new DataTree<Point3d>();
            for (int i = 0; i < allIndices.Count; i++)
            {
                indices.AddRange(allIndices[i], new GH_Path(i));
                newIndices.AddRange(points[i], new GH_Path(i));
            }
            return Tuple.Create(indices, newIndices);
        }

        private DataTree<int> GetIndices2(List<Point3d> inpts, List<List<Point3d>> cloud)
        {
            List<List<int>> allIndices = new List<List<int>>();

            foreach (List<Point3d> curve in cloud)
            {
                List<int> curveIndices = new List<int>();
                foreach (Point3d ipt in curve)
                {
                    // A matched corner lies within about 0.005 of the top point that produced it,
                    // so its nearest top point is normally that one, and the index returned is
                    // also its index in Heights.
                    int index = Point3dList.ClosestIndexInList(inpts, ipt);
                    curveIndices.Add(index);
                }
                allIndices.Add(curveIndices);
            }

            DataTree<int> indices = new DataTree<int>();
            for (int i = 0; i < allIndices.Count; i++)
            {
                indices.AddRange(allIndices[i], new GH_Path(i));
            }
            return indices;
        }

        private DataTree<double> CreateTreeFromIndices(List<double> numbersList, DataTree<int> indicesTree)
        {
            DataTree<double> numbersTree = new DataTree<double>();

            for (int branchIndex = 0; branchIndex < indicesTree.BranchCount; branchIndex++)
            {
                List<int> indices = indicesTree.Branches[branchIndex];
                // EnsurePath creates branch {i} even when no height is added, keeping the branch
                // count equal to the index tree's so UpdateZCoordinates can pair branches by
                // position.
                numbersTree.EnsurePath(new GH_Path(branchIndex));

                foreach (int index in indices)
                {
                    // Check if the index is within the range of numbersList
                    if (index >= 0 && index < numbersList.Count)
                    {
                        double number = numbersList[index];
                        numbersTree.Add(number, new GH_Path(branchIndex));
                    }
                }
            }

            return numbersTree;
        }

        private void UpdateZCoordinates(DataTree<Point3d> pointsTree, DataTree<double> heightsTree)
        {
            for (int i = 0; i < pointsTree.BranchCount; i++)
            {
                List<Point3d> pointsBranch = pointsTree.Branches[i];
                List<double> heightsBranch = heightsTree.Branches[i];

                // Points and heights in branch i are paired by position j, and points past the end
                // of the heights branch keep their Z.
                for (int j = 0; j < pointsBranch.Count; j++)
                {
                    if (j < heightsBranch.Count)
                    {
                        Point3d oldPoint = pointsBranch[j];
                        double newZ = heightsBranch[j];
                        Point3d newPoint = new Point3d(oldPoint.X, oldPoint.Y, newZ);
                        // Point3d is a struct, so the new point is assigned back into the branch
                        // list rather than edited through oldPoint.
                        pointsBranch[j] = newPoint;
                    }
                }
            }
        }

        public override Guid ComponentGuid
        {
            // Grasshopper uses this fixed identity to recognise the component in saved
            // definitions.
            get { return new Guid("9ABFA4C6-D5AB-4CD2-89F9-344EAD980B25"); }
        }

        public override GH_Exposure Exposure => GH_Exposure.septenary;

        protected override System.Drawing.Bitmap Icon => Properties.Resources.roofD;

        public override void CreateAttributes()
        {
            // Replaces the default attributes object, which decides how the component is laid out
            // and drawn on the canvas.
            m_attributes = new AttributesCustomGorComp(this);
        }
        
    }
}
