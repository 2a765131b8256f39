/*
 * Reads a file path from the single optional text input, checks the file exists, and passes it to
 * IESParser, whose IesData becomes the one generic output. A missing file gives a warning and a
 * parsing failure gives an error; neither sets the output.
 */
using System;
using Wizard;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System.Drawing;
using System.IO;
using Rhino;
using NorriNex;

namespace NorriNex
{
    public class IESDataComponent : GH_Component
    {

        public IESDataComponent()
          : base("IES Data", "IESData", "Parse IES file", "Wizard", "B | Extra")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("File Path", "", "Path to the IES file", GH_ParamAccess.item, "");
            pManager[0].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("IES Data", "", "IES Data", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string filepath = string.Empty;

            // When no value is retrieved, the solve ends here and the output stays empty.
            if (!DA.GetData(0, ref filepath)) return;

            // File.Exists also returns false for an empty or invalid path, so the empty default
            // lands in this warning.
            if (!File.Exists(filepath))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "File not found.");
            }
            else
            {
                try
                {
                    IESParser parser = new IESParser(filepath);
                    IESData iesData = parser.IesData;
                    DA.SetData(0, iesData);
                }
                catch (Exception ex)
                {
                    // Any exception from parsing or reading IesData is shown on the component.
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Error parsing IES file: " + ex.Message);
                }
            }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                using (var _memory = new MemoryStream(Properties.Resources.iesdata))
                {
                    return new Bitmap(_memory);
                }
            }
        }

        public override Guid ComponentGuid
        {
            // Saved definitions find this component by this fixed identifier, so changing it
            // breaks existing files.
            get { return new Guid("BBB9EA59-16BA-400B-A1EC-9A8A5EA8CF98"); }
        }

        public override GH_Exposure Exposure => GH_Exposure.tertiary;

    }
}
