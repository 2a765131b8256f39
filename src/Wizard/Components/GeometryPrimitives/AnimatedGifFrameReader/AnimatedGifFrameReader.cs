/*
 * Grasshopper component that reads an animated GIF through ImageMagick and outputs one chosen
 * frame as a Bitmap, along with the frame count, that frame's delay and a short text summary.
 * Decoded frames and delays are cached across solutions in two parallel lists that always share
 * indices, keyed by the last loaded path. The cache is rebuilt only when the path changes, when
 * Refresh is true, or when the cache is empty. The frame index is clamped, never rejected.
 */
using Grasshopper.Kernel;
using ImageMagick;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace NorriNex
{
    public class AnimatedGifFrameReader : GH_Component
    {
        /// <summary>
        /// Decoded frames, kept between solutions. Entries are disposed when the cache is rebuilt.
        /// </summary>
        private List<Bitmap> cachedFrames;
        /// <summary>
        /// Per-frame delays in milliseconds. Index i matches cachedFrames[i].
        /// </summary>
        private List<double> cachedDelays;
        /// <summary>
        /// Path of the last successful load. It is left unchanged when loading throws, so the next
        /// solution tries again.
        /// </summary>
        private string lastFilePath;

        public AnimatedGifFrameReader()
          : base("GIF Frame Reader", "GIFFrames",
              "Read animated GIF and extract individual frames",
              "Wizard", "D | Utils")
        {
            cachedFrames = new List<Bitmap>();
            cachedDelays = new List<double>();
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("File Path", "F", "Path to animated GIF file", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Frame Index", "I", "Frame index (0-based)", GH_ParamAccess.item, 0);
            pManager.AddBooleanParameter("Refresh", "R", "Refresh/reload the GIF", GH_ParamAccess.item, false);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Frame", "F", "Current frame as Bitmap", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Frame Count", "C", "Total number of frames", GH_ParamAccess.item);
            pManager.AddNumberParameter("Delay", "D", "Frame delay in milliseconds", GH_ParamAccess.item);
            pManager.AddTextParameter("Info", "Info", "GIF information", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string filePath = "";
            int frameIndex = 0;
            bool refresh = false;

            // Without a file path the component outputs nothing. Frame index and refresh keep
            // their defaults if unset.
            if (!DA.GetData(0, ref filePath)) return;
            DA.GetData(1, ref frameIndex);
            DA.GetData(2, ref refresh);

            try
            {
                // Load or reload GIF if needed
                if (refresh || filePath != lastFilePath || cachedFrames.Count == 0)
                {
                    LoadGifFrames(filePath);
                    lastFilePath = filePath;
                }

                if (cachedFrames.Count == 0)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "No frames loaded");
                    return;
                }

                // Clamp frame index
                frameIndex = Math.Max(0, Math.Min(frameIndex, cachedFrames.Count - 1));

                // Outputs the cached Bitmap instance itself, not a copy.
                DA.SetData(0, cachedFrames[frameIndex]);
                DA.SetData(1, cachedFrames.Count);
                DA.SetData(2, cachedDelays[frameIndex]);
                
                // The summary is 1-based: index 0 of 5 frames reads "Frame 1 of 5".
                string info = $"Frame {frameIndex + 1} of {cachedFrames.Count}";
                DA.SetData(3, info);
            }
            catch (Exception ex)
            {
                // A missing file or a decode failure ends up here. The cache has already been
                // cleared at that point, so no stale frame is output.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ex.Message);
            }
        }

        /// <summary>
        /// Clears and disposes the previous cache before anything else. As a result, a failed load
        /// leaves both lists empty and still the same length.
        /// </summary>
        private void LoadGifFrames(string filePath)
        {
            // Dispose old frames
            foreach (var frame in cachedFrames)
            {
                frame?.Dispose();
            }
            cachedFrames.Clear();
            cachedDelays.Clear();

            if (!System.IO.File.Exists(filePath))
            {
                throw new System.IO.FileNotFoundException("File not found: " + filePath);
            }

            using (var collection = new MagickImageCollection(filePath))
            {
                // Coalesce to handle optimized GIFs
                collection.Coalesce();

                foreach (var frame in collection)
                {
                    // Get frame delay (in milliseconds)
                    double delay = frame.AnimationDelay * 10.0; // ImageMagick uses 10ms units
                    cachedDelays.Add(delay);

                    // Convert to Bitmap
                    using (var ms = new MemoryStream())
                    {
                        // Each frame is encoded to PNG in memory and rewound so that
                        // System.Drawing can decode it as a Bitmap.
                        frame.Write(ms, MagickFormat.Png);
                        ms.Position = 0;
                        cachedFrames.Add(new Bitmap(ms));
                    }
                }
            }
        }

        public override Guid ComponentGuid => new Guid("B8E88BD5-1427-4AA1-A13B-A2C48FBA35B4");
        protected override Bitmap Icon => Properties.Resources.gifanimation;
        public override GH_Exposure Exposure => GH_Exposure.primary;
    }
}
