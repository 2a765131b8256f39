/*
 * Holds one slider's settings, including range, current value, precision, and animation flags with
 * delay and start offset. It also holds runtime animation state that only code in the same
 * assembly can set.
 */
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Base;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Collections;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.UI;
using System;
using System.Diagnostics;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace NorriNex
{
    public class SliderState
    {
        public string NickName { get; set; } = "SL";
        public double MinValue { get; set; } = 0.0;
        public double MaxValue { get; set; } = 1.0;
        public double CurrentValue { get; set; } = 0.0;
        public int DecimalPlaces { get; set; } = 2;

        public bool UseIntegerValues { get; set; } = false;
        public bool IsAnimate { get; set; } = false;
        public bool IsLoop { get; set; } = false;
        public bool IsReverse { get; set; } = false;
        public int AnimationDelay { get; set; } = 2000; // Additional delay before animation starts
        public double StartOffset { get; set; } = 0.0; // Start Time Offset (in seconds)

        // Animation state - not serialized
        internal double AnimationValue0 { get; set; }
        internal double AnimationValue1 { get; set; }
        internal DateTime AnimationTime0 { get; set; }
        internal DateTime AnimationTime1 { get; set; }
        /// <summary>
        /// Hidden from the debugger's variable views. It stays null until a start time is assigned.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal DateTime? ScheduledStartTime { get; set; } = null;
    }
}
