/*
 * Vectorizes a bitmap with Potrace and outputs the traced points as a tree of text, one branch per
 * path. SolveInstance loads the image field through CheckBmp and writes tracing settings onto
 * Potrace with setValues or setDefaultValues. It then calls CreateSvg, which flattens the bitmap
 * onto white and stores the SVG text and the point text in fields. ptsList splits the point text
 * into lines, and suList groups them into branches at each M marker. The Send to Rhino menu item
 * reads that sublists field later, so it acts on whatever the last solve produced.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using System.Collections.Generic;
using Grasshopper.Kernel.Data;
using GHCsPotrace;
using System.IO;
using Rhino;

namespace NorriNex
{
    public class PotraceComponent : GH_Component
    {
        /// <summary>
        /// Last loaded image. CheckBmp replaces it only for a bitmap or a text path, so any other
        /// input leaves the previous image in place.
        /// </summary>
        private Bitmap image;        
        private string svg_out;
        private string svg_pts;
        /// <summary>
        /// Point tree of the last solve. SolveInstance clears and refills it, and SendToRhino reads
        /// it through StringToPoint.
        /// </summary>
        private DataTree<string> sublists = new DataTree<string>();
        List<List<GHCsPotrace.Curve>> ListOfPathes = new List<List<GHCsPotrace.Curve>>();
        /// <summary>
        /// Indexed by the Turn policy input; its order must match the named values 0 to 4
        /// registered for that input.
        /// </summary>
        List<TurnPolicy> turnPolicy = new List<TurnPolicy> { TurnPolicy.minority, TurnPolicy.majority, TurnPolicy.right, TurnPolicy.black, TurnPolicy.white };
        /// <summary>
        /// Rebuilt by StringToPoint on each send and then added to the Rhino document by
        /// SendToRhino.
        /// </summary>
        List<PolylineCurve> polylines = new List<PolylineCurve>();
        public PotraceComponent()
          : base("Potrace", "Potrace",
              "Vectorize image",
              "Wizard", "A | Legacy")
        {
          
        }
        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            Menu_AppendSeparator(menu);
            // Adds an enabled, unchecked item whose click runs SendToRhino.
            ToolStripMenuItem item = Menu_AppendItem(menu, "Send to Rhino", SendToRhino, true, false);

        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Image", "", "Load image/images from folder or read System.Drawing.Bitmap", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Turn policy", "", "", GH_ParamAccess.item, 0);            
            pManager.AddIntegerParameter("Ignore area", "", "Area of largest path to be ignored", GH_ParamAccess.item, 2);
            pManager.AddNumberParameter("Corner threshold", "", "Value between 0 and 1.0", GH_ParamAccess.item, 1);
            pManager.AddNumberParameter("Threshold", "", "Value between 0 and 1.0, 0 return the value to 0.5", GH_ParamAccess.item, 0.5);
            pManager.AddBooleanParameter("Optimizing", "", "Use Toggle, True: enabled, False: disabled", GH_ParamAccess.item, true);
            pManager.AddNumberParameter("Optimization tolerance", "", "Value between 0 and 1.0", GH_ParamAccess.item, 0.2);
            pManager.AddBooleanParameter("Default values", "", "Use Toggle, True: To use default values of Potrace", GH_ParamAccess.item, false);
            pManager.AddBooleanParameter("Fill", "", "Use Toggle, True: fill svg with black color, False: black strokes only", GH_ParamAccess.item, false);            
            pManager.AddTextParameter("File name", "", "Path of the SVG file", GH_ParamAccess.item, "");
            pManager.AddBooleanParameter("Export", "", "Use Button, Save the SVG file", GH_ParamAccess.item, false);            
            // Because the image input is optional, a missing image doesn't raise the missing-input
            // warning. SolveInstance still returns at once when it gets no value.
            pManager[0].Optional = true;
            // The named values let the user pick a policy by name; each number is its index into
            // turnPolicy.
            if (pManager[1] is Grasshopper.Kernel.Parameters.Param_Integer param)
            {
                param.AddNamedValue("Minority", 0);
                param.AddNamedValue("Majority", 1);
                param.AddNamedValue("Right", 2);
                param.AddNamedValue("Black", 3);
                param.AddNamedValue("White", 4);
            }
        }
       

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Tree access: each branch holds the point strings of one traced path, all set at once
            // with SetDataTree.
            pManager.AddTextParameter("Points", "", "SVG points", GH_ParamAccess.tree);            
        }
        
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            IGH_Goo obj = null;
            int turn_p = 0;            
            int ignore_Area = 2;
            double corner_threshold = 1;
            double threshold = 0.5;
            bool optimizing = true;
            double tolerance = 0.2;
            bool defloader = false;
            bool fillsvg = false;
            string path = " ";
            bool export = false;
            
            // Retrieve input data
            if (!DA.GetData(0, ref obj)) return;            
            if (!DA.GetData(1, ref turn_p)) return;            
            if (!DA.GetData(2, ref ignore_Area)) return;
            if (!DA.GetData(3, ref corner_threshold)) return;
            if (!DA.GetData(4, ref threshold)) return;
            if (!DA.GetData(5, ref optimizing)) return;
            if (!DA.GetData(6, ref tolerance)) return;
            if (!DA.GetData(7, ref defloader)) return;
            if(!DA.GetData(8, ref fillsvg)) return;
            if (!DA.GetData(9, ref path)) return;
            if (!DA.GetData(10, ref export)) return;
           

            // Wraps the policy index into 0..4, for example 7 becomes 2 (Right). C#'s % keeps the
            // sign of the left operand, so this holds only for values of zero or more.
            turn_p %= 5;
            CheckBmp(obj);
            // A threshold of exactly 0 falls back to 0.5, as the input's description says.
            if(threshold == 0) {
                threshold = 0.5;
            }
            // With defaults on, all the other tracing inputs are ignored and fixed values are
            // written instead.
            if (defloader)
            {
                setDefaultValues();
            }
            else
            {
                setValues(turn_p, ignore_Area, corner_threshold, optimizing, tolerance, threshold);
            }
            // Tracing fills svg_out and svg_pts, which the point parsing below and the export
            // read.
            CreateSvg(image, fillsvg);
            List<string> pts = ptsList(svg_pts);
            // sublists is a field, so it must be emptied first. Otherwise AddRange would append
            // this trace's points to the branches left by the previous solve.
            sublists.Clear();
            suList(pts);
            // Set output data
            DA.SetDataTree(0, sublists);                        

            // StreamWriter creates or overwrites the file at path. The default empty path makes it
            // throw, which shows up as a runtime error on the component.
            if(export)
            {
                StreamWriter file = new StreamWriter(path);
                file.Write(svg_out);
                file.Flush();
                file.Close();
            }
            
        }

        /// <summary>
        /// Prefers a bitmap that Extensions.TryGetBitmap gets from the input; failing that, a text
        /// input is read as an image file path. Null input or any other type leaves image
        /// unchanged.
        /// </summary>
        private void CheckBmp(IGH_Goo obj)
        {            
            Bitmap bitmap = null;
            if (obj != null)
            {
                Type type = obj.GetType();
                if (Extensions.TryGetBitmap(obj, out bitmap))
                {
                    image = bitmap;
                }
                else if (type == typeof(GH_String))
                {
                    var tb = (GH_String)obj;
                    image = convertPng(tb.Value);
                }
            }
        }       

        /// <summary>
        /// Loads the image file. PNG, TIFF and ICO files are drawn onto a white 24-bit RGB bitmap,
        /// so transparent areas become white. Other formats are returned as loaded. The extension
        /// test ignores case, so .PNG also matches.
        /// </summary>
        private Bitmap convertPng(string imagePath)
        {
            Bitmap imageBitmap = new Bitmap(imagePath);            
            Bitmap flatPngBitmap = new Bitmap(imageBitmap.Width, imageBitmap.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            string extension = System.IO.Path.GetExtension(imagePath);
            if(extension.Equals(".png", StringComparison.OrdinalIgnoreCase) || extension.Equals(".tiff", StringComparison.OrdinalIgnoreCase) || extension.Equals(".ico", StringComparison.OrdinalIgnoreCase))
            {
                using (Graphics gfx = Graphics.FromImage(flatPngBitmap))
                {
                    gfx.Clear(Color.White); // set background color to white
                    gfx.DrawImage(imageBitmap, 0, 0, imageBitmap.Width, imageBitmap.Height);
                }
                return flatPngBitmap;
            }
            else
            {
                return imageBitmap;
            }
        }

        /// <summary>
        /// Flattens any bitmap onto white at 24-bit RGB, dropping alpha. CreateSvg runs this on
        /// every image, including ones convertPng already flattened.
        /// </summary>
        private Bitmap convertPng2(Bitmap pngImage)
        {
            // Create a new bitmap with the same dimensions as the original PNG
            Bitmap flatPngBitmap = new Bitmap(pngImage.Width, pngImage.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);

            // Use Graphics object to draw the original PNG on top of a white background
            using (Graphics gfx = Graphics.FromImage(flatPngBitmap))
            {
                gfx.Clear(Color.White); // set background color to white
                gfx.DrawImage(pngImage, 0, 0, pngImage.Width, pngImage.Height);
            }
            return flatPngBitmap;
        }

        /// <summary>
        /// If flattening throws, the bitmap is traced as given. Potrace.Clear is called and
        /// ListOfPathes is emptied before each trace, since that list is a field and would
        /// otherwise still hold the previous solve's paths.
        /// </summary>
        private string CreateSvg(Bitmap bmp, bool fillsvg)
        {
            Bitmap image2;
            try
            {
                image2 = convertPng2(bmp);
            }catch{
                image2 = bmp;
            }
            
            Potrace.Clear();
            ListOfPathes.Clear();
            Potrace.Potrace_Trace(image2, ListOfPathes);
            svg_out = Potrace.getSVG(fillsvg);
            svg_pts = Potrace.getPoints();
            return svg_pts;
        }

        /// <summary>
        /// Each M line closes the current group as branch {i} and starts a new one. An M with
        /// nothing collected before it, as at the start, adds no branch and doesn't advance i. For
        /// example, M, a, b, M, c gives {0} = a, b and {1} = c.
        /// </summary>
        void suList(List<string> inputList){
            List<string> currentSublist = new List<string>();
            int i = 0;
            foreach (string item in inputList)
            {
                if (item == "M"){
                    if (currentSublist.Count > 0)
                    {
                        // A copy is stored because currentSublist is cleared and reused right
                        // after.
                        sublists.AddRange(new List<string>(currentSublist), new GH_Path(i));
                        currentSublist.Clear();
                        i++;
                    }
                }
                else {
                    currentSublist.Add(item);
                }
            }
            // The last group has no M after it, so it is flushed here.
            if (currentSublist.Count > 0)
            {
                sublists.AddRange(new List<string>(currentSublist), new GH_Path(i));
            }
            
        }        
        /// <summary>
        /// Splits the point text at each newline and drops the last piece, which is empty when the
        /// text ends with a newline. For example, M, newline, {1,2,0}, newline gives the two items
        /// M and {1,2,0}.
        /// </summary>
        List<string> ptsList(string plist) {
            List<string> svgList = new List<string>();
            string[] parts = plist.Split('\n');
            foreach (string part in parts)
            {
                svgList.Add(part);
            }
            if(svgList.Count > 0){
                svgList.RemoveAt(svgList.Count - 1);
            }            
            return svgList;
        }

        /// <summary>
        /// Writes the user's settings onto Potrace's members, which the next trace reads. turn_p
        /// must already be in 0..4 for the list lookup.
        /// </summary>
        void setValues(int turn_p, int ignore_Area, double corner_threshold, bool optimizing, double tolerance, double threshold)
        {
            Potrace.turnpolicy = turnPolicy[turn_p];
            Potrace.turdsize = ignore_Area;
            Potrace.alphamax = corner_threshold;
            Potrace.curveoptimizing = optimizing;
            Potrace.opttolerance = tolerance;
            Potrace.Treshold = threshold;
        }

        /// <summary>
        /// These equal the defaults registered on the inputs, so with untouched inputs both
        /// branches trace the same way.
        /// </summary>
        void setDefaultValues()
        {
            Potrace.turnpolicy = TurnPolicy.minority;
            Potrace.turdsize = 2;
            Potrace.alphamax = 1.0;
            Potrace.curveoptimizing = true;
            Potrace.opttolerance = 0.2;
            Potrace.Treshold = 0.5;
        }
        /// <summary>
        /// Turns each point string into a Point3d under the same path, skipping any string that
        /// doesn't split into exactly three numbers. It then rebuilds polylines with one
        /// PolylineCurve for each branch that got at least one point.
        /// </summary>
        void StringToPoint(DataTree<string> stringTree)
        {            
            DataTree<Point3d> pointTree = new DataTree<Point3d>();

            foreach (GH_Path path in stringTree.Paths)
            {                
                var newPath = new GH_Path(path);                                
                for (int i = 0; i < stringTree.Branch(path).Count; i++)
                {
                    string pointString = stringTree.Branch(path)[i];                   
                    // Braces are trimmed from both ends, so {1.5,2,0} splits into 1.5, 2 and 0.
                    string[] coords = pointString.TrimStart('{').TrimEnd('}').Split(',');
                    if (coords.Length == 3)
                    {
                        if (double.TryParse(coords[0], out double x) &&
                            double.TryParse(coords[1], out double y) &&
                            double.TryParse(coords[2], out double z))
                        {
                            Point3d point = new Point3d(x, y, z);
                            pointTree.Add(point, newPath);
                        }
                    }
                }
            }            
            polylines.Clear();
            foreach (GH_Path path in pointTree.Paths)
            {
                PolylineCurve polyline = new PolylineCurve(pointTree.Branch(path));
                polylines.Add(polyline);
            }
        }
        
        /// <summary>
        /// Works on the sublists of the last solve and needs an active Rhino document. With no
        /// traced points it still adds an empty group.
        /// </summary>
        public void SendToRhino(object sender, EventArgs e)
        {
            StringToPoint(sublists);
            RhinoDoc doc = RhinoDoc.ActiveDoc;            
            // A fresh GUID in the name gives each send its own group, whose index is then looked
            // up by that name.
            string groupName = $"potrace_group {Guid.NewGuid()}";
            doc.Groups.Add(groupName);
            int groupIndex = doc.Groups.Find(groupName);            
            foreach (var polyline in polylines)
            {
                // Each object gets a preset ID so it can be added to the group by that ID right
                // after; all go onto layer index 0.
                Guid guid = Guid.NewGuid();
                doc.Objects.Add(polyline, new Rhino.DocObjects.ObjectAttributes { LayerIndex = 0, ObjectId = guid });
                doc.Groups.AddToGroup(groupIndex, guid);
            }
            doc.Views.Redraw();
        }
        public override GH_Exposure Exposure => GH_Exposure.quarternary;
        protected override System.Drawing.Bitmap Icon => Properties.Resources.vec;        
        public override Guid ComponentGuid => new Guid("D3CDB454-037D-4D63-8309-0A2CBA1FA140");
        public override void CreateAttributes()
        {
            m_attributes = new AttributesCustomGorComp(this);
        }
    }
}
