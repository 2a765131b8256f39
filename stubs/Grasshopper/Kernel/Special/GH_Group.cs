// Stand-in for Grasshopper's group: a named box around other document objects.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel.Attributes;

namespace Grasshopper.Kernel.Special
{
    public class GH_Group : GH_DocumentObject
    {
        public GH_Group() : base("Group", "Group", "A group of objects", "Params", "Util") { NickName = ""; }

        public override Guid ComponentGuid => new Guid("c552a431-af5b-46a9-a8a4-0fcbc27ef596");
        public List<Guid> ObjectIDs { get; } = new List<Guid>();
        public Color Colour { get; set; } = Color.FromArgb(150, 170, 135, 255);

        public void AddObject(Guid id)
        {
            if (!ObjectIDs.Contains(id)) ObjectIDs.Add(id);
        }

        public List<IGH_DocumentObject> Objects()
        {
            var doc = OnPingDocument();
            return doc == null ? new List<IGH_DocumentObject>() : ObjectIDs.Select(id => doc.FindObject(id, true)).Where(o => o != null).ToList();
        }

        public List<IGH_DocumentObject> ObjectsRecursive()
        {
            var result = new List<IGH_DocumentObject>();
            foreach (var obj in Objects())
            {
                result.Add(obj);
                if (obj is GH_Group group) result.AddRange(group.ObjectsRecursive());
            }
            return result.Distinct().ToList();
        }

        public override void CreateAttributes() => m_attributes = new GH_GroupAttributes(this);

        private class GH_GroupAttributes : GH_Attributes<GH_Group>
        {
            public GH_GroupAttributes(GH_Group owner) : base(owner) { }

            public override RectangleF Bounds
            {
                get
                {
                    var children = Owner.Objects().Select(o => o.Attributes.Bounds).ToList();
                    if (children.Count == 0) return new RectangleF(Pivot, SizeF.Empty);
                    var box = children.Aggregate(RectangleF.Union);
                    box.Inflate(6, 6);
                    return box;
                }
                set { }
            }

            protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
            {
                if (channel != GH_CanvasChannel.Groups) return;
                var bounds = Bounds;
                using (var capsule = GH_Capsule.CreateTextCapsule(bounds, new RectangleF(bounds.X, bounds.Y, bounds.Width, 14), GH_Palette.Transparent, Owner.NickName))
                    capsule.Render(graphics, Owner.Colour);
            }
        }
    }
}
