/*
 * Grasshopper component that reads a BVH motion file through VVVV's BVH loader, poses the skeleton
 * at a chosen frame and outputs the frame count, frame time, joint positions, bone lines, joint
 * metadata, joint names and parent-child connection trees. SolveInstance checks the inputs, reuses
 * the cached loader while the path stays the same, clamps the frame, then walks the joint
 * hierarchy depth-first with ProcessAllChildrenWithConnections. That walk builds a flat joint list
 * and one two-item branch per bone. The connections become integer indices into that list, and
 * those indices pick endpoints from both the animated positions and the base offsets, so all three
 * must share the traversal order. VVVV vectors and matrix translations are remapped as (x, y, z)
 * -> (x, -z, y).
 */
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using Rhino.Geometry;
using VVVV.SkeletonInterfaces;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using VVVV.Utils.VMath;
using System.IO;
using System.Linq;
using Rhino.Commands;
using Wizard;

namespace NorriNex
{
    /// <summary>
    /// Grasshopper component wrapping the VVVV BVH loader; the fields below keep their state
    /// between solves of the same component instance.
    /// </summary>
    public class GHBVHLoader : GH_Component
    {
        /// <summary>
        /// Copy of the loader's skeleton taken after posing the most recently solved frame;
        /// replaced on every successful solve.
        /// </summary>
        private ISkeleton _cachedSkeleton = null;
        /// <summary>
        /// Path that _loader was last loaded from successfully; compared on each solve to decide
        /// whether to reload.
        /// </summary>
        private string _currentBvhFile = null;
        /// <summary>
        /// Frame count and frame time are copied from the loader at load time and reused for later
        /// solves of the same file.
        /// </summary>
        private int _totalFrames = 0;
        private float _frameTime = 0;
        /// <summary>
        /// Loader kept across solves, so changing only the Frame input reposes the skeleton instead
        /// of parsing the file again.
        /// </summary>
        private VVVV.Nodes.BVHLoader _loader =null;
        /// <summary>
        /// Constructor for the GHBVHLoader component.
        /// </summary>
        public GHBVHLoader()
          : base("BVH Loader", "BVH",
              "Loads a BVH file and extracts skeleton and animation data.",
              "Wizard", "B | Extra")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // The empty default path lets the component sit unconnected; SolveInstance then shows
            // a warning instead of failing.
            pManager.AddTextParameter("BVH File", "File", "Path to the BVH file.", GH_ParamAccess.item, "");
            pManager.AddIntegerParameter("Frame", "Frame", "Animation frame to evaluate.", GH_ParamAccess.item, 0);
            pManager[0].Optional = true;
            pManager[1].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddIntegerParameter("Total Animation Frames", "FrameCount", "Total number of frames in the loaded BVH animation sequence.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Frame Duration", "FrameTime", "Duration of each animation frame in seconds.", GH_ParamAccess.item);
            pManager.AddPointParameter("Base Joint Positions", "BaseJoints", "3D world space positions of all joints at base position.", GH_ParamAccess.list);
            pManager.AddPointParameter("Animated Joint Positions", "AnimJoints", "3D world space positions of all joints at the specified frame.", GH_ParamAccess.list);
            pManager.AddCurveParameter("Base Skeleton Lines", "BaseSkel", "3D lines representing the skeletal structure's base configuration before animation.", GH_ParamAccess.list);
            pManager.AddCurveParameter("Animated Skeleton Lines", "AnimSkel", "3D lines connecting parent and child joints at the specified frame.", GH_ParamAccess.list);
            pManager.AddGenericParameter("Joint Metadata", "JointData", "Detailed metadata for each joint including transforms, constraints, and properties.", GH_ParamAccess.list);
            pManager.AddTextParameter("Joint Names", "Names", "List of joint names in the skeleton hierarchy.", GH_ParamAccess.list);
            pManager.AddTextParameter("Joint Hierarchy", "Hierarchy", "Tree structure showing parent-child relationships between joints.", GH_ParamAccess.tree);
            pManager.AddIntegerParameter("Joint Connection Indices", "ConnectionIndices", "Indices mapping joint connections to their positions in the joint names list.", GH_ParamAccess.tree);
            // Base joints, animated joints and base lines are hidden from the viewport, so by
            // default only the animated skeleton lines preview.
            pManager.HideParameter(2);
            pManager.HideParameter(3);
            pManager.HideParameter(4);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string bvhFile = null;
            int frame = 0;

            // Cleared first so that an early return leaves no stale file label under the
            // component.
            Message = "";

            if (!DA.GetData(0, ref bvhFile) || string.IsNullOrEmpty(bvhFile))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "BVH file path is required.");
                return;
            }

            if (!File.Exists(bvhFile))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"BVH file does not exist: {bvhFile}");
                return;
            }

            if (!DA.GetData(1, ref frame))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Animation frame is required.");
                return;
            }

            try
            {

                // Reloads only when nothing is loaded yet or the path has changed; the same file
                // at another frame reuses the parsed data.
                if(_loader ==null  || _currentBvhFile!=bvhFile)
                {
                    _loader = new VVVV.Nodes.BVHLoader();
                    if (!_loader.Load(bvhFile))
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to load BVH file.");
                        return;
                    }
                    // The path is recorded only after a successful load, so a failed load is tried
                    // again on the next solve.
                    _currentBvhFile = bvhFile;
                    _totalFrames = _loader.FrameCount;
                    _frameTime = _loader.FrameTime;
                }

                // Out-of-range frames, whether negative or too large, fall back to the last frame:
                // with 120 frames, both 150 and -3 become 119.
                if (frame < 0 || frame >= _totalFrames)
                {
                    frame = _totalFrames - 1;
                }
                string fileName = Path.GetFileNameWithoutExtension(bvhFile);
                // Shows the file name without its folder or extension; for example, walk.bvh shows
                // as File: walk.
                Message = $"File: {fileName}\nFrames: {_totalFrames}";

                // Poses the loader's skeleton at the requested frame before it is copied, so the
                // copy holds that frame's animation transforms.
                _loader.UpdateSkeleton(frame);
                _cachedSkeleton = _loader.Skeleton.DeepCopy();

                if (_cachedSkeleton?.Root == null)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid skeleton data.");
                    return;
                }

                IJoint rootJoint = _cachedSkeleton.Root.DeepCopy();
                Dictionary<string, IJoint> jointTable = _cachedSkeleton.JointTable;

                if (rootJoint == null)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Root joint is null.");
                    return;
                }

                List<JointData> jointDataList = new List<JointData>();
                var jointConnectionsTree = new GH_Structure<GH_String>();
                // Combined transforms are computed before the traversal because each JointData
                // copies CombinedTransform as its joint is visited; Matrix4x4 is a struct here, so
                // the values are captured, not referenced.
                rootJoint.CalculateCombinedTransforms();
                ProcessAllChildrenWithConnections(rootJoint, jointDataList, jointConnectionsTree);

                if (jointDataList == null || jointDataList.Count == 0)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No joint data found.");
                    return;
                }

                rootJoint.CalculateCombinedTransforms();
                // Names and transforms keep the depth-first, parent-before-children order of the
                // traversal, so a joint's position in jointNames is its index in every list
                // output.
                var jointNames = jointDataList.Select(j => j.Name).ToList();
                var jointTransforms = jointDataList.Select(j => j.CombinedTransform).ToList();
                List<Point3d> animatedJointPositions = new List<Point3d>();
                foreach (var matrix in jointTransforms)
                {
                    if (matrix is Matrix4x4 vvvvMatrix)
                    {
                        // Reads the matrix translation row (m41, m42, m43) and reorders it the
                        // same way as ConvertVector3d: a VVVV translation of (1, 2, 3) becomes the
                        // Rhino point (1, -3, 2).
                        animatedJointPositions.Add(new Point3d(vvvvMatrix.m41, -vvvvMatrix.m43, vvvvMatrix.m42));
                    }
                    else
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Unexpected transform type: " + (matrix?.GetType().Name ?? "null"));
                    }
                }
                // Converts each name pair into parent and child indices, keeping branch {i} here
                // aligned with branch {i} of the name tree.
                var jointChainsTree = new GH_Structure<GH_Integer>();
                for (int i = 0; i < jointConnectionsTree.Branches.Count; i++)
                {
                    var connection = jointConnectionsTree.Branches[i];
                    if (connection == null || connection.Count < 2)
                    {
                        continue;
                    }
                    // IndexOf returns the first match, so joints that share a name all resolve to
                    // the first one; a name that is not found gives -1, which the line loops below
                    // skip.
                    int parentIndex = jointNames.IndexOf(connection[0].ToString());
                    int childIndex = jointNames.IndexOf(connection[1].ToString());
                    var path = new GH_Path(i);
                    jointChainsTree.Append(new GH_Integer(parentIndex), path);
                    jointChainsTree.Append(new GH_Integer(childIndex), path);
                }

                List<Curve> animatedSkeletonLines = new List<Curve>();
                List<Curve> joinedAnimatedSkeletonLines = new List<Curve>();

                for (int i = 0; i < jointChainsTree.Branches.Count; i++)
                {
                    var connection = jointChainsTree.Branches[i];
                    if (connection == null || connection.Count < 2)
                    {
                        continue;
                    }
                    int parentIndex = ((GH_Integer)connection[0]).Value;
                    int childIndex = ((GH_Integer)connection[1]).Value;

                    // Skips connections whose index is -1 or lies beyond the positions list, which
                    // happens when a transform was not a Matrix4x4 and no point was added for it.
                    if (parentIndex < 0 || childIndex < 0 || parentIndex >= animatedJointPositions.Count || childIndex >= animatedJointPositions.Count)
                    {
                        continue;
                    }
                    Line line = new Line(animatedJointPositions[parentIndex], animatedJointPositions[childIndex]);
                    // A zero-length bone, with parent and child at the same point, gives an
                    // invalid line and is left out, so there can be fewer lines than connections.
                    if(line.IsValid)
                        animatedSkeletonLines.Add(line.ToNurbsCurve());
                    joinedAnimatedSkeletonLines = Curve.JoinCurves(animatedSkeletonLines).ToList();
                }

                // Calculate base skeleton configuration
                List<BVHOffsetCalculator.JointOffset> baseOffsets = BVHOffsetCalculator.ExtractAndCalculateOffsets(rootJoint);

                // Local and cumulative offsets are split into separate point lists; only the
                // cumulative points are output, and they serve as the base joint positions.
                List<Point3d> baseLocalOffsetPoints = new List<Point3d>();
                List<Point3d> baseCumulativeOffsetPoints = new List<Point3d>();

                foreach (var offset in baseOffsets)
                {
                    baseLocalOffsetPoints.Add(offset.LocalOffset);
                    baseCumulativeOffsetPoints.Add(offset.CumulativeOffset);
                }

                List<Curve> baseSkeletonLines = new List<Curve>();
                List<Curve> joinedBaseSkeletonLines = new List<Curve>();

                for (int i = 0; i < jointChainsTree.Branches.Count; i++)
                {
                    var connection = jointChainsTree.Branches[i];
                    if (connection == null || connection.Count < 2)
                    {
                        continue;
                    }

                    int parentIndex = ((GH_Integer)connection[0]).Value;
                    int childIndex = ((GH_Integer)connection[1]).Value;

                    // Base lines reuse the indices derived from jointNames, so the offsets list
                    // must follow the same joint order as the traversal for the endpoints to
                    // match.
                    if (parentIndex < 0 || childIndex < 0 ||
                        parentIndex >= baseCumulativeOffsetPoints.Count || childIndex >= baseCumulativeOffsetPoints.Count)
                    {
                        continue;
                    }

                    Line line = new Line(baseCumulativeOffsetPoints[parentIndex], baseCumulativeOffsetPoints[childIndex]);
                    if (line.IsValid)
                        baseSkeletonLines.Add(line.ToNurbsCurve());
                    joinedBaseSkeletonLines = Curve.JoinCurves(baseSkeletonLines).ToList();
                }

                // Output indices follow the registration order in RegisterOutputParams.
                DA.SetData(0, _totalFrames);
                DA.SetData(1, _frameTime);
                DA.SetDataList(2, baseCumulativeOffsetPoints);  
                DA.SetDataList(3, animatedJointPositions);
                DA.SetDataList(4, baseSkeletonLines);
                DA.SetDataList(5, animatedSkeletonLines);
                DA.SetDataList(6, jointDataList);
                DA.SetDataList(7, jointNames);
                // The name tree and the index tree each have one branch per bone, with paths {0},
                // {1}, ... in the same order.
                DA.SetDataTree(8, jointConnectionsTree);
                DA.SetDataTree(9, jointChainsTree);
            }
            catch (Exception ex)
            {
                // Any exception from loading, posing or building geometry is shown on the
                // component with its stack trace instead of propagating to Grasshopper.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "An unexpected error occurred: " + ex.Message + "\n" + ex.StackTrace);
            }
        }

        private Transform ConvertToTransform(Matrix4x4 matrix)
        {
            return new Transform(0)
            {
                M00 = matrix.m11,
                M01 = matrix.m11,
                M02 = matrix.m12,
                M03 = matrix.m13,
                M10 = matrix.m14,
                M11 = matrix.m21,
                M12 = matrix.m22,
                M13 = matrix.m23,
                M20 = matrix.m24,
                M21 = matrix.m31,
                M22 = matrix.m32,
                M23 = matrix.m33,
                M30 = matrix.m34,
                M31 = matrix.m41,
                M32 = matrix.m42,
                M33 = matrix.m43,
            };
        }

        /// <summary>
        /// Flattens the hierarchy depth-first, parent before children, in the same order as
        /// ProcessAllChildrenWithConnections but without recording connections.
        /// </summary>
        private void ProcessAllChildren(IJoint currentJoint, List<JointData> jointDataList)
        {
            JointData jointData = new JointData
            {
                Name = currentJoint.Name,
                Constraints = ConvertVector2d(currentJoint.Constraints),
                Translation = ConvertVector3d(currentJoint.Translation),
                AnimationTransform = currentJoint.AnimationTransform,
                CombinedTransform = currentJoint.CombinedTransform,
                BaseTransform=currentJoint.BaseTransform
            };
            jointDataList.Add(jointData);


            foreach (var childJoint in currentJoint.Children)
            {
                ProcessAllChildren(childJoint, jointDataList);
            }
        }

        /// <summary>
        /// Records the joint, then for each child appends a new two-item branch (parent name, child
        /// name) before recursing, so bones are numbered in visit order. Example: a Hips joint with
        /// children Spine and LeftUpLeg gives {0} Hips, Spine, then every bone below Spine, then
        /// the branch Hips, LeftUpLeg.
        /// </summary>
        private void ProcessAllChildrenWithConnections(IJoint currentJoint, List<JointData> jointDataList, GH_Structure<GH_String> jointConnectionsTree)
        {
            JointData jointData = new JointData
            {
                Name = currentJoint.Name,
                Constraints = ConvertVector2d(currentJoint.Constraints),
                Translation = ConvertVector3d(currentJoint.Translation),
                AnimationTransform = currentJoint.AnimationTransform,
                CombinedTransform = currentJoint.CombinedTransform,
                BaseTransform = currentJoint.BaseTransform
            };
            jointDataList.Add(jointData);

            foreach (var childJoint in currentJoint.Children)
            {
                // The path is taken from the current branch count, so each new bone gets the next
                // free index even after deep recursion.
                var path = new GH_Path(jointConnectionsTree.Branches.Count);
                jointConnectionsTree.Append(new GH_String(currentJoint.Name), path);
                jointConnectionsTree.Append(new GH_String(childJoint.Name), path);
                ProcessAllChildrenWithConnections(childJoint, jointDataList, jointConnectionsTree);
            }
        }
        /// <summary>
        /// Builds chains of joint Ids that run along single-child links, starting at path {0}.
        /// </summary>
        private void ProcessJointChains(IJoint rootJoint, GH_Structure<GH_Integer> jointChainsTree)
        {
            ProcessJointChainRecursive(rootJoint, jointChainsTree, new GH_Path(0));
        }

        private void ProcessJointChainRecursive(IJoint currentJoint, GH_Structure<GH_Integer> jointChainsTree, GH_Path currentPath)
        {
            jointChainsTree.Append(new GH_Integer(currentJoint.Id), currentPath);

            // A single child continues the current branch. Several children each start a new
            // branch numbered by the branch count at that moment, so the chain ends at a fork.
            // Example: Root -> A -> (B, C) gives {0} Root, A, then {1} starting at B, and C's
            // branch numbered after all of B's branches.
            if (currentJoint.Children.Count == 1)
            {
                ProcessJointChainRecursive(currentJoint.Children[0], jointChainsTree, currentPath);
            }
            else if (currentJoint.Children.Count > 1)
            {
                for (int i = 0; i < currentJoint.Children.Count; i++)
                {
                    var newBranchPath = new GH_Path(jointChainsTree.Branches.Count);
                    ProcessJointChainRecursive(currentJoint.Children[i], jointChainsTree, newBranchPath);
                }
            }
        }
        /// <summary>
        /// Collects base data for each joint by walking from the root, with a default Matrix4x4 as
        /// the starting parent transform.
        /// </summary>
        private List<JointData> GetBaseSkeletonConfiguration(ISkeleton skeleton)
        {
            List<JointData> baseJointData = new List<JointData>();

            // Start recursive traversal from the root joint
            TraverseAndStoreTransforms(skeleton.Root, new Matrix4x4(), baseJointData);

            return baseJointData;
        }

        private void TraverseAndStoreTransforms(IJoint currentJoint, Matrix4x4 parentTransform = new Matrix4x4(), List<JointData> baseJointData = null)
        {
            // Get the base transform of the current joint
            Matrix4x4 baseTransform = currentJoint.BaseTransform;

            // Calculate the global transformation: combine parent transform with the base transform
            Matrix4x4 combinedParentChildTransformBase = new Matrix4x4();
            // Blend writes its result into combinedParentChildTransformBase, which is then passed
            // down as the parent transform to every child.
            Matrix4x4Utils.Blend(parentTransform, baseTransform, 0, 0, ref combinedParentChildTransformBase);

            // Create a joint data object and store the joint's base transformation and world transformation
            JointData jointData = new JointData
            {
                Name = currentJoint.Name,
                Translation = ConvertVector3d(currentJoint.Translation),
                BaseTransform = baseTransform,
                CombinedTransform = combinedParentChildTransformBase
            };

            // Store the joint data
            baseJointData.Add(jointData);

            // Recursively traverse through each child joint
            foreach (var childJoint in currentJoint.Children)
            {
                TraverseAndStoreTransforms(childJoint, combinedParentChildTransformBase, baseJointData);
            }
        }

        /// <summary>
        /// Copies each constraint's x and y into a Rhino Vector2d, keeping the list order.
        /// </summary>
        private List<Vector2d> ConvertVector2d(List<Vector2D> vector2dList)
        {
            List<Vector2d> rhinoVector2dList = new List<Vector2d>();

            foreach (var vector in vector2dList)
            {
                rhinoVector2dList.Add(new Vector2d(vector.x, vector.y));
            }

            return rhinoVector2dList;
        }

        private Vector3d ConvertVector3d(Vector3D vector3d)
        {
            // Remaps the axes as (x, y, z) -> (x, -z, y), the same mapping used for the animated
            // joint positions; for example, (1, 2, 3) becomes (1, -3, 2).
            return new Vector3d(vector3d.x, -vector3d.z, vector3d.y);
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                // Decodes the embedded image bytes into a new bitmap each time the icon is
                // requested.
                using (var ms = new MemoryStream(Properties.Resources.bvh))
                {
                    return new System.Drawing.Bitmap(ms);
                }
            }
        }

        /// <summary>
        /// Grasshopper uses this Guid to identify the component in saved definitions, so it must
        /// stay fixed.
        /// </summary>
        public override Guid ComponentGuid => new Guid("CFEC88E7-90F9-4BEF-ACA8-BBA208E60D00");

        public override bool IsPreviewCapable => true;
        /// <summary>
        /// Places the component in the secondary group of its panel.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.secondary;
    }
}
