/*
 * Turns a parsed IES photometric data object into Grasshopper outputs and a viewport preview.
 * SolveInstance outputs the header text, lamp figures and angle lists, and builds a candela tree
 * keyed by horizontal angle. Remap then converts that tree to 3D points around a source at height
 * 10, with candela normalised to a 0–10 radius. On request it renders an image through a strategy
 * chosen from the last horizontal angle and turns it into a vertex-coloured 20×20 mesh on the y =
 * 0 plane. It can also build a point cloud that is revolved or mirrored to complete the
 * distribution and faded by distance from the source. Mesh, cloud, flags and bounds are kept in
 * fields so DrawViewportMeshes and ClippingBox work from the last solve.
 */
using Grasshopper.GUI.HTML;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;
using System;
using Wizard;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Numerics;
using NorriNex;
using NorriNex.Properties;

namespace NorriNex
{
    public class IESParserComponent : GH_Component
    {
        /// <summary>
        /// Built by UpdateColoredMesh and kept across solves; output 8 sends it on every solve, so
        /// with Show Image off it still carries an earlier solve's mesh or null.
        /// </summary>
        private Mesh coloredMesh;
        /// <summary>
        /// Copied from the Show Image and Show PCloud inputs on each solve; DrawViewportMeshes
        /// draws the mesh and the cloud only while these are set.
        /// </summary>
        private bool showmesh;
        private bool showcloud;
        /// <summary>
        /// Cloud from the last solve with Show PCloud on; it stays in the field, undrawn, when the
        /// toggle is turned off.
        /// </summary>
        private PointCloud cloud;
        private BoundingBox bb;
        /// <summary>
        /// Copy of the effective distance input so DrawViewportMeshes can place the source marker
        /// at (0, -ydistance, 10).
        /// </summary>
        private double ydistance;

        public IESParserComponent() : base("IES Parser", "IESParser", "Read parsed IES File", "Wizard", "B | Extra")
        {

        }
        
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("IES Data", "", "IES Data", GH_ParamAccess.item);
            pManager.AddNumberParameter("Distance", "", "Distance between IES source light and the the wall", GH_ParamAccess.item, 0.001);
            pManager.AddBooleanParameter("Show Image", "", "Show IES as image", GH_ParamAccess.item, false);
            pManager.AddBooleanParameter("Show PCloud", "", "Show IES as pointcloud", GH_ParamAccess.item, false);
            
            
            // Every input is optional, so a missing IES Data makes GetData fail and SolveInstance
            // returns before any output is set.
            pManager[0].Optional = true;
            pManager[1].Optional = true;
            pManager[2].Optional = true;

            pManager[3].Optional = true;

        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("General Information", "Info", "List of general information from the IES file", GH_ParamAccess.list);

            pManager.AddIntegerParameter("Num of Lamps", "", "Number of lamps", GH_ParamAccess.item);
            pManager.AddNumberParameter("Lumens per Lamp", "", "Lumens per lamp", GH_ParamAccess.item);
            pManager.AddNumberParameter("Vertical Angles", "", "List of vertical angles", GH_ParamAccess.list);
            pManager.AddNumberParameter("Horizontal Angles", "", "List of horizontal angles", GH_ParamAccess.list);
            pManager.AddNumberParameter("Candela Values", "", "Candela values", GH_ParamAccess.tree);
            pManager.AddPointParameter("Candela Points", "", "Candela points", GH_ParamAccess.tree);
            pManager.AddGenericParameter("Image", "", "Rendered image of IES", GH_ParamAccess.item);
            pManager.AddMeshParameter("Mesh", "", "Mesh represent IES light", GH_ParamAccess.item);

            // Hides the default preview of Candela Points and Mesh; the component draws its own
            // mesh and cloud in DrawViewportMeshes.
            pManager.HideParameter(6);
            pManager.HideParameter(8);

            
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var iesData = default(IESData);
            double ydistance = 0.001;
            double rotationValue = 0;

            bool renderImage = false;
            bool renderPts = false;


            if (!DA.GetData(0, ref iesData)) return;
            DA.GetData(1, ref ydistance);
            DA.GetData(2, ref renderImage);
            DA.GetData(3, ref renderPts);

            showmesh = renderImage;
            showcloud = renderPts;

            // A zero distance is replaced with the default 0.001, keeping the source point (0,
            // -distance, 10) off the y = 0 plane where the image mesh is built.
            if (ydistance == 0)
            {
                ydistance = 0.001;
            }

            this.ydistance = ydistance;
            // Direction handed to RenderIESImage, which keeps only its X and Y; it is the world X
            // axis turned clockwise about Z by rotationValue degrees.
            var vector = Vector3d.XAxis;
            vector.Rotate(-RhinoMath.ToRadians(rotationValue), Vector3d.ZAxis);
            

            // Any exception from here on, such as Max on an empty angle list or a branch index
            // past the end of HorizontalAngles in Remap, becomes one error message on the
            // component.
            try
            {
                var combinedInfo = new List<string>
                {
                $"Version: {iesData.IESversion}",
                $"Manufacturer: {iesData.Manufac}",
                $"Luminaire Category: {iesData.Lumcat}",
                $"Luminaire: {iesData.Luminaire}",
                $"Lamp: {iesData.Lamp}",
                $"Shape: {iesData.Shape}"
                };

                DA.SetDataList(0, combinedInfo);
                DA.SetData(1, iesData.NumLamps);
                DA.SetData(2, iesData.LumensPerLamp);
                DA.SetDataList(3, iesData.VerticalAngles);
                DA.SetDataList(4, iesData.HorizontalAngles);

                var maxHorizontalAngles = iesData.HorizontalAngles.Max();

                // Scales the rotation by the largest horizontal angle over 180; for example, 30
                // degrees with a largest angle of 90 becomes 15.
                rotationValue = rotationValue * maxHorizontalAngles/180;


                GH_Structure<GH_Number> dataPoints = new GH_Structure<GH_Number>();
                // Each candela entry becomes one branch whose path is its key truncated to an int,
                // so a key of 22.5 lands on path {22}; keys that truncate to the same integer
                // share a branch.
                foreach (var kvp in iesData.CandelaValues)
                {
                    GH_Path path = new GH_Path((int)kvp.Key);
                    dataPoints.AppendRange(kvp.Value.Select(v => new GH_Number(v)), path);
                }
                DA.SetDataTree(5, dataPoints);

                var points = new GH_Structure<GH_Point>();
                // Remap pairs branch i with HorizontalAngles[i], so the branch order of this tree
                // must follow the order of the horizontal angle list.
                points = Remap(dataPoints, iesData);
                DA.SetDataTree(6, points);

                // Bounds are set before rendering, so they are in place even if a later step
                // throws.
                bb = BBox();

                if (renderImage)
                {
                    
                    var iespreview = RenderIESImage(iesData, 256, rotationValue, ydistance, vector);
                    UpdateColoredMesh(iespreview);
                    DA.SetData(7, iespreview);
                }

                if (renderPts)
                {
                    cloud = CloudNewMethod(points, iesData, ydistance);
                    // The cloud is built around (0, 0, 10); shifting it by -ydistance along Y
                    // moves that point onto the source marker at (0, -ydistance, 10), and the
                    // rotation then turns it about the vertical line through (0, -ydistance, 0).
                    cloud.Translate(0, -ydistance, 0);
                    cloud.Rotate(-RhinoMath.ToRadians(rotationValue), Vector3d.ZAxis, new Point3d(0, -ydistance, 0));

                }

                DA.SetData(8, coloredMesh);
            }

            catch (Exception ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Error parsing IES file: " + ex.Message);
            }

        }


        /// <summary>
        /// Converts each candela value to a point in spherical coordinates. The value is scaled
        /// linearly so the global minimum gives radius 0 and the maximum gives 10. The vertical
        /// angle is measured from +Z, and the branch's horizontal angle sets the azimuth. Y is
        /// negated and Z becomes 10 - z, so the source sits at (0, 0, 10) and vertical angle 0
        /// points straight down.
        /// </summary>
        private GH_Structure<GH_Point> Remap(GH_Structure<GH_Number> data, IESData iesData)
        {
            var minMax = GetMinMax(data);
            var modifiedData = new GH_Structure<GH_Point>();

            var angles = iesData.VerticalAngles;
            var hangles = iesData.HorizontalAngles;

            for (int branchIndex = 0; branchIndex < data.Branches.Count; branchIndex++)
            {
                var branch = data.Branches[branchIndex];
                var path = data.Paths[branchIndex];
                var modifiedBranch = new List<GH_Point>(branch.Count);
                // Throws when there are more branches than horizontal angles; the caller's catch
                // reports it.
                double horizontalAngle = hangles[branchIndex];
                double horizontalAngleRad = RhinoMath.ToRadians(horizontalAngle);

                // Stops at the shorter of the branch and the vertical angle list, so candela
                // values without a matching angle are dropped.
                for (int index = 0; index < branch.Count && index < angles.Count; index++)
                {
                    // Example: with min 0 and max 500, a value of 250 gives radius 5, which at
                    // vertical angle 0 lands at (0, 0, 5). If every value is equal, the divisor is
                    // zero and the coordinates become NaN.
                    double radialDistance = (branch[index].Value - minMax[0]) / (minMax[1] - minMax[0]) * 10;
                    double verticalAngle = angles[index];
                    double verticalAngleRad = RhinoMath.ToRadians(verticalAngle);

                    
                    double newX = radialDistance * Math.Sin(verticalAngleRad) * Math.Cos(horizontalAngleRad);
                    double newY = radialDistance * Math.Sin(verticalAngleRad) * Math.Sin(horizontalAngleRad);
                    double newZ = radialDistance * Math.Cos(verticalAngleRad);

                    modifiedBranch.Add(new GH_Point(new Point3d(newX, -newY, 10 - newZ)));
                }

                modifiedData.AppendRange(modifiedBranch, path);
            }

            return modifiedData;
        }

        /// <summary>
        /// Builds the preview cloud from the remapped and interpolated points, then completes it
        /// according to the largest horizontal angle: revolved for 0, mirrored into four quadrants
        /// for 90, mirrored into two halves for 180, left as is otherwise. It then drops exact
        /// duplicates and sets alpha by distance from the source.
        /// </summary>
        private PointCloud CloudNewMethod(GH_Structure<GH_Point> ghpoints, IESData iesData, double distance)
        {
            List<Point3d> total = TotalPoints(ghpoints);
            // These points are already in the list returned by TotalPoints; RemoveDuplicatePoints
            // later drops the repeats.
            foreach (var branch in ghpoints.Branches)
            {
                total.AddRange(branch.Select(pt => pt.Value));
            }

            PointCloud cloud = new PointCloud(total);

            var mirrorZX = Transform.Mirror(Rhino.Geometry.Plane.WorldZX);
            var mirrorYZ = Transform.Mirror(Rhino.Geometry.Plane.WorldYZ);


            // A largest angle of 0 means a single vertical plane of data whose points have Y = 0,
            // so X is their radius. Each point in total is swept around Z every 7.5 degrees, about
            // 48 copies per point.
            if (iesData.HorizontalAngles.Max() == 0)
            {
                var stepSize = 7.5 * (2 * Math.PI / 360);
                for (double i = 0; i < 2 * Math.PI; i += stepSize)
                {
                    foreach (Point3d pt in total)
                    {
                        var (newX, newY) = ToCartesian(pt.X, i);
                        var newPt = new Point3d(newX, newY, pt.Z);
                        cloud.Add(newPt, System.Drawing.Color.White);
                    }
                }
            }

            // Data covers 0–90 degrees: mirroring across ZX negates Y, then mirroring the doubled
            // cloud across YZ negates X, filling all four quadrants.
            if (iesData.HorizontalAngles.Max() == 90)
            {
                var secondCloud = cloud.Duplicate();
                secondCloud.Transform(mirrorZX);
                cloud.Merge((PointCloud)secondCloud);

                var thirdCloud = cloud.Duplicate();
                thirdCloud.Transform(mirrorYZ);
                cloud.Merge((PointCloud)thirdCloud);
            }

            // Data covers 0–180 degrees, one side of the ZX plane; mirroring across ZX supplies
            // the other half.
            if (iesData.HorizontalAngles.Max() == 180)
            {
                var secondCloud = cloud.Duplicate();
                secondCloud.Transform(mirrorZX);
                cloud.Merge((PointCloud)secondCloud);
            }

            cloud = RemoveDuplicatePoints(cloud);
            MapPointCloudAlpha(cloud, distance);
            return cloud;
        }

        /// <summary>
        /// Keeps the first occurrence of each location by exact Point3d equality, so points that
        /// differ only by rounding stay separate; every kept point is reset to white.
        /// </summary>
        private PointCloud RemoveDuplicatePoints(PointCloud cloud)
        {
            var points = new HashSet<Point3d>();
            var uniqueCloud = new PointCloud();

            for (int i = 0; i < cloud.Count; i++)
            {
                var pt = cloud[i].Location;
                if (points.Add(pt)) // HashSet.Add returns false if the item already exists
                {
                    uniqueCloud.Add(pt, System.Drawing.Color.White);
                }
            }
            return uniqueCloud;
        }
        /// <summary>
        /// Returns [min, max] over every value in all branches; Min throws on an empty tree.
        /// </summary>
        private List<double> GetMinMax(GH_Structure<GH_Number> data)
        {
            var flattenedList = data.Branches.SelectMany(branch => branch.Select(item => item.Value)).ToList();

            return new List<double> { flattenedList.Min(), flattenedList.Max() };
        }

        /// <summary>
        /// Chooses the renderer by the last horizontal angle truncated to an int. 0, 90 and 180
        /// each get their own renderer, values above 180 up to 360 use Render0_360, and anything
        /// else falls back to Render0_90; for example, 22.5 becomes 22 and gets Render0_90. Last
        /// throws on an empty list.
        /// </summary>
        public RenderStrategy CreateRenderStrategy(IESData iesData)
        {
            var lastOne = (int)iesData.HorizontalAngles.Last();


            if (lastOne == 0)
            {
                return new Render0(iesData);
            }

            else if (lastOne == 90)
            {
                return new Render0_90(iesData);
            }

            else if (lastOne == 180)
            {
                return new Render0_180(iesData);
            }

            else if (lastOne > 180 && lastOne <= 360)
            {
                return new Render0_360(iesData);
            }

            else
            {
                return new Render0_90(iesData);
            }
        }

        /// <summary>
        /// Passes the renderer only the X and Y of the given direction, with Z set to 0, along with
        /// size, rotation and distance.
        /// </summary>
        public System.Drawing.Bitmap RenderIESImage(IESData iesData, int size, double horizontalAngle, double distance, Vector3d xaxis)
        
        {
            var strategy = CreateRenderStrategy(iesData);

            float zAxisX = (float)xaxis.X;
            float zAxisY = (float)xaxis.Y;
            float zAxisZ = (float)xaxis.Z;

            Vector3 projectedVector = new Vector3((float)xaxis.X, (float)xaxis.Y, 0);
            var iesImage = strategy.Render(size, horizontalAngle, distance, projectedVector);
            return iesImage;
        }

        /// <summary>
        /// Makes every pixel white with alpha equal to its luma, weighted 0.3, 0.59 and 0.11. For
        /// example, RGB (100, 200, 50) gives 153.5, truncated to alpha 153. On any error it posts a
        /// warning and returns null.
        /// </summary>
        private System.Drawing.Bitmap TransparentImage(System.Drawing.Bitmap inputImage)
        {
            try
            {

                var result = new System.Drawing.Bitmap(inputImage.Width, inputImage.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                for (int y = 0; y < inputImage.Height; y++)
                {
                    for (int x = 0; x < inputImage.Width; x++)
                    {
                        System.Drawing.Color pixelColor = inputImage.GetPixel(x, y);
                        int intensity = (int)(0.3 * pixelColor.R + 0.59 * pixelColor.G + 0.11 * pixelColor.B);
                        int alpha = intensity;

                        System.Drawing.Color newColor = System.Drawing.Color.FromArgb(alpha, 255, 255, 255); // White with varying alpha
                        result.SetPixel(x, y, newColor);
                    }
                }
                return result;
            }
            catch (Exception ex)
            {

                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Error: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Fixed box from BBox so the viewport does not clip the 20-unit mesh or the cloud.
        /// </summary>
        public override BoundingBox ClippingBox => bb;

        /// <summary>
        /// Rebuilds coloredMesh as a grid with one vertex per pixel, spanning x from -10 to 10 and
        /// z from 0 to 20 on y = 0; for a null bitmap it prints a message and keeps the previous
        /// mesh.
        /// </summary>
        private void UpdateColoredMesh(System.Drawing.Bitmap iespreview)
        {
            if (iespreview == null)
            {
                RhinoApp.WriteLine("Bitmap must be 128x128 pixels.");
                return;
            }


            double totalWidth = 20;
            double totalHeight = 20;
            int width = iespreview.Width;
            int height = iespreview.Height;
            // Dividing by pixels minus one puts the first and last columns exactly on the edges;
            // 256 pixels give cells 20/255 ≈ 0.078 wide.
            double cellWidth = totalWidth / (width - 1);
            double cellHeight = totalHeight / (height - 1);

            coloredMesh = new Mesh();

            //colored mesh with vertices
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    double u = x * cellWidth;
                    double v = y * cellHeight;
                    coloredMesh.Vertices.Add(u - 10, 0, v);
                    // Bitmap rows run top to bottom while z rises, so vertex row y reads bitmap
                    // row height - 1 - y to keep the image upright.
                    var color = iespreview.GetPixel(x, height - 1 - y);
                    coloredMesh.VertexColors.Add(color);
                }
            }

            //mesh faces
            for (int y = 0; y < height-1; y++)
            {
                for (int x = 0; x < width-1; x++)
                {
                    // Vertices were added row by row, so y * width + x is a pixel's vertex index;
                    // each quad joins it with its right, upper-right and upper neighbours.
                    int p1 = y * width + x;
                    int p2 = p1 + 1;
                    int p3 = p1 + width;
                    int p4 = p3 + 1;
                    coloredMesh.Faces.AddFace(p1, p2, p4, p3);
                }
            }
        }

        /// <summary>
        /// The mesh is drawn with its per-vertex colours; the cloud is drawn at point size 2 with a
        /// light-yellow X at the source point (0, -ydistance, 10).
        /// </summary>
        public override void DrawViewportMeshes(IGH_PreviewArgs args)
        {
            if (showmesh)
            {
                if (coloredMesh != null) args.Display.DrawMeshFalseColors(coloredMesh);
            }
            
            if (showcloud)
            {
                if (cloud != null)
                {
                    
                    args.Display.DrawPointCloud(cloud, 2);
                    args.Display.DrawPoint(new Point3d(0, -ydistance, 10), Rhino.Display.PointStyle.X, Color.LightYellow, Color.LightYellow, 0.35f, 0f, 0f, 0f, false, false);
                }

            }
        }
        
        /// <summary>
        /// Box from (-10, -10, 0) to (10, 10, 20), inflated by 2 on every side to (-12, -12,
        /// -2)–(12, 12, 22).
        /// </summary>
        private BoundingBox BBox()
        {
            Point3d p1 = new Point3d(-10, -10, 0);
            Point3d p2 = new Point3d(10, 10, 20);
            BoundingBox bb = new BoundingBox(p1, p2);
            bb.Inflate(2);
            return bb;
        }

        /// <summary>
        /// Polar to Cartesian with delta in radians; for example, r = 2 and delta = π/2 give (0, 2)
        /// up to rounding.
        /// </summary>
        private (double, double) ToCartesian(double r, double delta)
        {
            double x = r * Math.Cos(delta);
            double y = r * Math.Sin(delta);
            return (x, y);
        }

        /// <summary>
        /// Flattens all branches into one list and fits a degree-2 NURBS curve using those points
        /// as control points. It then appends 101 points sampled at the ends of 100 equal-length
        /// segments, both ends included.
        /// </summary>
        private List<Point3d> TotalPoints(GH_Structure<GH_Point> points)
        {
            var total = new List<Point3d>();
            var steps = new List<Point3d>();

            foreach (var branch in points.Branches)
            {
                total.AddRange(branch.Select(pt => pt.Value));
            }

            var nurbsCurve = NurbsCurve.Create(false, 2, total);
            var interpolatedPoints = nurbsCurve.DivideByCount(100, true);
            foreach (var point in interpolatedPoints)
            {
                total.Add(nurbsCurve.PointAt(point));
            }

            return total;
        }

        /// <summary>
        /// True when the horizontal angles include 0 and either 180 or 360, and every angle whose
        /// 360 - angle is also a candela key matches it within 0.001 value by value. For example,
        /// 90 is compared with 270, and 0 with 360. Zip stops at the shorter list, and an angle
        /// missing from CandelaValues throws.
        /// </summary>
        private bool IsSymmetric(IESData iesData)
        {
            List<double> vangles = iesData.HorizontalAngles;
            bool hasZeroAndOneEighty = vangles.Contains(0.0) && (vangles.Contains(180.0) || vangles.Contains(360));

            bool symmetricValues = true;
            foreach (var angle in vangles)
            {
                double oppositeAngle = 360 - angle;
                if (iesData.CandelaValues.ContainsKey(oppositeAngle))
                {
                    var currentValues = iesData.CandelaValues[angle];
                    var oppositeValues = iesData.CandelaValues[oppositeAngle];
                    symmetricValues &= currentValues.Zip(oppositeValues, (a, b) => Math.Abs(a - b) < 0.001).All(x => x);
                }
            }

            bool result = hasZeroAndOneEighty && symmetricValues;
            return result;
        }

        /// <summary>
        /// Sets each point's alpha linearly from its distance to (0, -dist, 10): nearest 255,
        /// farthest 0. For example, with distances from 2 to 12, a point at 7 normalises to 0.5 and
        /// gets alpha 127. A null or empty cloud is left untouched.
        /// </summary>
        private void MapPointCloudAlpha(PointCloud pointCloud, double dist)
        {
            Point3d sourcePoint = new Point3d(0, -dist, 10) ;
            if (pointCloud == null || pointCloud.Count == 0) return;

            // Find min and max distance from the source point
            double minDistance = Double.MaxValue;
            double maxDistance = Double.MinValue;
            List<double> distances = new List<double>(pointCloud.Count);
            foreach (var item in pointCloud)
            {
                double distance = item.Location.DistanceTo(sourcePoint);
                distances.Add(distance);

                minDistance = Math.Min(minDistance, distance);
                maxDistance = Math.Max(maxDistance, distance);
            }

            // Map distances to alpha values and set point colors
            for (int i = 0; i < pointCloud.Count; i++)
            {
                // Normalize distance to a 0 - 1 range
                double normalizedDistance = (distances[i] - minDistance) / (maxDistance - minDistance);

                // Map normalized distance to an alpha value, assuming 0 is closest and 1 is farthest
                int alpha = (int)(255 * (1 - normalizedDistance)); // Closer points have higher alpha

                // Apply color with adjusted alpha
                var originalColor = pointCloud[i].Color;
                pointCloud[i].Color = Color.FromArgb(alpha, originalColor.R, originalColor.G, originalColor.B);
            }
        }

        public override GH_Exposure Exposure => GH_Exposure.tertiary;
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                // The icon is decoded from embedded resource bytes on each access.
                using (var ms = new System.IO.MemoryStream(Resources.ies1))
                {
                    return new System.Drawing.Bitmap(ms);
                }
            }
        }
        /// <summary>
        /// Fixed identity that Grasshopper stores in saved definitions; changing it breaks the link
        /// to existing instances.
        /// </summary>
        public override Guid ComponentGuid => new Guid("9C574260-A9ED-4E9C-B81A-71645CDD891D");

        protected override string HtmlHelp_Source()
        {
            GH_HtmlFormatter formatter = new GH_HtmlFormatter();
            formatter.Title = "Text tags";
            formatter.Description = "IES Parser based on Python code by Jane Doe \n https://code.example/jdoe/ies-render";

            return formatter.HtmlFormat();
        }

    }
}
