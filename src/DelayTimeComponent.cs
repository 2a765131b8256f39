/*
 * Sets the delay of Data Dam components on the same Grasshopper canvas from a number of seconds.
 * On each solve it reads a delay and a name, then walks every object in the owning document. For
 * each object nicknamed "Dam" whose first input has that nickname, it assigns the new delay. It
 * has no outputs and acts only on those other components.
 */
using System;
using System.Drawing;
using System.IO;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Components;

namespace NorriNex
{
    public class DelayTimeComponent : GH_Component
    {
        public DelayTimeComponent() : base("DataDam Delay", "DataDam Delay", "Change DataDam delay time", "Display", "Torriro Controls") { }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddIntegerParameter("Delay Time", "T", "Set delay time number", GH_ParamAccess.item, 1);
            pManager.AddTextParameter("Input Name", "N", "First input name of the DataDam", GH_ParamAccess.item, "A");
            pManager[0].Optional = true;
            pManager[1].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string inputName = "A";
            int delayTime = 1;
            // The name is read before the delay; if either read fails, the solve ends without
            // changing any dam.
            if (!DA.GetData(1, ref inputName)) { return; }
            if (!DA.GetData(0, ref delayTime)) { return; }
            try
            {
                // The integer is taken as whole seconds, so 5 gives a delay of 00:00:05.
                TimeSpan newDelay = new TimeSpan(0, 0, delayTime);
                var doc = OnPingDocument();
                // A component not placed in a document has no objects to search.
                if (doc == null) { return; }
                foreach (var obj in doc.Objects)
                {
                    if (obj.NickName == "Dam")
                    {
                        // The cast is inside the try, so an exception here ends the loop and the
                        // empty catch swallows it, leaving later dams unchanged.
                        var dComponent = (GH_DataDamComponent)obj;
                        if(dComponent.Params.Input[0].NickName == inputName) dComponent.Delay = newDelay;
                    }
                }
            }
            catch { }
        }
        
        public override GH_Exposure Exposure => GH_Exposure.quarternary;
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                // The bitmap is rebuilt from the embedded resource bytes on every request for the
                // icon.
                using (MemoryStream ms = new MemoryStream(Properties.Resources.time))
                    return new Bitmap(ms);
            }
        }
        public override Guid ComponentGuid
        {
            get { return new Guid("04CD7CDD-217B-4666-B956-4D497969F8CF"); }
        }

        public override bool IsPreviewCapable => true;
    }
}
