// Example host: `Example` lists the plug-in's objects; `Example NAME [Input=value ...] [--run-ms N] [--click X,Y]
// [--menu "Item"] [options the README lists]` creates one on a canvas, solves it and prints what it gives.
// Inputs given after an action are set, in order, once the actions before them have run.
using System;
using System.Collections.Generic;

namespace NorriNex.Example
{
    /// <summary>
    /// Command-line front end over Host.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Windows Forms menus and dialogs need a single-threaded apartment.
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            // With no arguments, prints the plug-in's details and object list, then exits.
            if (args.Length == 0)
            {
                var info = Host.Info;
                Console.WriteLine($"{info?.Name} {info?.Version} by {info?.AuthorName}");
                Console.Write(Host.List());
                return 0;
            }
            // Files open before the Host is made, so their objects count as already present and
            // stay out of the report. The loop starts at 1 because args[0] is the object name.
            for (int i = 1; i + 1 < args.Length; i++)
                if (args[i] == "--open" && Rhino.RhinoDoc.OpenFile(args[i + 1]) == null) throw new ArgumentException("Cannot open " + args[i + 1]);
            var host = new Host();
            host.Create(args[0]);
            var actions = new List<Action>();
            string png = null;
            // A step given before any action sets up the first solution; a later one runs in turn and solves again.
            void Setup(Action step)
            {
                if (actions.Count == 0) step();
                else actions.Add(() => { step(); host.Solve(); });
            }
            for (int i = 1; i < args.Length; i++)
            {
                var a = args[i];
                switch (a)
                {
                    case "--run-ms": { int ms = int.Parse(args[++i]); actions.Add(() => host.Run(ms)); break; }
                    case "--click": { var spec = args[++i]; actions.Add(() => host.Click(spec)); break; }
                    case "--menu": { var text = args[++i]; actions.Add(() => host.Menu(text)); break; }
                    case "--group": { var name = args[++i]; actions.Add(() => host.Group(name)); break; }
                    case "--add": { var spec = args[++i]; Setup(() => host.Add(spec)); break; }
                    case "--wire": { var target = args[++i]; Setup(() => host.Wire(target)); break; }
                    case "--type": { var text = args[++i]; actions.Add(() => host.Type(text)); break; }
                    case "--dialog": { var spec = args[++i]; actions.Add(() => host.Answer(spec)); break; }
                    // Geometry goes into Rhino at parse time, wherever the option stands.
                    case "--rhino": host.AddToRhino(args[++i]); break;
                    // Already opened above; only its value is skipped here.
                    case "--open": i++; break;
                    case "--png": png = args[++i]; break;
                    default:
                        int eq = a.IndexOf('=');
                        if (eq < 0) throw new ArgumentException("Expected Name=value, got " + a);
                        string input = a.Substring(0, eq), value = a.Substring(eq + 1);
                        Setup(() => host.SetInput(input, value));
                        break;
                }
            }
            // The first solution comes after all setup steps. The actions then run in order,
            // followed by the preview, the report and the PNG.
            host.Solve();
            foreach (var action in actions) action();
            host.Preview();
            Console.Write(host.Report());
            if (png != null) host.Png(png);
            return 0;
        }
    }
}
