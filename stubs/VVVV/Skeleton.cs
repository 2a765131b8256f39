// Stand-in for vvvv's skeleton interfaces and its BVH loader node: reads real BVH files (hierarchy, offsets,
// channels, motion frames) and computes each joint's transforms.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using VVVV.SkeletonInterfaces;
using VVVV.Utils.VMath;

namespace VVVV.SkeletonInterfaces
{
    public interface IJoint
    {
        string Name { get; }
        int Id { get; }
        IJoint Parent { get; }
        List<IJoint> Children { get; }
        Matrix4x4 BaseTransform { get; }
        Matrix4x4 AnimationTransform { get; }
        Matrix4x4 CombinedTransform { get; }
        Vector3D Scale { get; }
        Vector3D Translation { get; }
        List<Vector2D> Constraints { get; }
        void CalculateCombinedTransforms();
        IJoint DeepCopy();
    }

    public interface ISkeleton
    {
        IJoint Root { get; }
        Dictionary<string, IJoint> JointTable { get; }
        ISkeleton DeepCopy();
    }
}

namespace VVVV.Nodes
{
    internal class BVHJoint : IJoint
    {
        public string Name { get; set; }
        public int Id { get; set; }
        public IJoint Parent { get; set; }
        public List<IJoint> Children { get; } = new List<IJoint>();
        public Matrix4x4 BaseTransform { get; set; } = Matrix4x4.Identity;
        public Matrix4x4 AnimationTransform { get; set; } = Matrix4x4.Identity;
        public Matrix4x4 CombinedTransform { get; set; } = Matrix4x4.Identity;
        public Vector3D Scale { get; set; } = new Vector3D(1, 1, 1);
        public Vector3D Translation { get; set; }
        public List<Vector2D> Constraints { get; } = new List<Vector2D> { new Vector2D(-1, 1), new Vector2D(-1, 1), new Vector2D(-1, 1) };
        public List<string> Channels { get; } = new List<string>();

        /// <summary>Combined = animation * base * parent's combined (row vectors), for this joint and every descendant.</summary>
        public void CalculateCombinedTransforms()
        {
            var parent = Parent?.CombinedTransform ?? Matrix4x4.Identity;
            CombinedTransform = AnimationTransform * BaseTransform * parent;
            foreach (var child in Children) child.CalculateCombinedTransforms();
        }

        public IJoint DeepCopy()
        {
            var copy = CopyTree(null);
            return copy;
        }

        internal BVHJoint CopyTree(BVHJoint parent)
        {
            var copy = new BVHJoint
            {
                Name = Name, Id = Id, Parent = parent, BaseTransform = BaseTransform, AnimationTransform = AnimationTransform,
                CombinedTransform = CombinedTransform, Scale = Scale, Translation = Translation
            };
            copy.Channels.AddRange(Channels);
            foreach (BVHJoint child in Children) copy.Children.Add(child.CopyTree(copy));
            return copy;
        }
    }

    internal class BVHSkeleton : ISkeleton
    {
        public IJoint Root { get; set; }
        public Dictionary<string, IJoint> JointTable { get; } = new Dictionary<string, IJoint>();

        public ISkeleton DeepCopy()
        {
            var copy = new BVHSkeleton { Root = Root?.DeepCopy() };
            void Index(IJoint j)
            {
                copy.JointTable[j.Name] = j;
                foreach (var c in j.Children) Index(c);
            }
            if (copy.Root != null) Index(copy.Root);
            return copy;
        }
    }

    public class BVHLoader
    {
        private readonly List<BVHJoint> _joints = new List<BVHJoint>();
        private readonly List<double[]> _frames = new List<double[]>();
        private BVHSkeleton _skeleton;

        public int FrameCount => _frames.Count;
        public float FrameTime { get; private set; }
        public ISkeleton Skeleton => _skeleton;

        /// <summary>Reads the HIERARCHY (joints, offsets, channels) and MOTION (frame count, frame time, values).</summary>
        public bool Load(string path)
        {
            _joints.Clear();
            _frames.Clear();
            var inv = CultureInfo.InvariantCulture;
            try
            {
                var tokens = new Queue<string>(File.ReadAllText(path).Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
                BVHJoint current = null, root = null;
                while (tokens.Count > 0)
                {
                    var t = tokens.Dequeue();
                    switch (t.ToUpperInvariant())
                    {
                        case "ROOT":
                        case "JOINT":
                        case "END":
                            var name = tokens.Dequeue();
                            if (t.ToUpperInvariant() == "END") name = (current?.Name ?? "") + "_End";
                            var joint = new BVHJoint { Name = name, Id = _joints.Count, Parent = current };
                            current?.Children.Add(joint);
                            if (root == null) root = joint;
                            _joints.Add(joint);
                            current = joint;
                            break;
                        case "}":
                            current = (BVHJoint)current?.Parent;
                            break;
                        case "OFFSET":
                            double x = double.Parse(tokens.Dequeue(), inv), y = double.Parse(tokens.Dequeue(), inv), z = double.Parse(tokens.Dequeue(), inv);
                            current.BaseTransform = Matrix4x4.Translate(x, y, z);
                            break;
                        case "CHANNELS":
                            int n = int.Parse(tokens.Dequeue(), inv);
                            for (int i = 0; i < n; i++) current.Channels.Add(tokens.Dequeue());
                            break;
                        case "MOTION":
                            tokens.Dequeue(); // Frames:
                            int frames = int.Parse(tokens.Dequeue(), inv);
                            tokens.Dequeue(); tokens.Dequeue(); // Frame Time:
                            FrameTime = float.Parse(tokens.Dequeue(), inv);
                            int values = _joints.Sum(j => j.Channels.Count);
                            for (int f = 0; f < frames; f++)
                                _frames.Add(Enumerable.Range(0, values).Select(_ => double.Parse(tokens.Dequeue(), inv)).ToArray());
                            tokens.Clear();
                            break;
                    }
                }
                if (root == null) return false;
                _skeleton = new BVHSkeleton { Root = root };
                foreach (var j in _joints) _skeleton.JointTable[j.Name] = j;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Sets every joint's animation transform from a frame's channel values.</summary>
        public void UpdateSkeleton(int frame)
        {
            if (_frames.Count == 0) return;
            var values = _frames[Math.Max(0, Math.Min(frame, _frames.Count - 1))];
            int index = 0;
            foreach (var joint in _joints)
            {
                var rotation = Matrix4x4.Identity;
                double tx = 0, ty = 0, tz = 0;
                foreach (var channel in joint.Channels)
                {
                    double v = values[index++];
                    switch (channel.ToLowerInvariant())
                    {
                        case "xposition": tx = v; break;
                        case "yposition": ty = v; break;
                        case "zposition": tz = v; break;
                        case "xrotation": rotation = Matrix4x4.Rotate(0, v * Math.PI / 180) * rotation; break;
                        case "yrotation": rotation = Matrix4x4.Rotate(1, v * Math.PI / 180) * rotation; break;
                        case "zrotation": rotation = Matrix4x4.Rotate(2, v * Math.PI / 180) * rotation; break;
                    }
                }
                joint.Translation = new Vector3D(tx, ty, tz);
                joint.AnimationTransform = rotation * Matrix4x4.Translate(tx, ty, tz);
            }
            _skeleton.Root.CalculateCombinedTransforms();
        }
    }
}
