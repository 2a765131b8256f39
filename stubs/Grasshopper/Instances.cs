// Stand-in for Grasshopper (a CAD host's visual-programming plug-in): the loading of a .gha and the host's singletons.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;

namespace Grasshopper
{
    public delegate void CanvasCreatedEventHandler(GH_Canvas canvas);

    /// <summary>The host's display settings.</summary>
    public static class CentralSettings
    {
        public static bool PreviewMeshEdges { get; set; } = true;
    }

    public static class Instances
    {
        public static GH_Canvas ActiveCanvas { get; internal set; }

        public static event CanvasCreatedEventHandler CanvasCreated;

        public static GH_ComponentServer ComponentServer { get; } = new GH_ComponentServer();

        /// <summary>The host's settings, kept for the session.</summary>
        public static GH_SettingsServer Settings { get; } = new GH_SettingsServer();

        /// <summary>The editor window that holds the canvas; the host never shows it.</summary>
        public static GUI.GH_DocumentEditor DocumentEditor { get; internal set; }

        public static GH_DocumentServer DocumentServer { get; } = new GH_DocumentServer();

        internal static void OnCanvasCreated(GH_Canvas canvas)
        {
            ActiveCanvas = canvas;
            if (DocumentEditor == null) DocumentEditor = new GUI.GH_DocumentEditor();
            CanvasCreated?.Invoke(canvas);
        }
    }
}

namespace Grasshopper.Kernel
{
    /// <summary>The open documents; adding and removing one raises the events.</summary>
    public class GH_DocumentServer
    {
        public delegate void DocumentAddedEventHandler(GH_DocumentServer sender, GH_Document doc);
        public delegate void DocumentRemovedEventHandler(GH_DocumentServer sender, GH_Document doc);

        private readonly List<GH_Document> _documents = new List<GH_Document>();

        public event DocumentAddedEventHandler DocumentAdded;
        public event DocumentRemovedEventHandler DocumentRemoved;

        public void AddDocument(GH_Document document)
        {
            if (document == null || _documents.Contains(document)) return;
            _documents.Add(document);
            DocumentAdded?.Invoke(this, document);
        }

        public void RemoveDocument(GH_Document document)
        {
            if (_documents.Remove(document)) DocumentRemoved?.Invoke(this, document);
        }
    }

    public class GH_SettingsServer
    {
        /// <summary>
        /// Values live only in this dictionary for the life of the process. Grasshopper's settings
        /// server, by contrast, also writes its settings to files and reads them back in later
        /// sessions.
        /// </summary>
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public string GetValue(string key, string @default) => _values.TryGetValue(key, out var v) && v is string s ? s : @default;
        public void SetValue(string key, string value) => _values[key] = value;
    }

    public enum GH_LoadingInstruction { Proceed, Abort }

    public abstract class GH_AssemblyInfo
    {
        public virtual string Name => null;
        public virtual Bitmap Icon => null;
        public virtual string Description => null;
        public virtual Guid Id => Guid.Empty;
        public virtual string AuthorName => null;
        public virtual string AuthorContact => null;
        public virtual string Version => null;
    }

    public abstract class GH_AssemblyPriority
    {
        public abstract GH_LoadingInstruction PriorityLoad();
    }

    /// <summary>One creatable document object of a loaded library.</summary>
    public class GH_ObjectProxy
    {
        internal GH_ObjectProxy(Type type, IGH_DocumentObject sample)
        {
            Type = type;
            Desc = sample;
            Guid = sample.ComponentGuid;
        }

        public Type Type { get; }
        public IGH_InstanceDescription Desc { get; }
        public Guid Guid { get; }
        public IGH_DocumentObject CreateInstance() => (IGH_DocumentObject)Activator.CreateInstance(Type);
    }

    public class GH_ComponentServer
    {
        private readonly List<GH_ObjectProxy> _proxies = new List<GH_ObjectProxy>();
        private readonly Dictionary<string, Bitmap> _categoryIcons = new Dictionary<string, Bitmap>();
        private readonly Dictionary<string, char> _categorySymbols = new Dictionary<string, char>();

        public IList<GH_ObjectProxy> ObjectProxies => _proxies;

        public void AddCategoryIcon(string category, Bitmap icon) => _categoryIcons[category] = icon;
        public void AddCategorySymbolName(string category, char symbol) => _categorySymbols[category] = symbol;
        [DllImport("libdl.so.2")]
        private static extern IntPtr dlopen(string file, int mode);

        /// <summary>Native libraries beside the plug-in (Magick.Native carries its own GLib) are opened with their own
        /// symbols first (RTLD_LAZY | RTLD_DEEPBIND), so they don't bind to the GLib that libgdiplus has loaded.</summary>
        private static void OpenNativeLibraries(string folder)
        {
            if (Environment.OSVersion.Platform != PlatformID.Unix) return;
            foreach (var lib in System.IO.Directory.GetFiles(folder, "lib*.so")) dlopen(lib, 1 | 8);
        }

        public Bitmap GetCategoryIcon(string category) => _categoryIcons.TryGetValue(category, out var b) ? b : null;
        public char GetCategorySymbol(string category) => _categorySymbols.TryGetValue(category, out var c) ? c : '\0';

        /// <summary>Loads a .gha as the host does: its assembly info, its priority loads, then every public document object.</summary>
        public GH_AssemblyInfo LoadAssembly(string path)
        {
            OpenNativeLibraries(System.IO.Path.GetDirectoryName(path));
            var asm = Assembly.LoadFrom(path);
            Type[] types;
            try { types = asm.GetTypes(); }
            catch (ReflectionTypeLoadException ex) { types = ex.Types.Where(t => t != null).ToArray(); }
            var info = types.Where(t => typeof(GH_AssemblyInfo).IsAssignableFrom(t) && !t.IsAbstract)
                .Select(t => (GH_AssemblyInfo)Activator.CreateInstance(t)).FirstOrDefault();
            foreach (var t in types.Where(t => typeof(GH_AssemblyPriority).IsAssignableFrom(t) && !t.IsAbstract))
            {
                var priority = (GH_AssemblyPriority)Activator.CreateInstance(t);
                if (priority.PriorityLoad() == GH_LoadingInstruction.Abort) return info;
            }
            foreach (var t in types.Where(IsCreatableObject).OrderBy(t => t.FullName))
            {
                IGH_DocumentObject sample;
                try { sample = (IGH_DocumentObject)Activator.CreateInstance(t); }
                catch (Exception ex)
                {
                    Console.Error.WriteLine($"Could not create {t.FullName}: {ex.GetBaseException().Message}");
                    continue;
                }
                _proxies.Add(new GH_ObjectProxy(t, sample));
            }
            return info;
        }

        /// <summary>Grasshopper's own objects (sliders, toggles, buttons, swatches, groups, data dams, parameters).</summary>
        private List<GH_ObjectProxy> BuiltIns => _builtIns ?? (_builtIns = typeof(GH_ComponentServer).Assembly.GetTypes()
            .Where(IsCreatableObject)
            .Select(t => new GH_ObjectProxy(t, (IGH_DocumentObject)Activator.CreateInstance(t))).ToList());

        private List<GH_ObjectProxy> _builtIns;

        private static bool IsCreatableObject(Type t) =>
            t.IsPublic && !t.IsAbstract && typeof(IGH_DocumentObject).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null;

        public GH_ObjectProxy FindObjectByName(string name) => FindObjectByName(_proxies, name) ?? FindObjectByName(BuiltIns, name);

        private static GH_ObjectProxy FindObjectByName(List<GH_ObjectProxy> proxies, string name)
        {
            return proxies.FirstOrDefault(p => string.Equals(p.Desc.Name, name, StringComparison.OrdinalIgnoreCase))
                ?? proxies.FirstOrDefault(p => string.Equals(p.Desc.NickName, name, StringComparison.OrdinalIgnoreCase))
                ?? proxies.FirstOrDefault(p => string.Equals(p.Type.Name, name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
