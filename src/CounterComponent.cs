/*
 * A Grasshopper component that counts from zero up to a maximum, adding one on each tick of a
 * timer built from scheduled document solutions. SolveInstance reads the inputs, clamps them, and
 * starts or stops the tick chain. Each scheduled callback increments the count, expires the
 * component so the pending solution recomputes it and outputs the new value, and schedules the
 * next tick until the maximum is reached. The fields currentCount, isScheduled and
 * scheduleGeneration are shared between solves and callbacks. The generation number lets callbacks
 * left over from an earlier start be ignored.
 */
using System;
using System.Drawing;
using System.IO;
using Grasshopper.Kernel;

namespace NorriNex
{
    public class CounterComponent : GH_Component
    {
        private int currentCount = 0;
        private int updateInterval = 1000; // Default update interval in milliseconds
        private bool isScheduled = false;
        private Grasshopper.Kernel.GH_Document GrasshopperDocument;
        private Grasshopper.Kernel.IGH_Component Component;
        private int maxCount = 100; // Default maximum count
        /// <summary>
        /// Raised by every StartCounter. A queued callback captures the value it was scheduled with
        /// and runs only if the value still matches, so after a stop and quick restart the old
        /// callback is dropped instead of starting a second, faster chain of ticks.
        /// </summary>
        private int scheduleGeneration = 0;

        public CounterComponent()
          : base("Counter", "Count", "Counts up to a maximum value with configurable update intervals", "Wizard", "C | Controls")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("Enable", "E", "Enable counter", GH_ParamAccess.item, false);
            pManager.AddBooleanParameter("Reset", "R", "Reset counter to zero", GH_ParamAccess.item, false);
            pManager.AddIntegerParameter("Max", "M", "Maximum count value", GH_ParamAccess.item, 100);
            pManager.AddIntegerParameter("Interval", "I", "Update interval in milliseconds (minimum 1ms)", GH_ParamAccess.item, 1000);

            // Make all inputs optional
            for (int i = 0; i < pManager.ParamCount; i++)
            {
                pManager[i].Optional = true;
            }
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddIntegerParameter("Count", "C", "Current count value", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            try
            {
                // Cached on each solve because the scheduled callbacks run outside SolveInstance
                // and need both the document and the component.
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

                bool reset = false;
                DA.GetData("Reset", ref reset);

                int newMax = maxCount;
                // With no Max data the previous maxCount is kept. A value of 0 or less warns and
                // becomes 1, so the counter always has at least one step.
                if (DA.GetData("Max", ref newMax))
                {
                    if (newMax < 1)
                    {
                        AddRuntimeMessage(Grasshopper.Kernel.GH_RuntimeMessageLevel.Warning, "Max count must be greater than 0");
                        newMax = 1;
                    }
                    maxCount = newMax;
                }

                // Get and validate interval
                int newInterval = updateInterval;
                if (DA.GetData("Interval", ref newInterval))
                {
                    // Values below 1 are raised to 1 without a warning, for example 0 becomes 1
                    // ms.
                    if (newInterval < 1)
                    {
                        newInterval = 1;
                    }
                    updateInterval = newInterval;
                }

                if (reset)
                {
                    // Reset only zeroes the count and leaves a running chain alone. If the counter
                    // had stopped at max while Enable is still true, the check below restarts it.
                    currentCount = 0; // Reset the counter
                }

                // Handle enable state
                if (enable && !isScheduled && currentCount < maxCount)
                {
                    // Starts only when not already ticking and below max, so repeated solves while
                    // enabled do not stack extra chains.
                    StartCounter();
                }
                else if ((!enable || currentCount >= maxCount) && isScheduled)
                {
                    // Stopping only clears the flag. A callback already queued still fires but
                    // does nothing.
                    StopCounter();
                }

                DA.SetData(0, currentCount);
            }
            catch (Exception ex)
            {
                AddRuntimeMessage(Grasshopper.Kernel.GH_RuntimeMessageLevel.Error, "An error occurred: " + ex.Message);
            }
        }

        private void StartCounter()
        {
            // Incremented before scheduling so the new chain carries a fresh generation that older
            // callbacks cannot match.
            scheduleGeneration++;
            ScheduleNext();
            isScheduled = true;
        }

        private void ScheduleNext()
        {
            int generation = scheduleGeneration;
            // The delay is read when each tick is scheduled, so a new Interval value takes effect
            // from the next tick.
            GrasshopperDocument.ScheduleSolution(updateInterval, doc =>
            {
                if (generation == scheduleGeneration)
                {
                    ScheduleSolutionCallback(doc);
                }
            });
        }

        private void StopCounter()
        {
            isScheduled = false;
        }

        private void ScheduleSolutionCallback(Grasshopper.Kernel.GH_Document doc)
        {
            // Guards against a tick arriving after StopCounter.
            if (isScheduled)
            {
                currentCount++; // Increment the counter
                // Example with max 3: ticks take the count to 1, 2, then 3. At 3 the counter
                // stops, expires once more to output 3, and is not rescheduled.
                if (currentCount >= maxCount)
                {
                    StopCounter(); // Stop the counter when max is reached
                }

                // The callback runs before the scheduled solution. Expiring without recomputing
                // here lets that solution call SolveInstance and publish the new count.
                Component.ExpireSolution(false);

                if (currentCount < maxCount)
                {
                    // Reschedule the counter if we haven't reached the max
                    ScheduleNext();
                }
            }
        }

        public override Grasshopper.Kernel.GH_Exposure Exposure => Grasshopper.Kernel.GH_Exposure.quarternary;

        public override Guid ComponentGuid
        {
            get { return new Guid("A2FBA063-8C94-4AC1-8D38-10A507D35988"); }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                // The icon bitmap is decoded from the embedded resource bytes on each access.
                using (var resources = new System.IO.MemoryStream(Properties.Resources.w_count))
                {
                    return new System.Drawing.Bitmap(resources);
                }
            }
        }
        public override bool IsPreviewCapable => true;
    }
}
