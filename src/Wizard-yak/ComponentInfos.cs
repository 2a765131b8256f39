/*
 * Holds six pairs of a fixed Guid and a Bitmap from the project's resources, one pair per name
 * (Twist, Stretch, Bend, Flow, Maelstrom, ApplyMorph). They are kept as static readonly fields, so
 * each value is set once when the type's statics initialize.
 */
using System;
using System.Drawing;
using NorriNex.Properties;

namespace NorriNex
{
    internal static class ComponentInfos
    {
        public static readonly Guid TwistGuid = new Guid("fee6096d-b13a-43ec-aa3d-090f91aaca88");
        public static readonly Guid StretchGuid = new Guid("6d47c476-cc86-41cc-ae5a-328ab3b82714");
        public static readonly Guid BendGuid = new Guid("9032c070-80e7-4396-9453-542bf7367f55");
        public static readonly Guid FlowGuid = new Guid("f85e84ea-1f41-467c-bea2-1a429ad7ac25");
        public static readonly Guid MaelstromGuid = new Guid("4aca662c-35d8-4e4e-922c-a7026ee10c17");
        public static readonly Guid ApplyMorphGuid = new Guid("77e9a597-348a-4f51-b9da-35666bec9fa4");

        /// <summary>
        /// Each icon is a single Bitmap instance shared by every reader, so disposing it through
        /// one reader breaks all later uses.
        /// </summary>
        public static readonly Bitmap TwistIcon = Resources.twist;
        public static readonly Bitmap StretchIcon = Resources.stretch;
        public static readonly Bitmap BendIcon = Resources.bend;
        public static readonly Bitmap FlowIcon = Resources.flow;
        public static readonly Bitmap MaelstromIcon = Resources.mael;
        public static readonly Bitmap ApplyMorphIcon = Resources.apply;
    }
}
