/*
 * Runs a countdown when started, shows the elapsed time in the component message and then outputs
 * True briefly. StartTimer arms the countdown from the last stored input in seconds. SolveInstance
 * then schedules itself every 10 ms until the end time passes, raises the pulse, and keeps
 * scheduling until PULSE_DURATION_MS has passed. The seconds or milliseconds display and the
 * nickname visibility are toggled from the context menu, and both are saved with the document.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using System;
using System.Drawing;

namespace NorriNex
{
    public class DelayButtonComponent : Grasshopper.Kernel.GH_Component
    {
        /// <summary>
        /// _value0 and _value1 are the start and end of the interpolation, and _time0 and _time1
        /// are the start and end times of the current run.
        /// </summary>
        private double _value0;
        private double _value1;
        private DateTime _time0;
        private DateTime _time1;
        private int _delay;
        /// <summary>
        /// True until the first solve, which takes the input as the stored duration
        /// unconditionally.
        /// </summary>
        private bool _isFirstRun;
        private bool _animate;
        private bool _pulseActive;
        private DateTime _pulseStartTime;
        private const int PULSE_DURATION_MS = 50;
        /// <summary>
        /// Both are captured when a run ends; the message reads Ready only while both are zero.
        /// </summary>
        private double _finalValue;
        private double _finalElapsedMs;
        /// <summary>
        /// Chooses how the message shows elapsed time: seconds to two decimals when true, whole
        /// milliseconds otherwise.
        /// </summary>
        bool isSeconds = false;
        public bool NicknameVisible { get; set; } = true;

        public DelayButtonComponent()
            : base("Delay Button", "DButton",
                  "Starts a timer on button click and outputs a single pulse when the duration is met.",
                  "Wizard", "C | Controls")
        {
            _delay = 2000; // 2s
            _isFirstRun = true;
            _animate = false;
            _pulseActive = false;
        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return global::NorriNex.Properties.Resources.rbtn; }
        }

        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        public override Guid ComponentGuid => new Guid("55BA894E-4803-4D14-82AF-E91A7CB4561D");
        public override TimeSpan ProcessorTime => TimeSpan.Zero;

        public override void CreateAttributes()
        {
            m_attributes = new DelayButtonComponentAttributes(this);
        }

        public override void AppendAdditionalMenuItems(System.Windows.Forms.ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            // Each label names the state the click switches to, not the current one.
            var or = isSeconds ? "Milliseconds" : "Seconds";
            var or2 = NicknameVisible ? "Hide Nickname" : "Show Nickname";
            Menu_AppendItem(menu, or2, ShowHideNickname, true, NicknameVisible);
            Menu_AppendItem(menu, or, SecondOrMS_Clicked, true, isSeconds);
        }

        private void SecondOrMS_Clicked(object sender, EventArgs e)
        {
            isSeconds = !isSeconds;
            ExpireSolution(true);
        }

        private void ShowHideNickname(object sender, EventArgs e)
        {
            NicknameVisible = !NicknameVisible;
            ExpireSolution(true);
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("Button", "Button", "The timer duration in seconds", GH_ParamAccess.item, 2.0);
            pManager[0].MutableNickName = false;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddBooleanParameter("Pulse", "Pulse", "Outputs True for 50ms when the timer completes", GH_ParamAccess.item);
            pManager[0].MutableNickName = false;
        }

        public void StartTimer()
        {
            // The stored input is in seconds; the int cast truncates, so 1.2345 gives a 1234 ms
            // delay.
            double val = _value1;

            _animate = true;
            _value0 = 0;
            _delay = (int)(val * 1000);
            _time0 = DateTime.UtcNow;
            _time1 = _time0 + TimeSpan.FromMilliseconds(_delay);
            // Clears any pulse still running so the new run can raise its own.
            _pulseActive = false;
            ExpireSolution(true);
        }

        public bool IsAnimating() { return _animate; }
        public bool IsPulseActive() { return _pulseActive; }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            double value = 2.0;
            // The default of 2.0 stays in place if the input has no data.
            DA.GetData(0, ref value);

            if (_isFirstRun)
            {
                _value1 = value;
                _isFirstRun = false;
            }
            else if (!_animate && Math.Abs(value - _value1) > 1e-12)
            {
                _value1 = value;
            }

            double interpolatedValue = _animate ? InterpolateValue() : 0.0;

            if (_animate)
            {
                DateTime now = DateTime.UtcNow;
                double elapsedMs = (now - _time0).TotalMilliseconds;
                if (isSeconds)
                    Message = $"{Math.Round(elapsedMs / 1000, 2)}s";
                else
                    Message = $"{Math.Round(elapsedMs)}ms";
            }
            else if (_pulseActive)
            {
                if (isSeconds)
                    Message = $"{Math.Round(_finalElapsedMs / 1000, 2)}s";
                else
                    Message = $"{Math.Round(_finalElapsedMs)}ms";
            }
            else
            {
                // After a finished run the last elapsed time stays on display until ResetTimer
                // clears it.
                if (_finalValue != 0.0 || _finalElapsedMs != 0.0)
                {
                    if (isSeconds)
                        Message = $"{Math.Round(_finalElapsedMs / 1000, 2)}s";
                    else
                        Message = $"{Math.Round(_finalElapsedMs)}ms";
                }
                else
                {
                    Message = "Ready";
                }
            }

            bool pulse = false;

            // The pulse rises in the first solve at or after the end time; in that same solve the
            // run is then closed out below, so later solves take the pulse branch.
            if (_animate && DateTime.UtcNow >= _time1 && !_pulseActive)
            {
                _pulseActive = true;
                _pulseStartTime = DateTime.UtcNow;
                pulse = true;
            }
            else if (_pulseActive)
            {
                // The pulse stays True for 50 ms from when it rose, measured across the 10 ms
                // rescheduled solves.
                if (DateTime.UtcNow < _pulseStartTime.AddMilliseconds(PULSE_DURATION_MS))
                {
                    pulse = true;
                }
                else
                {
                    _pulseActive = false;
                    pulse = false;
                }
            }

            DA.SetData(0, pulse);

            if (_animate)
            {
                // Past the end time, InterpolateValue returns _value1, so _finalValue holds the
                // full duration.
                if (DateTime.UtcNow < _time1)
                {
                    OnPingDocument()?.ScheduleSolution(10, doc => ExpireSolution(false));
                }
                else
                {
                    _finalValue = interpolatedValue;
                    _finalElapsedMs = (DateTime.UtcNow - _time0).TotalMilliseconds;
                    _animate = false;
                }
            }

            // Keeps solving after the run ends so the pulse can fall back to False once its 50 ms
            // have passed.
            if (_pulseActive)
            {
                OnPingDocument()?.ScheduleSolution(10, doc => ExpireSolution(false));
            }
        }

        private double InterpolateValue()
        {
            DateTime now = DateTime.UtcNow;
            if (now >= _time1) return _value1;
            // Guards a zero-length run, which would otherwise divide by zero below.
            if (_time1 <= _time0) return _value1;

            double totalMs = (_time1 - _time0).Ticks;
            double elapsedMs = (now - _time0).Ticks;
            // The fraction of the run elapsed; 500 ms into a 2000 ms run gives 0.25, and with
            // _value0 at 0 the result is a quarter of _value1.
            double t = elapsedMs / totalMs;
            return _value0 + t * (_value1 - _value0);
        }

        public void ResetTimer()
        {
            _animate = false;
            // _finalValue is left as is, so after a run with a nonzero duration the message shows
            // 0ms instead of Ready.
            _finalElapsedMs = 0.0;
            ExpireSolution(true);
        }

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            writer.SetBoolean("isSeconds", isSeconds);
            writer.SetBoolean("BtnNicknameVisible", NicknameVisible);
            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            isSeconds = reader.GetBoolean("isSeconds");
            // Documents without this key fall back to showing the nickname.
            if (reader.ItemExists("BtnNicknameVisible"))
            {
                NicknameVisible = reader.GetBoolean("BtnNicknameVisible");
            }
            else
            {
                NicknameVisible = true;
            }
            return base.Read(reader);
        }
    }
}
