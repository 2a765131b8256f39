// Stand-in for GH_IO (Grasshopper's file io): an in-memory chunk tree that a component writes to and reads back.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace GH_IO.Serialization
{
    public interface GH_IWriter
    {
        void SetBoolean(string name, bool value);
        void SetInt32(string name, int value);
        void SetDouble(string name, double value);
        void SetString(string name, string value);
        void SetString(string name, int index, string value);
        void SetSingle(string name, float value);
        void SetGuid(string name, Guid value);
        void SetPoint3D(string name, GH_IO.Types.GH_Point3D value);
        void SetDrawingColor(string name, Color value);
        void SetDrawingPointF(string name, PointF value);
        void SetByteArray(string name, byte[] value);
        GH_IWriter CreateChunk(string name);
        GH_IWriter CreateChunk(string name, int index);
    }

    public interface GH_IReader
    {
        bool ItemExists(string name);
        bool GetBoolean(string name);
        int GetInt32(string name);
        double GetDouble(string name);
        string GetString(string name);
        string GetString(string name, int index);
        Guid GetGuid(string name);
        GH_IO.Types.GH_Point3D GetPoint3D(string name);
        Color GetDrawingColor(string name);
        PointF GetDrawingPointF(string name);
        byte[] GetByteArray(string name);
        bool TryGetBoolean(string name, ref bool value);
        bool TryGetInt32(string name, ref int value);
        bool TryGetDouble(string name, ref double value);
        bool TryGetString(string name, ref string value);
        bool TryGetSingle(string name, ref float value);
        bool TryGetGuid(string name, ref Guid value);
        bool TryGetDrawingColor(string name, ref Color value);
        bool TryGetDrawingPointF(string name, ref PointF value);
        GH_IReader FindChunk(string name);
        GH_IReader FindChunk(string name, int index);
        bool ChunkExists(string name);
    }

    /// <summary>A chunk that is written and read in memory; Write then Read round-trips.</summary>
    public class GH_LooseChunk : GH_IWriter, GH_IReader
    {
        private readonly Dictionary<string, object> _items = new Dictionary<string, object>();
        private readonly Dictionary<string, GH_LooseChunk> _chunks = new Dictionary<string, GH_LooseChunk>();

        public GH_LooseChunk(string name) { Name = name; }

        public string Name { get; }

        private static string Key(string name, int index) => name + "\u0001" + index;
        private void Set(string key, object value) => _items[key] = value;
        private T Get<T>(string key)
        {
            if (!_items.TryGetValue(key, out var v)) throw new KeyError(key);
            return (T)v;
        }
        private bool TryGet<T>(string key, ref T value)
        {
            if (!_items.TryGetValue(key, out var v) || !(v is T t)) return false;
            value = t;
            return true;
        }

        public void SetBoolean(string name, bool value) => Set(name, value);
        public void SetInt32(string name, int value) => Set(name, value);
        public void SetDouble(string name, double value) => Set(name, value);
        public void SetString(string name, string value) => Set(name, value);
        public void SetString(string name, int index, string value) => Set(Key(name, index), value);
        public void SetSingle(string name, float value) => Set(name, value);
        public void SetGuid(string name, Guid value) => Set(name, value);
        public void SetPoint3D(string name, GH_IO.Types.GH_Point3D value) => Set(name, value);
        public void SetDrawingColor(string name, Color value) => Set(name, value);
        public void SetDrawingPointF(string name, PointF value) => Set(name, value);
        public void SetByteArray(string name, byte[] value) => Set(name, value);
        public GH_IWriter CreateChunk(string name) => CreateChunk(name, 0);
        public GH_IWriter CreateChunk(string name, int index)
        {
            var chunk = new GH_LooseChunk(name);
            _chunks[Key(name, index)] = chunk;
            return chunk;
        }

        public bool ItemExists(string name) => _items.ContainsKey(name);
        public bool GetBoolean(string name) => Get<bool>(name);
        public int GetInt32(string name) => Get<int>(name);
        public double GetDouble(string name) => Get<double>(name);
        public string GetString(string name) => Get<string>(name);
        public string GetString(string name, int index) => Get<string>(Key(name, index));
        public Guid GetGuid(string name) => Get<Guid>(name);
        public GH_IO.Types.GH_Point3D GetPoint3D(string name) => Get<GH_IO.Types.GH_Point3D>(name);
        public Color GetDrawingColor(string name) => Get<Color>(name);
        public PointF GetDrawingPointF(string name) => Get<PointF>(name);
        public byte[] GetByteArray(string name) => Get<byte[]>(name);
        public bool TryGetBoolean(string name, ref bool value) => TryGet(name, ref value);
        public bool TryGetInt32(string name, ref int value) => TryGet(name, ref value);
        public bool TryGetDouble(string name, ref double value) => TryGet(name, ref value);
        public bool TryGetString(string name, ref string value) => TryGet(name, ref value);
        public bool TryGetSingle(string name, ref float value) => TryGet(name, ref value);
        public bool TryGetGuid(string name, ref Guid value) => TryGet(name, ref value);
        public bool TryGetDrawingColor(string name, ref Color value) => TryGet(name, ref value);
        public bool TryGetDrawingPointF(string name, ref PointF value) => TryGet(name, ref value);
        public GH_IReader FindChunk(string name) => FindChunk(name, 0);
        public GH_IReader FindChunk(string name, int index) => _chunks.TryGetValue(Key(name, index), out var c) ? c : null;
        public bool ChunkExists(string name) => _chunks.ContainsKey(Key(name, 0));

        private class KeyError : Exception
        {
            public KeyError(string key) : base("Item not found: " + key.Replace("\u0001", ":")) { }
        }
    }
}

namespace GH_IO.Types
{
    public struct GH_Point3D
    {
        public double x, y, z;
        public GH_Point3D(double x, double y, double z) { this.x = x; this.y = y; this.z = z; }
    }
}
