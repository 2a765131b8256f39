/*
 * Helpers that create a host object with name=value inputs and solve it once, and that flatten an
 * output's volatile data into plain values for asserting.
 */
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Types;
using NorriNex.Example;

namespace NorriNex.Tests
{
    /// <summary>Reads an output of the host's object as plain values, branch after branch.</summary>
    public static class TestHost
    {
        public static Host Start(string name, params string[] inputs)
        {
            var host = new Host();
            host.Create(name);
            foreach (var input in inputs)
            {
                // Each input is split at its first '='. A string without one gives IndexOf -1, and
                // Substring then throws.
                int eq = input.IndexOf('=');
                host.SetInput(input.Substring(0, eq), input.Substring(eq + 1));
            }
            host.Solve();
            return host;
        }

        public static List<object> Values(this Host host, string output)
        {
            // When Output gives null for the name, the object itself is read as a parameter.
            // ScriptVariable unwraps each item, and null items stay null.
            var tree = (host.Output(output) ?? host.Object as Grasshopper.Kernel.IGH_Param).VolatileData;
            return tree.Paths.SelectMany(p => tree.get_Branch(p).Cast<IGH_Goo>()).Select(g => g?.ScriptVariable()).ToList();
        }
    }
}
