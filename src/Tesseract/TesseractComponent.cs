/*
 * Runs Tesseract OCR on an image file and outputs the recognized text. SolveInstance reads the
 * image path, the tessdata folder, the language code and an engine mode index, and maps the index
 * onto ocrEngine. It creates a new engine on every solve. The nested using blocks dispose the
 * page, the loaded image and the engine in that order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using Tesseract;

namespace NorriNex
{
    public class TesseractComponent : GH_Component
    {
        /// <summary>
        /// Indexed by the Engine input; its order must match the named values 0 to 3.
        /// </summary>
        private List<EngineMode> ocrEngine = new List<EngineMode>
        {
            EngineMode.Default,
            EngineMode.LstmOnly,
            EngineMode.TesseractOnly,
            EngineMode.TesseractAndLstm
        };        
        public TesseractComponent() : base("Tesseract OCR", "OCR", "Perform OCR using Tesseract", "Wizard", "A | Legacy")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Image FilePath", "", "Path to the image file", GH_ParamAccess.item, "");
            // This input has no default, so without a tessdata folder the missing-input check
            // stops the solve.
            pManager.AddTextParameter("TessData", "", "Path to tessdata", GH_ParamAccess.item);
            pManager.AddTextParameter("Language", "", "Choose a language", GH_ParamAccess.item, "eng");
            pManager.AddIntegerParameter("Engine", "", "Tesseract Engine mode", GH_ParamAccess.item, 0);
            if (pManager[3] is Grasshopper.Kernel.Parameters.Param_Integer param)
            {
                param.AddNamedValue("Default", 0);
                param.AddNamedValue("LstmOnly", 1);
                param.AddNamedValue("TesseractOnly", 2);
                param.AddNamedValue("TesseractAndLstm", 3);
            }            
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("OCR Result", "", "The recognized text", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
          
            string imageFilePath = String.Empty;
            string tessDataPath = String.Empty;
            string language = String.Empty;
            int ocrMode = 0;
            if (!DA.GetData(0, ref imageFilePath)) return;
            if (!DA.GetData(1, ref tessDataPath)) return;
            if (!DA.GetData(2, ref language)) return;
            if (!DA.GetData(3, ref ocrMode)) return;
            // Keeps non-negative indexes in 0..3, for example 5 becomes 1 (LstmOnly).
            ocrMode %= 4;
            // An empty image path or tessdata path ends the solve silently with no output.
            if (imageFilePath != String.Empty && tessDataPath != String.Empty)
            {
                // Any exception, whether from a wrong tessdata folder, a missing language file or
                // an unreadable image, gives this one error message and no output.
                try {
                    using (var engine = new TesseractEngine(tessDataPath, language, ocrEngine[ocrMode]))
                    {
                        using (var pix = Pix.LoadFromFile(imageFilePath))
                        {
                            using (var page = engine.Process(pix))
                            {
                                string text = page.GetText();
                                DA.SetData(0, text);
                            }
                        }
                    }
                }catch (System.Exception){
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Please choose a right folder where the data should exist");
                }
            }                  
        }
        public override void CreateAttributes()
        {
            m_attributes = new AttributesCustomGorComp(this);
        }
        public override GH_Exposure Exposure => GH_Exposure.quarternary;
        protected override System.Drawing.Bitmap Icon => Properties.Resources.ocr;
        public override Guid ComponentGuid => new Guid("074DFE0B-C0C9-42C7-90C6-E3C1CD047104");
    }
}
