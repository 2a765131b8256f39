// Stand-in for Grasshopper's data trees: paths, structures of goo and the scripting DataTree.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Data
{
    public class GH_Path : IComparable<GH_Path>, IEquatable<GH_Path>
    {
        private readonly int[] _indices;

        public GH_Path() : this(0) { }
        public GH_Path(params int[] indices) { _indices = (int[])(indices ?? new int[0]).Clone(); }
        public GH_Path(GH_Path other) : this(other._indices) { }

        public int[] Indices => (int[])_indices.Clone();
        public int Length => _indices.Length;
        public int this[int index] => _indices[index];

        public GH_Path AppendElement(int index) => new GH_Path(_indices.Concat(new[] { index }).ToArray());

        public int CompareTo(GH_Path other)
        {
            for (int i = 0; i < Math.Min(Length, other.Length); i++)
                if (_indices[i] != other._indices[i]) return _indices[i].CompareTo(other._indices[i]);
            return Length.CompareTo(other.Length);
        }

        public bool Equals(GH_Path other) => other != null && _indices.SequenceEqual(other._indices);
        public override bool Equals(object obj) => Equals(obj as GH_Path);
        public override int GetHashCode() => _indices.Aggregate(17, (h, i) => h * 31 + i);
        public override string ToString() => "{" + string.Join(";", _indices) + "}";
    }

    public interface IGH_Structure
    {
        IList<GH_Path> Paths { get; }
        int PathCount { get; }
        int DataCount { get; }
        bool IsEmpty { get; }
        IList get_Branch(GH_Path path);
        IList get_Branch(int index);
        IEnumerable<IGH_Goo> AllData(bool skipNulls);
        void Clear();
    }

    public class GH_Structure<T> : IGH_Structure where T : IGH_Goo
    {
        private readonly SortedDictionary<GH_Path, List<T>> _branches = new SortedDictionary<GH_Path, List<T>>();

        public GH_Structure() { }

        public GH_Structure(GH_Structure<T> other, bool shallowCopy)
        {
            foreach (var kv in other._branches)
                _branches[kv.Key] = kv.Value.Select(v => shallowCopy || v == null ? v : (T)v.Duplicate()).ToList();
        }

        public IList<GH_Path> Paths => _branches.Keys.ToList();
        public IList<List<T>> Branches => _branches.Values.ToList();
        public int PathCount => _branches.Count;
        public int DataCount => _branches.Values.Sum(b => b.Count);
        public bool IsEmpty => DataCount == 0;

        public List<T> this[GH_Path path] => get_Branch(path) as List<T>;

        public List<T> EnsurePath(GH_Path path)
        {
            if (!_branches.TryGetValue(path, out var list)) _branches[path] = list = new List<T>();
            return list;
        }

        public List<T> EnsurePath(params int[] path) => EnsurePath(new GH_Path(path));

        public void Append(T data) => Append(data, new GH_Path(0));
        public void Append(T data, GH_Path path) => EnsurePath(path).Add(data);
        public void AppendRange(IEnumerable<T> data) => AppendRange(data, new GH_Path(0));
        public void AppendRange(IEnumerable<T> data, GH_Path path) => EnsurePath(path).AddRange(data);

        public IList get_Branch(GH_Path path) => _branches.TryGetValue(path, out var list) ? list : null;
        public IList get_Branch(int index) => _branches.Values.ElementAt(index);
        public bool PathExists(GH_Path path) => _branches.ContainsKey(path);

        public List<T> FlattenData() => _branches.Values.SelectMany(b => b).ToList();

        public IEnumerable<IGH_Goo> AllData(bool skipNulls) => FlattenData().Cast<IGH_Goo>().Where(g => !skipNulls || g != null);

        /// <summary>Puts all items, in path order, into one branch (path {0} when none is given).</summary>
        public void Flatten(GH_Path path)
        {
            var all = FlattenData();
            _branches.Clear();
            EnsurePath(path ?? new GH_Path(0)).AddRange(all);
        }

        public void Clear() => _branches.Clear();

        public void MergeStructure(GH_Structure<T> other)
        {
            foreach (var kv in other._branches) EnsurePath(kv.Key).AddRange(kv.Value);
        }

        public GH_Structure<T> Duplicate() => new GH_Structure<T>(this, false);

        public override string ToString() => $"Tree ({PathCount} branches, {DataCount} items)";
    }
}

namespace Grasshopper
{
    using Grasshopper.Kernel.Data;

    public interface IGH_DataTree
    {
        IList<GH_Path> Paths { get; }
        int BranchCount { get; }
        IList Branch(GH_Path path);
    }

    public class DataTree<T> : IGH_DataTree
    {
        private readonly SortedDictionary<GH_Path, List<T>> _branches = new SortedDictionary<GH_Path, List<T>>();

        public IList<GH_Path> Paths => _branches.Keys.ToList();
        public IList<List<T>> Branches => _branches.Values.ToList();
        public int BranchCount => _branches.Count;
        public int DataCount => _branches.Values.Sum(b => b.Count);

        public List<T> EnsurePath(GH_Path path)
        {
            if (!_branches.TryGetValue(path, out var list)) _branches[path] = list = new List<T>();
            return list;
        }

        public List<T> EnsurePath(params int[] path) => EnsurePath(new GH_Path(path));
        public void Add(T data) => Add(data, new GH_Path(0));
        public void Add(T data, GH_Path path) => EnsurePath(path).Add(data);
        public void AddRange(IEnumerable<T> data) => AddRange(data, new GH_Path(0));
        public void AddRange(IEnumerable<T> data, GH_Path path) => EnsurePath(path).AddRange(data);
        public List<T> Branch(GH_Path path) => _branches.TryGetValue(path, out var list) ? list : null;
        public List<T> Branch(params int[] path) => Branch(new GH_Path(path));
        IList IGH_DataTree.Branch(GH_Path path) => Branch(path);
        public bool PathExists(GH_Path path) => _branches.ContainsKey(path);
        public List<T> AllData() => _branches.Values.SelectMany(b => b).ToList();
        public void Clear() => _branches.Clear();
    }
}
