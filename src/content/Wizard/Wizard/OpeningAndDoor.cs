/*
 * Defines plain data holders for openings and doors: where each one sits, given as a relative
 * position on an EdgeLocation, and how wide it is. Door also carries a swing direction, a
 * handedness flag and an X/Y vector pair. All values are settable properties whose defaults come
 * from initializers.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using System.Windows.Forms;
using System.IO;
using Newtonsoft.Json;
using Rhino;
using System.Drawing;
using Rhino.Display;
using Rhino.Input.Custom;
using System.Net.Http;
using System.Collections.Concurrent;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Parameters;
using Rhino.UI;
using PixelFormat = System.Drawing.Imaging.PixelFormat;
using Rectangle = System.Drawing.Rectangle;
using CsvHelper;
using File = System.IO.File; // Fixed alias syntax
using Formatting = Newtonsoft.Json.Formatting; // Resolves ambiguity
using Grasshopper.GUI;
using PointF = System.Drawing.PointF;
using Brush = System.Drawing.Brush;
using Brushes = System.Drawing.Brushes;
using Rhino.DocObjects;
using GH_IO.Serialization;
using System.Xml;
using Rhino.Collections;
using Grasshopper.Kernel.Types;
using Mesh = Rhino.Geometry.Mesh;
using Vector3d = Rhino.Geometry.Vector3d;

namespace NorriNex
{
    public class Opening
    {
        public float RelativePosition { get; set; }
        public EdgeLocation Edge { get; set; }
        /// <summary>
        /// Property initializers run at construction, so any Opening created without setting Width
        /// is 30 wide.
        /// </summary>
        public float Width { get; set; } = 30; // Default width, can be adjusted
    }

    public class Door
    {
        public float RelativePosition { get; set; }
        public EdgeLocation Edge { get; set; }
        public float Width { get; set; } = 30; // Default width, adjustable
        /// <summary>
        /// A new Door therefore opens inward and is left-handed until these flags are set.
        /// </summary>
        public bool IsOpenInward { get; set; } = true; // Default: opens inward
        public bool IsRightHand { get; set; } = false; // Default: left-handed
        /// <summary>
        /// VectorX and VectorY both start at 1, so a door whose vector is never set carries (1, 1).
        /// </summary>
        public float VectorX { get; set; } = 1; // X input
        public float VectorY { get; set; } = 1; // Y input
    }

}
