/*
 * Lays out a list of values as rectangles from TreeMap.GetRectangles and outputs them as quad
 * meshes, random light colours, values and labels sorted largest first, and a rendered bitmap.
 * Values and labels are paired before sorting so each label stays with its value. After that, the
 * same index links each rectangle, colour and label across meshes, bitmap and outputs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace NorriNex
{
    public class TreeMapComponent : GH_Component
    {
        public TreeMapComponent()
            : base("TreeMap Diagram", "TreeMap", "Generates a TreeMap visualization from a set of values and labels", "Wizard", "B | Extra") { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("Values", "", "List of values for the TreeMap", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Width", "", "Width of the TreeMap", GH_ParamAccess.item, 500);
            pManager.AddIntegerParameter("Height", "", "Height of the TreeMap", GH_ParamAccess.item, 500);
            pManager.AddTextParameter("Labels", "", "List of labels for the values", GH_ParamAccess.list);
            pManager[3].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Rectangles", "", "TreeMap Rectangles as Meshes", GH_ParamAccess.list);
            pManager.AddColourParameter("Colors", "", "Colors for each rectangle", GH_ParamAccess.list);
            pManager.AddTextParameter("Sorted Labels", "", "Sorted labels", GH_ParamAccess.list);
            pManager.AddNumberParameter("Sorted Values", "", "Sorted values", GH_ParamAccess.list);
            pManager.AddGenericParameter("Bitmap", "", "Rendered TreeMap Bitmap", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var values = new List<double>();
            var labels = new List<string>();
            int width = 0, height = 0;

            if (!DA.GetDataList(0, values)) return;
            if (!DA.GetData(1, ref width)) return;
            if (!DA.GetData(2, ref height)) return;

            // Missing labels or a count mismatch replace every label with an empty string, which
            // keeps labels[index] below in range.
            if (!DA.GetDataList(3, labels) || labels == null || labels.Count != values.Count)
            {
                labels = values.Select(v => "").ToList();
            }
            
            // OrderByDescending is a stable sort, so equal values keep their input order.
            var sortedPairs = values.Select((value, index) => new
            {
                Value = value,
                Label = labels[index]
            }).OrderByDescending(pair => pair.Value).ToList();

            var sortedValues = sortedPairs.Select(p => p.Value).ToList();
            var sortedLabels = sortedPairs.Select(p => p.Label).ToList();

            var rectangles = TreeMap.GetRectangles(sortedValues.ToArray(), width, height);
            var meshes = new List<Mesh>();
            var colors = new List<Color>();

            // Rectangle Y grows downward, matching the bitmap drawn from the same rectangles.
            // Placing the origin at (0, height) and negating Y flips them upright in Rhino.
            // Example: rect (10, 20, 30, 40) with height 500 gives top-left (10, 480) and
            // bottom-right (40, 440).
            var plane = Plane.WorldXY;
            plane.Origin = new Point3d(0, height, 0);

            // An unseeded Random is created on every solve, so colours change on each recompute.
            // Each channel ranges from 150 to 249, since the upper bound is exclusive.
            var random = new Random();
            foreach (var rect in rectangles)
            {
                var topLeft = plane.PointAt(rect.X, -rect.Y);
                var topRight = plane.PointAt(rect.X + rect.Width, -rect.Y);
                var bottomRight = plane.PointAt(rect.X + rect.Width, -rect.Y - rect.Height);
                var bottomLeft = plane.PointAt(rect.X, -rect.Y - rect.Height);

                var mesh = new Mesh();
                mesh.Vertices.Add(topLeft);
                mesh.Vertices.Add(topRight);
                mesh.Vertices.Add(bottomRight);
                mesh.Vertices.Add(bottomLeft);
                mesh.Faces.AddFace(0, 1, 2, 3);
                mesh.Normals.ComputeNormals();
                mesh.Compact();
                meshes.Add(mesh);

                colors.Add(Color.FromArgb(random.Next(150, 250), random.Next(150, 250), random.Next(150, 250)));
            }

            // The extra pixel keeps outlines drawn at X = width or Y = height inside the image.
            Bitmap outputBitmap = new Bitmap(width + 1, height + 1);
            using (Graphics g = Graphics.FromImage(outputBitmap))
            {
                using (Font font = new Font("Consolas", 8))
                {
                    g.Clear(Color.White);
                    for (int i = 0; i < rectangles.Length; i++)
                    {
                        using (SolidBrush brush = new SolidBrush(colors[i]))
                        {
                            g.FillRectangle(brush, rectangles[i]);
                            g.DrawRectangle(Pens.Black, Rectangle.Round(rectangles[i]));
                            // The label is drawn at the rectangle's top-left corner and is not
                            // clipped to it.
                            g.DrawString(sortedLabels[i], font, Brushes.Black, rectangles[i].X, rectangles[i].Y);
                        }
                    }
                }
            }

            DA.SetDataList(0, meshes);
            DA.SetDataList(1, colors);
            DA.SetDataList(2, sortedLabels);
            DA.SetDataList(3, sortedValues);
            DA.SetData(4, outputBitmap);
        }

        public override Guid ComponentGuid => new Guid("B86C1E64-A0B1-4EFA-BE92-FAF15F7E2415");

        public override GH_Exposure Exposure => GH_Exposure.primary;
        /// <summary>
        /// The icon is decoded from the embedded resource bytes on every access.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                using (var ms = new MemoryStream(Properties.Resources.treemp))
                {
                    return new Bitmap(ms);
                }
            }
        }
    }
}
