/*
 * Walks a joint hierarchy depth-first from the root and records, for each joint, its translation,
 * its scale and its summed position, all converted into Rhino axes. ExtractAndCalculateOffsets
 * starts the recursion at the origin. CalculateOffsetsRecursive adds each joint to the shared list
 * before it visits that joint's children. PrintOffsets writes the names and offsets to the
 * console.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;

namespace Wizard
{
    public class BVHOffsetCalculator
    {
        public class JointOffset
        {
            public string Name { get; set; }
            public Rhino.Geometry.Point3d LocalOffset { get; set; }
            public Rhino.Geometry.Point3d CumulativeOffset { get; set; }
            public Rhino.Geometry.Vector3d Scale { get; set; }
        }

        public static List<JointOffset> ExtractAndCalculateOffsets(VVVV.SkeletonInterfaces.IJoint rootJoint)
        {
            var offsets = new List<JointOffset>();
            CalculateOffsetsRecursive(rootJoint, Rhino.Geometry.Point3d.Origin, offsets);
            return offsets;
        }

        private static void CalculateOffsetsRecursive(VVVV.SkeletonInterfaces.IJoint currentJoint, Rhino.Geometry.Point3d parentCumulativeOffset, List<JointOffset> offsets)
        {
            VVVV.Utils.VMath.Matrix4x4 baseTransform = currentJoint.BaseTransform;
            // Translation comes from row4 of the base transform and is remapped from (x, y, z) to
            // (x, -z, y), so a row4 of (1, 2, 3) becomes (1, -3, 2).
            var localOffset = new Rhino.Geometry.Point3d(baseTransform.row4.x, -baseTransform.row4.z, baseTransform.row4.y);
            // Because the root starts from the origin, its cumulative offset equals its local
            // offset; a child with local (1,0,0) under a root at (0,0,1) ends at (1,0,1).
            var cumulativeOffset = parentCumulativeOffset + localOffset;

            // Scale uses the same axis remap as the offset.
            var scale = new Rhino.Geometry.Vector3d(currentJoint.Scale.x, -currentJoint.Scale.z, currentJoint.Scale.y);

            // Adding before recursing gives pre-order: every parent precedes its descendants in
            // the list.
            offsets.Add(new JointOffset
            {
                Name = currentJoint.Name,
                LocalOffset = localOffset,
                CumulativeOffset = cumulativeOffset,
                Scale = scale
            });

            foreach (var child in currentJoint.Children)
            {
                CalculateOffsetsRecursive(child, cumulativeOffset, offsets);
            }
        }

        /// <summary>
        /// Scale is not printed.
        /// </summary>
        public static void PrintOffsets(List<JointOffset> offsets)
        {
            foreach (var offset in offsets)
            {
                Console.WriteLine($"Joint: {offset.Name}");
                Console.WriteLine($"  Local Offset: {offset.LocalOffset}");
                Console.WriteLine($"  Cumulative Offset: {offset.CumulativeOffset}");
                Console.WriteLine();
            }
        }
    }
}
