// Stand-in for RhinoCommon's named callbacks (Rhino.Runtime): a callback registered under a name runs when that name
// is executed, with named parameters that the caller set.
using System;
using System.Collections.Generic;

namespace Rhino.Runtime
{
    public class NamedParametersEventArgs : EventArgs, IDisposable
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public void Set(string name, bool value) => _values[name] = value;

        public bool TryGetBool(string name, out bool value)
        {
            value = false;
            if (!_values.TryGetValue(name, out var v) || !(v is bool b)) return false;
            value = b;
            return true;
        }

        public void Dispose() => _values.Clear();
    }

    public static class HostUtils
    {
        private static readonly Dictionary<string, EventHandler<NamedParametersEventArgs>> Callbacks = new Dictionary<string, EventHandler<NamedParametersEventArgs>>();

        /// <summary>Registers the callback under the name; a later registration of the same name replaces it.</summary>
        public static void RegisterNamedCallback(string name, EventHandler<NamedParametersEventArgs> callback)
        {
            lock (Callbacks) Callbacks[name] = callback;
        }

        /// <summary>Runs the callback registered under the name; false when there is none.</summary>
        public static bool ExecuteNamedCallback(string name, NamedParametersEventArgs args)
        {
            EventHandler<NamedParametersEventArgs> callback;
            lock (Callbacks)
                if (!Callbacks.TryGetValue(name, out callback)) return false;
            callback(null, args);
            return true;
        }
    }
}
