/*
 * A Grasshopper component that outputs the local date and time from DateTime.Now. When Enable is
 * true, it keeps itself updating by scheduling a document solution every updateInterval
 * milliseconds. Each callback expires the component and schedules the next one while isScheduled
 * holds, and clearing that flag ends the chain at its next callback.
 */
using System;
using System.Drawing;
using System.IO;
using Grasshopper.Kernel;

namespace NorriNex
{
    public class CurrentTimeComponent : GH_Component
    {
        /// <summary>
        /// Fixed at 1000 ms, since no input changes it.
        /// </summary>
        private int updateInterval = 1000;
        private bool isScheduled = false;
        /// <summary>
        /// Holds a DateTime value, not text, and is written to the Time output.
        /// </summary>
        private DateTime currentTimeString;
        private Grasshopper.Kernel.GH_Document GrasshopperDocument;
        private Grasshopper.Kernel.IGH_Component Component;
        public CurrentTimeComponent()
          : base("Current Time", "Time", "Displays current date and time", "Wizard", "C | Controls")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("Enable", "E", "Enable live time updates", GH_ParamAccess.item, false);
            pManager[0].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddTimeParameter("Time", "T", "Current formatted date and time", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            try
            {
                Component = this;
                GrasshopperDocument = OnPingDocument();

                if (GrasshopperDocument == null)
                {
                    AddRuntimeMessage(Grasshopper.Kernel.GH_RuntimeMessageLevel.Error, "Failed to get Grasshopper document");
                    return;
                }

                // Get enable input
                bool enable = false;
                DA.GetData("Enable", ref enable);

                // Handle enable state
                if (enable && !isScheduled)
                {
                    // Starts the chain only when none is flagged as running, so repeated enabled
                    // solves do not add chains.
                    StartTimeUpdates();
                }
                else if (!enable && isScheduled)
                {
                    StopTimeUpdates();
                }

                // Update and set output
                UpdateTimeOutput();
                // The time is refreshed on every solve, even when disabled, so a manual recompute
                // still outputs the current moment.
                DA.SetData(0, currentTimeString);
            }
            catch (Exception ex)
            {
                AddRuntimeMessage(Grasshopper.Kernel.GH_RuntimeMessageLevel.Error, "An error occurred: " + ex.Message);
            }
        }

        private void StartTimeUpdates()
        {
            UpdateTimeOutput();
            // Schedules the first tick. Later ticks are queued from ScheduleSolutionCallback.
            GrasshopperDocument.ScheduleSolution(updateInterval, ScheduleSolutionCallback);
            isScheduled = true;
        }

        private void StopTimeUpdates()
        {
            // Clearing the flag makes the callback already queued skip its work, which ends the
            // chain.
            isScheduled = false;
            UpdateTimeOutput();
        }

        private void UpdateTimeOutput()
        {
            DateTime currentTime = DateTime.Now;
            currentTimeString = currentTime;
        }

        private void ScheduleSolutionCallback(Grasshopper.Kernel.GH_Document doc)
        {
            if (isScheduled)
            {
                // The callback runs before the scheduled solution, so expiring without recomputing
                // lets that solution rerun SolveInstance and output a fresh time.
                Component.ExpireSolution(false);

                // Each tick queues the next, giving about one update per second while the flag
                // stays set.
                GrasshopperDocument.ScheduleSolution(updateInterval, ScheduleSolutionCallback);
            }
        }

        public override Grasshopper.Kernel.GH_Exposure Exposure => Grasshopper.Kernel.GH_Exposure.quarternary;

        public override Guid ComponentGuid
        {
            get { return new Guid("A2FBA063-8C94-4AC1-8D38-10A507D35989"); }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                // The icon bitmap is decoded from the embedded resource bytes on each access.
                using (var resources = new System.IO.MemoryStream(Properties.Resources.time1))
                {
                    return new System.Drawing.Bitmap(resources);
                }
            }
        }
        public override bool IsPreviewCapable => true;
    }
}
