// Stand-in for RhinoCommon (Rhino 3D's SDK, a CAD host): block (instance) definitions of the document, their
// user dictionaries and linked source archives. Preview bitmaps come from a renderer and are left blank.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino.Collections;
using Rhino.Display;
using Rhino.FileIO;
using Rhino.Geometry;

namespace Rhino.DocObjects
{
    public enum InstanceDefinitionUpdateType { Static = 0, Embedded = 1, LinkedAndEmbedded = 2, Linked = 3 }

    public class InstanceDefinition
    {
        internal readonly List<RhinoObject> Objects = new List<RhinoObject>();

        public string Name { get; internal set; }
        public string Description { get; internal set; }
        public Guid Id { get; } = Guid.NewGuid();
        public int Index { get; internal set; }
        public bool IsDeleted { get; internal set; }
        public InstanceDefinitionUpdateType UpdateType { get; internal set; } = InstanceDefinitionUpdateType.Static;
        public string SourceArchive { get; internal set; } = "";
        public ArchivableDictionary UserDictionary { get; } = new ArchivableDictionary();

        public RhinoObject[] GetObjects() => Objects.ToArray();

        public Bitmap CreatePreviewBitmap(DefinedViewportProjection definedViewportProjection, DisplayMode displayMode, Size bitmapSize) =>
            new Bitmap(bitmapSize.Width, bitmapSize.Height);
    }

    /// <summary>A block definition as stored in a 3dm file.</summary>
    public class InstanceDefinitionGeometry
    {
        internal readonly List<Guid> ObjectIds = new List<Guid>();

        public string Name { get; set; }
        public string Description { get; set; }
        public Guid Id { get; internal set; } = Guid.NewGuid();
        public ArchivableDictionary UserDictionary { get; } = new ArchivableDictionary();
        public Guid[] GetObjectIds() => ObjectIds.ToArray();
    }
}

namespace Rhino.Display
{
    public enum DisplayMode { Wireframe = 0, Shaded = 1, RenderPreview = 2 }
}

namespace Rhino.Collections
{
    public class ArchivableDictionary : IEnumerable<KeyValuePair<string, object>>
    {
        private readonly Dictionary<string, object> _items = new Dictionary<string, object>();

        public int Count => _items.Count;
        public bool Set(string key, string value) { _items[key] = value; return true; }
        public bool Set(string key, int value) { _items[key] = value; return true; }
        public bool ContainsKey(string key) => _items.ContainsKey(key);

        public bool TryGetString(string key, out string value)
        {
            value = _items.TryGetValue(key, out var v) ? v as string : null;
            return value != null;
        }

        public bool TryGetInteger(string key, out int value)
        {
            bool found = _items.TryGetValue(key, out var v) && v is int;
            value = found ? (int)v : 0;
            return found;
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Rhino.FileIO
{
    public class FileReference
    {
        private FileReference(string fullPath) { FullPath = fullPath; }
        public string FullPath { get; }
        public static FileReference CreateFromFullPath(string fullPath) => new FileReference(fullPath);
    }
}

namespace Rhino.DocObjects.Tables
{
    public class InstanceDefinitionTable : IEnumerable<InstanceDefinition>
    {
        private readonly List<InstanceDefinition> _definitions = new List<InstanceDefinition>();

        public int Count => _definitions.Count(d => !d.IsDeleted);
        public InstanceDefinition this[int index] => _definitions[index];

        public InstanceDefinition Find(string instanceDefinitionName) =>
            _definitions.FirstOrDefault(d => !d.IsDeleted && string.Equals(d.Name, instanceDefinitionName, StringComparison.OrdinalIgnoreCase));

        public int Add(string name, string description, Point3d basePoint, IEnumerable<GeometryBase> geometry) =>
            Add(name, description, basePoint, geometry, null);

        /// <summary>A new definition whose objects are the geometry moved so that the base point is the origin.</summary>
        public int Add(string name, string description, Point3d basePoint, IEnumerable<GeometryBase> geometry, IEnumerable<ObjectAttributes> attributes)
        {
            if (string.IsNullOrWhiteSpace(name) || Find(name) != null || geometry == null) return -1;
            var definition = new InstanceDefinition { Name = name, Description = description ?? "", Index = _definitions.Count };
            SetGeometry(definition, geometry, attributes, basePoint);
            if (definition.Objects.Count == 0) return -1;
            _definitions.Add(definition);
            return definition.Index;
        }

        private static void SetGeometry(InstanceDefinition definition, IEnumerable<GeometryBase> geometry, IEnumerable<ObjectAttributes> attributes, Point3d basePoint)
        {
            var atts = attributes?.ToList() ?? new List<ObjectAttributes>();
            definition.Objects.Clear();
            int i = 0;
            foreach (var g in geometry)
            {
                if (g != null)
                {
                    var copy = g.Duplicate();
                    copy.Transform(Transform.Translation(Point3d.Origin - basePoint));
                    definition.Objects.Add(new RhinoObject(copy, i < atts.Count ? atts[i]?.Duplicate() : null));
                }
                i++;
            }
        }

        private bool Valid(int idefIndex) => idefIndex >= 0 && idefIndex < _definitions.Count;

        public bool ModifyGeometry(int idefIndex, IEnumerable<GeometryBase> newGeometry) => ModifyGeometry(idefIndex, newGeometry, null);

        public bool ModifyGeometry(int idefIndex, IEnumerable<GeometryBase> newGeometry, IEnumerable<ObjectAttributes> newAttributes)
        {
            if (!Valid(idefIndex) || _definitions[idefIndex].IsDeleted) return false;
            SetGeometry(_definitions[idefIndex], newGeometry, newAttributes, Point3d.Origin);
            return true;
        }

        public bool Modify(int idefIndex, string newName, string newDescription, bool quiet)
        {
            if (!Valid(idefIndex) || _definitions[idefIndex].IsDeleted) return false;
            var other = Find(newName);
            if (other != null && other.Index != idefIndex) return false;
            _definitions[idefIndex].Name = newName;
            _definitions[idefIndex].Description = newDescription;
            return true;
        }

        public bool ModifySourceArchive(int idefIndex, FileReference sourceArchive, InstanceDefinitionUpdateType updateType, bool quiet)
        {
            if (!Valid(idefIndex) || sourceArchive == null || !System.IO.File.Exists(sourceArchive.FullPath)) return false;
            _definitions[idefIndex].SourceArchive = sourceArchive.FullPath;
            _definitions[idefIndex].UpdateType = updateType;
            return true;
        }

        /// <summary>
        /// Only sets IsDeleted: deleteReferences and quiet are ignored and placed instances are
        /// never looked at, so this succeeds even for a block in use with deleteReferences false,
        /// which RhinoCommon refuses.
        /// </summary>
        public bool Delete(int idefIndex, bool deleteReferences, bool quiet)
        {
            if (!Valid(idefIndex)) return false;
            _definitions[idefIndex].IsDeleted = true;
            return true;
        }

        public InstanceDefinition[] GetList(bool ignoreDeleted) => _definitions.Where(d => !ignoreDeleted || !d.IsDeleted).ToArray();

        public IEnumerator<InstanceDefinition> GetEnumerator() => _definitions.Where(d => !d.IsDeleted).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
