/*
 * Eases an output number linearly from its previous value toward each new input value over a
 * configurable delay. The fields hold a start value, a target value and their start and end times.
 * SolveInstance retargets whenever the input changes, and while the end time is still ahead it
 * schedules another solution 10 ms later, so the component keeps re-solving itself until the
 * output reaches the target. Setting Animate to false freezes the output at the value captured
 * when pausing, and turning it back on restarts a full-length transition from that value. Only the
 * delay, in milliseconds, is saved with the document.
 */
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using System;
using System.Drawing;
using GH_IO.Serialization;

namespace NorriNex
{
    public class SmoothNumberComponent : GH_Component
    {
        /// <summary>
        /// _value0 is the transition's start value and _value1 its target. InterpolateValue blends
        /// between them.
        /// </summary>
        private double _value0;
        private double _value1;
        /// <summary>
        /// _time0 is when the current transition started and _time1 when it reaches _value1.
        /// </summary>
        private DateTime _time0;
        private DateTime _time1;

        /// <summary>
        /// Transition length in milliseconds, kept at 1 or more by SolveInstance and Read.
        /// </summary>
        private int _delay;
        /// <summary>
        /// On the first solution the output jumps straight to the input instead of easing from
        /// zero.
        /// </summary>
        private bool _isFirstRun;
        private bool _animate;
        /// <summary>
        /// Output held while animation is off, captured at the moment Animate switches to false.
        /// </summary>
        private double _pausedValue;

        public SmoothNumberComponent()
          : base("Smooth Number", "Smooth",
                "Smooth out a changing number over time",
                "Wizard", "C | Controls")
        {
            _delay = 2000;
            _isFirstRun = true;
            _animate = true;
            _pausedValue = 0.0;
        }
         protected override System.Drawing.Bitmap Icon
        {
            get { return NorriNex.Properties.Resources.blurn; }
        }
        public override GH_Exposure Exposure => GH_Exposure.quarternary;
        
        public override Guid ComponentGuid => new Guid("{A7B8C9D0-E1F2-4A5B-9C8D-7E6F5A4B3C2D}");

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("Number", "N", "The changing number to smooth", GH_ParamAccess.item, 0.0);
            pManager.AddNumberParameter("Delay", "D", "Delay in seconds for the smoothing transition", GH_ParamAccess.item, 2.0);
            pManager.AddBooleanParameter("Reset", "R", "Reset smoothing to 0 and start a new transition", GH_ParamAccess.item, false);
            pManager.AddBooleanParameter("Animate", "A", "Set to true to enable animation, false to stop", GH_ParamAccess.item, true);
            pManager[0].Optional = true;
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddNumberParameter("Number", "N", "The smoothed number", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            double inputNumber = 0.0;
            DA.GetData(0, ref inputNumber);

            var newDelay = 2.0;
            if (DA.GetData(1, ref newDelay))
            {
                // Seconds become milliseconds, truncated and clamped to at least 1. For example,
                // 0.5 gives 500, and 0 or any negative value gives 1.
                _delay = Math.Max(1, (int)(newDelay * 1000));
            }

            var reset = false;
            DA.GetData(2, ref reset);

            var newAnimate = true;
            DA.GetData(3, ref newAnimate);

            // Pausing captures the value at this instant. Resuming restarts from that value with a
            // full-length delay toward the existing target.
            if (_animate && !newAnimate)
            {
                _pausedValue = InterpolateValue();
            }
            else if (!_animate && newAnimate)
            {
                _value0 = _pausedValue;
                _time0 = DateTime.UtcNow;
                _time1 = _time0 + TimeSpan.FromMilliseconds(_delay);
            }

            _animate = newAnimate;

            if (_isFirstRun)
            {
                _value0 = inputNumber;
                _value1 = inputNumber;
                _time0 = DateTime.UtcNow;
                _time1 = _time0;
                _pausedValue = inputNumber;
                _isFirstRun = false;
                DA.SetData(0, inputNumber);
            }
            else if (reset)
            {
                _value0 = 0.0;
                _value1 = inputNumber;
                _time0 = DateTime.UtcNow;
                _time1 = _time0 + TimeSpan.FromMilliseconds(_delay);
                _pausedValue = 0.0;
                
                DA.SetData(0, 0.0);

                if (_animate && _delay > 0)
                {
                    OnPingDocument()?.ScheduleSolution(10, (doc) => ExpireSolution(false));
                }
            }
            else
            {
                // Values within 1e-12 of the current target count as unchanged, so repeated solves
                // do not restart the transition.
                if (Math.Abs(inputNumber - _value1) > 1e-12)
                {
                    if (_animate)
                    {
                        // The new transition starts from wherever the old one currently is, so
                        // changing the input mid-way causes no jump.
                        _value0 = InterpolateValue();
                    }
                    else
                    {
                        _value0 = _pausedValue;
                    }
                    _value1 = inputNumber;
                    _time0 = DateTime.UtcNow;
                    _time1 = _time0 + TimeSpan.FromMilliseconds(_delay);
                    
                    if (_animate)
                    {
                        DA.SetData(0, _value0);
                    }
                    else
                    {
                        DA.SetData(0, _pausedValue);
                    }
                }
                else
                {
                    if (_animate)
                    {
                        var currentValue = InterpolateValue();
                        DA.SetData(0, currentValue);
                    }
                    else
                    {
                        DA.SetData(0, _pausedValue);
                    }
                }

                // Keeps scheduling 10 ms re-solves until the end time passes. The final solve
                // outputs _value1 exactly because InterpolateValue returns the target once time is
                // up.
                if (_animate && DateTime.UtcNow < _time1)
                {
                    OnPingDocument()?.ScheduleSolution(10, (doc) => ExpireSolution(false));
                }
            }
        }

        /// <summary>
        /// Linear blend by elapsed fraction. With _value0 0, _value1 10, a 2000 ms delay and 500 ms
        /// elapsed, t is 0.25 and the result is 2.5. At or past _time1, or with a zero-length span,
        /// it returns the target.
        /// </summary>
        private double InterpolateValue()
        {
            var now = DateTime.UtcNow;
            if (now >= _time1)
                return _value1;
            if (_time1 <= _time0)
                return _value1;

            var totalSpan = (_time1 - _time0).Ticks;
            var elapsedSpan = (now - _time0).Ticks;
            var t = (double)elapsedSpan / totalSpan;
            return _value0 + (t * (_value1 - _value0));
        }

        /// <summary>
        /// Only the delay is persisted. Values and times are not saved, so a reopened file starts
        /// from the first-run state.
        /// </summary>
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            writer.SetInt32("SmoothDelay", _delay);
            return base.Write(writer);
        }

        /// <summary>
        /// Files without the key fall back to 2000 ms, and stored values below 1 are raised to 1.
        /// </summary>
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            if (reader.ItemExists("SmoothDelay"))
            {
                _delay = Math.Max(1, reader.GetInt32("SmoothDelay"));
            }
            else
            {
                _delay = 2000;
            }
            return base.Read(reader);
        }
    }
}
