/*
 * Provides a Grasshopper component with no inputs and one number output whose value lives in
 * private fields, edited through context-menu controls and custom attributes, and optionally
 * animated over time. To animate, StartOrResumeAnimation records a start value, an end value and
 * start and end times, then schedules a solution 16 ms ahead. Each SolveInstance then interpolates
 * by elapsed wall-clock time and schedules the next frame until InterpolateAnimationValue reaches
 * the end and either restarts for looping or clears IsAnimate. SolveInstance also clamps the value
 * to the range and rounds it before output. Write and Read persist range, value, precision,
 * animation settings and width, and animation is off after a read.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Grasshopper.Kernel;
using NorriNex.Properties;

namespace NorriNex
{
    public class WizardSliderComponent : GH_Component
    {

        public bool IsMenuVisible { get; set; } = false;
        /// <summary>
        /// Saved by Write under its own key.
        /// </summary>
        public bool IsButtonClicked { get; set; } = false;

        /// <summary>
        /// Null means no width has been chosen; CreateAttributes fills in 220 when it is null, and
        /// Read sets it back to null when the file has no positive width.
        /// </summary>
        public float? UserDefinedWidth
        {
            get => _userDefinedWidth;
            set => _userDefinedWidth = value;
        }

        // Slider properties
        private double _minValue = 0.0;
        private double _maxValue = 1.0;
        private double _currentValue = 0.0;
        private int _decimalPlaces = 2;
        private bool _useIntegerValues = false;
        private float? _userDefinedWidth = null;

        // Slider properties as accessors
        public double MinValue { get => _minValue; set => _minValue = value; }
        public double MaxValue { get => _maxValue; set => _maxValue = value; }
        public double CurrentValue { get => _currentValue; set => _currentValue = value; }
        /// <summary>
        /// The setter also derives UseIntegerValues, so 0 switches integer mode on and any other
        /// count switches it off, whatever the flag held before.
        /// </summary>
        public int DecimalPlaces
        {
            get => _decimalPlaces;
            set
            {
                _decimalPlaces = value;
                UseIntegerValues = _decimalPlaces == 0;
            }
        }
        public bool UseIntegerValues { get => _useIntegerValues; set => _useIntegerValues = value; }

        // Animation variables
        private bool _isAnimate = false;
        private bool _isLoop = false;
        private bool _isReverse = false;
        /// <summary>
        /// Time in milliseconds for a full sweep from MinValue to MaxValue; partial sweeps get a
        /// proportional share of it.
        /// </summary>
        private int _animationDelay = 2000; // Milliseconds

        /// <summary>
        /// Swapped between the play and pause images by the IsAnimate setter, so the Animate menu
        /// item shows pause while animating.
        /// </summary>
        public Bitmap animIcon = Resources.play;

        public bool IsAnimate
        {
            get => _isAnimate;
            set
            {
                // Returning early leaves the icon alone when the flag does not actually change.
                if (_isAnimate == value) return; //if same, do nothing
                _isAnimate = value;
                animIcon = _isAnimate ? Resources.pause : Resources.play;
            }
        }
        public bool IsLoop { get => _isLoop; set => _isLoop = value; }
        public bool IsReverse { get => _isReverse; set => _isReverse = value; }
        public int AnimationDelay { get => _animationDelay; set => _animationDelay = value; }

        // Animation interpolation variables
        private double _animationValue0;
        private double _animationValue1;
        private DateTime _animationTime0;
        private DateTime _animationTime1;

        public WizardSliderComponent()
          : base("Wizard Slider", "WSlider", "A custom slider with input parameters for min, max, and value", "Wizard", "C | Controls")
        {

        }

        /// <summary>
        /// Menu order is the base items, then the width row, then the delay row and the three
        /// animation toggles.
        /// </summary>
        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            AddWidthControlMenuItem(menu);
            AddAnimationControlMenuItem(menu);
        }

        private void AddAnimationControlMenuItem(ToolStripDropDown menu)
        {
            var delayLabel = new Label
            {
                Text = "Delay (s)",
                Margin = new Padding(5, 5, 0, 0),
                Width = 60,
                TextAlign = ContentAlignment.MiddleLeft
            };

            var spacerLabel = new Label
            {
                Text = "",
                Margin = new Padding(5, 5, 0, 0),
                Width = 10
            };

            // The spinner shows seconds while AnimationDelay holds milliseconds, so a 2000 ms
            // delay appears as 2.0.
            var delayNumericUpDown = new NumericUpDown
            {
                Minimum = 0.1M,
                Maximum = 100.0M,
                DecimalPlaces = 1,
                Increment = 0.1M,
                Width = 80,
                Height = 23,
                Value = (decimal)(AnimationDelay / 1000.0)
            };

            delayNumericUpDown.ValueChanged += (s, e) =>
            {
                // Converts seconds back to milliseconds, for example 2.5 becomes 2500; the 100 ms
                // floor matches the spinner minimum of 0.1 s.
                AnimationDelay = Math.Max(100, (int)((double)delayNumericUpDown.Value * 1000));
            };

            // Marking wheel events as handled stops the spinner from changing its value while the
            // user scrolls over the menu.
            delayNumericUpDown.MouseWheel += (sender, e) => ((HandledMouseEventArgs)e).Handled = true;

            var resetButton = new Button
            {
                Text = "Reset",
                Width = 50,
                Height = 25
            };

            // Moves the value to the starting end for the current direction, restarts timing if
            // animating, re-solves and redraws, then hides the strip that owns this menu's owner
            // item so the menu closes.
            resetButton.Click += (s, e) =>
            {
                RecordUndoEvent("Reset Animation");
                ResetAnimation();
                ExpireSolution(true);
                Grasshopper.Instances.ActiveCanvas.Refresh();
                var owner = menu.OwnerItem?.Owner;
                owner?.Hide();
            };

            // One-row layout with label, spinner, spacer and button in columns 0 to 3; AutoSize
            // with GrowAndShrink lets the panel fit its controls.
            var layout = new TableLayoutPanel
            {
                ColumnCount = 5,
                Height = 30,
                Width = 280,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                BackColor = Color.Transparent
            };
            layout.Controls.Add(delayLabel, 0, 0);
            layout.Controls.Add(delayNumericUpDown, 1, 0);
            layout.Controls.Add(spacerLabel, 2, 0);
            layout.Controls.Add(resetButton, 3, 0);

            Menu_AppendCustomItem(menu, layout);

            Menu_AppendSeparator(menu);

            // Add animation checkbox
            Menu_AppendItem(menu, "Animate", new EventHandler(Menu_ToggleAnimate), animIcon, true, IsAnimate);

            // Add loop checkbox
            Menu_AppendItem(menu, "Loop", new EventHandler(Menu_ToggleLoop), Resources.loop, true, IsLoop);

            // Add reverse checkbox
            Menu_AppendItem(menu, "Reverse", new EventHandler(Menu_ToggleReverse), Resources.rev, true, IsReverse);
        }

        /// <summary>
        /// Flipping direction leaves the running interpolation untouched; it takes effect the next
        /// time StartOrResumeAnimation builds new endpoints.
        /// </summary>
        public void Menu_ToggleReverse(object sender, EventArgs e)
        {
            RecordUndoEvent("Toggle Reverse");
            IsReverse = !IsReverse;
            Grasshopper.Instances.ActiveCanvas.Refresh();
        }

        public void Menu_ToggleLoop(object sender, EventArgs e)
        {
            RecordUndoEvent("Toggle Loop");
            IsLoop = !IsLoop;
            Grasshopper.Instances.ActiveCanvas.Refresh();
        }

        /// <summary>
        /// Enabling resumes from the current value; disabling only clears the flag, after which
        /// SolveInstance stops scheduling further frames.
        /// </summary>
        public void Menu_ToggleAnimate(object sender, EventArgs e)
        {
            RecordUndoEvent("Toggle Animation");
            IsAnimate = !IsAnimate;

            // Start animation if enabling animation
            if (IsAnimate)
            {
                StartOrResumeAnimation();
            }

            Grasshopper.Instances.ActiveCanvas.Refresh();
        }

        /// <summary>
        /// Forward animation starts at MinValue and reverse at MaxValue; the animation is restarted
        /// only if it is already running.
        /// </summary>
        public void ResetAnimation()
        {
            // Start animation from current extreme based on direction
            _currentValue = IsReverse ? MaxValue : MinValue;

            if (IsAnimate) StartOrResumeAnimation();
        }

        /// <summary>
        /// Worked example: Min 0, Max 10, value 4, delay 2000, forward gives endpoints 4 to 10 and
        /// remaining share (10 - 4) / 10 = 0.6, so the sweep takes 1200 ms. With the value already
        /// at 10 it first jumps back to 0 and takes the full 2000 ms.
        /// </summary>
        public void StartOrResumeAnimation()
        {
            // Check if we're at the end of animation based on direction
            bool atBeginning = IsReverse ?
                Math.Abs(CurrentValue - MinValue) < 1e-9 :
                Math.Abs(CurrentValue - MaxValue) < 1e-9;

            // If we're at the end, restart from the beginning based on direction
            if (atBeginning)
            {
                // True branch means the value sits at the far end for the direction (Max going
                // forward, Min in reverse), so the sweep starts over from the other end.
                _currentValue = IsReverse ? MaxValue : MinValue;
            }

            // Set up animation based on current direction
            if (IsReverse)
            {
                _animationValue0 = _currentValue;
                _animationValue1 = MinValue;
            }
            else
            {
                _animationValue0 = _currentValue;
                _animationValue1 = MaxValue;
            }

            // Calculate delay based on how much of the animation remains
            double range = MaxValue - MinValue;
            // With no positive range the method returns before setting times or scheduling a
            // solution, so the previous times stay in place.
            if (range <= 0) return; // Avoid division by zero

            double remainingPercentage = IsReverse ?
                (_currentValue - MinValue) / range :  // For reverse, calculate percentage from current to minimum
                (MaxValue - _currentValue) / range;   // For normal, calculate percentage from current to maximum

            // The share of the delay is truncated to whole milliseconds. A 16 ms scheduled
            // solution then starts the per-frame loop in SolveInstance.
            int currentDelay = (int)(AnimationDelay * remainingPercentage);
            _animationTime0 = DateTime.UtcNow;
            _animationTime1 = _animationTime0 + TimeSpan.FromMilliseconds(currentDelay);

            // Schedule the solution
            OnPingDocument()?.ScheduleSolution(16, doc => ExpireSolution(false));
        }

        private void AddValueControlMenuItem(ToolStripDropDown menu)
        {
            // Create a value position control
            var valueLabel = new Label
            {
                Text = "Value ",
                Margin = new Padding(5, 5, 0, 0),
                Width = 60,
                TextAlign = ContentAlignment.MiddleLeft
            };

            // Create a spacer label
            var spacerLabel = new Label
            {
                Text = "",
                Margin = new Padding(5, 5, 0, 0),
                Width = 10 // Fixed width spacer
            };

            // The wide bounds come first so the Value assignment below fits. The later assignments
            // narrow them to the slider range, and NumericUpDown pulls Value inside the new range
            // if needed.
            var valueNumericUpDown = new NumericUpDown
            {
                Minimum = (decimal)Math.Min(-999999, MinValue),
                Maximum = (decimal)Math.Max(999999, MaxValue),
                Width = 80,
                Height = 23
            };

            // Set value appropriately based on mode
            if (UseIntegerValues)
            {
                valueNumericUpDown.DecimalPlaces = 0;
                valueNumericUpDown.Increment = 1;
                valueNumericUpDown.Value = (decimal)Math.Round(CurrentValue);
            }
            else
            {
                valueNumericUpDown.DecimalPlaces = DecimalPlaces;
                // Step of one unit in the last shown decimal, for example 2 places gives 0.01.
                valueNumericUpDown.Increment = (decimal)Math.Pow(10, -DecimalPlaces);
                valueNumericUpDown.Value = (decimal)Math.Round(CurrentValue, DecimalPlaces);
            }

            valueNumericUpDown.Minimum = (decimal)MinValue;
            valueNumericUpDown.Maximum = (decimal)MaxValue;

            // Each edit records undo and goes through SetSliderValue, which clamps and rounds and
            // ignores the edit while animating.
            valueNumericUpDown.ValueChanged += (s, e) =>
            {
                RecordUndoEvent("Set Slider Value");

                SetSliderValue((double)valueNumericUpDown.Value);

                ExpireSolution(true);
                Grasshopper.Instances.ActiveCanvas.Refresh();
            };

            valueNumericUpDown.MouseWheel += (sender, e) => ((HandledMouseEventArgs)e).Handled = true;

            // Add reset button
            var resetButton = new Button
            {
                Text = "Reset",
                Width = 50,
                Height = 25
            };

            // Setting the spinner here also raises its ValueChanged handler, which passes the
            // rounded midpoint back through SetSliderValue.
            resetButton.Click += (s, e) =>
            {
                RecordUndoEvent("Reset Slider Value");
                ResetSliderValue();

                // Update the NumericUpDown to reflect new value
                if (UseIntegerValues)
                    valueNumericUpDown.Value = (decimal)Math.Round(CurrentValue);
                else
                    valueNumericUpDown.Value = (decimal)Math.Round(CurrentValue, DecimalPlaces);

                ExpireSolution(true);
                Grasshopper.Instances.ActiveCanvas.Refresh();
                var owner = menu.OwnerItem?.Owner;
                owner?.Hide();

            };

            var layout = new TableLayoutPanel
            {
                ColumnCount = 4,
                Height = 30,
                Width = 220,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                BackColor = Color.Transparent
            };
            layout.Controls.Add(valueLabel, 0, 0);
            layout.Controls.Add(valueNumericUpDown, 1, 0);
            layout.Controls.Add(spacerLabel, 2, 0); // Add spacer in middle column
            layout.Controls.Add(resetButton, 3, 0);

            Menu_AppendCustomItem(menu, layout);
        }

        /// <summary>
        /// Example: range 0 to 10 gives 5. In integer mode a range of 0 to 5 gives 2.5, which
        /// Math.Round's default to-even rounding makes 2. While animating SetSliderValue ignores
        /// it.
        /// </summary>
        public void ResetSliderValue()
        {
            // Reset to middle of range
            double midValue = (MinValue + MaxValue) / 2.0;
            SetSliderValue(midValue);
        }

        private void AddWidthControlMenuItem(ToolStripDropDown menu)
        {
            // Create a value width control
            var WidthLabel = new Label
            {
                Text = "Width ",
                Margin = new Padding(5, 5, 0, 0),
                Width = 60,
                TextAlign = ContentAlignment.MiddleLeft
            };

            // Create a spacer label
            var spacerLabel = new Label
            {
                Text = "",
                Margin = new Padding(5, 5, 0, 0),
                Width = 10 // Fixed width spacer
            };

            // Starts from the current attribute bounds width when attributes exist, otherwise the
            // stored width, otherwise 220; the spinner accepts 180 to 450 in steps of 5.
            var numericUpDown = new NumericUpDown
            {
                Minimum = 180,
                Maximum = 450,
                Increment = 5,
                Width = 80,
                Value = m_attributes != null ? (decimal)m_attributes.Bounds.Width :
                        (UserDefinedWidth != null ? (decimal)UserDefinedWidth : 220)
            };

            // Only the layout is expired because SolveInstance does not use the width; no undo
            // record is made for width changes.
            numericUpDown.ValueChanged += (s, e) =>
            {
                UserDefinedWidth = (float)numericUpDown.Value;
                Attributes.ExpireLayout();
                Grasshopper.Instances.ActiveCanvas.Refresh();
            };

            // Add reset button
            var resetButton = new Button
            {
                Text = "Reset",
                Width = 50,
                Height = 25
            };

            resetButton.Click += (s, e) =>
            {
                // Assigning the spinner also fires its ValueChanged handler, which sets the same
                // width and expires the layout again.
                UserDefinedWidth = 220; // Reset to default width
                numericUpDown.Value = 220;
                Attributes.ExpireLayout();
                Grasshopper.Instances.ActiveCanvas.Refresh();
                var owner = menu.OwnerItem?.Owner;
                owner?.Hide();
            };

            var layout = new TableLayoutPanel
            {
                ColumnCount = 4,
                Height = 30,
                Width = 220,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                BackColor = Color.Transparent
            };
            layout.Controls.Add(WidthLabel, 0, 0);
            layout.Controls.Add(numericUpDown, 1, 0);
            layout.Controls.Add(spacerLabel, 2, 0); // Add spacer in middle column
            layout.Controls.Add(resetButton, 3, 0);

            Menu_AppendCustomItem(menu, layout);
        }

        /// <summary>
        /// Records undo and re-solves so the output is rounded under the new mode.
        /// </summary>
        public void Menu_ToggleIntegerMode(object sender, EventArgs e)
        {
            RecordUndoEvent("Toggle Integer Mode");
            UseIntegerValues = !UseIntegerValues;
            ExpireSolution(true);
        }

        /// <summary>
        /// Grasshopper identifies this component type in saved files by this GUID, so changing it
        /// breaks loading of existing documents.
        /// </summary>
        public override Guid ComponentGuid => new Guid("AC6A14ED-6F3F-4AED-80D4-F64D00AA5691");
        public override GH_Exposure Exposure => GH_Exposure.primary;
        public override TimeSpan ProcessorTime => TimeSpan.Zero;
        protected override Bitmap Icon => Resources.slider;

        /// <summary>
        /// Keeps any width already set and only falls back to 220 when none is set.
        /// </summary>
        public override void CreateAttributes()
        {
            m_attributes = new WizardSliderAttributes(this);

            // Ensure we have some width set when first created
            if (!_userDefinedWidth.HasValue)
                _userDefinedWidth = 220f;  // Set a reasonable default
        }

        /// <summary>
        /// With no inputs, range and value can come only from the menu, the attributes or a loaded
        /// file.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // No input parameters - only slider UI
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddNumberParameter("Value", "Value", "Current slider value", GH_ParamAccess.item);
            // The output nickname is locked so users cannot rename it.
            pManager[0].MutableNickName = false;
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Validate parameters
            if (_maxValue <= _minValue)
            {
                // No data is set, so the output stays empty until Max exceeds Min.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Maximum must be greater than Minimum.");
                return;
            }

            // Ensure decimal places is reasonable (0-15)
            DecimalPlaces = Math.Max(0, Math.Min(15, _decimalPlaces));

            // Ensure current value is within bounds
            _currentValue = Math.Max(_minValue, Math.Min(_maxValue, _currentValue));

            // Handle animation
            double valueToUse = _currentValue;
            // The interpolated value is written back to _currentValue, so the stored and saved
            // value follow the animation. The second IsAnimate check matters because
            // InterpolateAnimationValue clears the flag when a non-looping sweep ends, and only
            // then is no 16 ms frame scheduled.
            if (IsAnimate)
            {
                valueToUse = InterpolateAnimationValue();
                _currentValue = valueToUse;
                if (IsAnimate) OnPingDocument()?.ScheduleSolution(16, doc => ExpireSolution(false));
            }

            // Apply rounding based on settings
            if (UseIntegerValues)
            {
                // Math.Round defaults to to-even rounding here: 2.5 outputs 2 and 3.5 outputs 4.
                valueToUse = Math.Round(valueToUse);
            }
            else
            {
                // Only the output is rounded; _currentValue keeps full precision.
                valueToUse = Math.Round(valueToUse, _decimalPlaces);
            }

            // Output the slider value
            DA.SetData(0, valueToUse);
        }

        // Add a method that sets the value without going through UI binding
        public void SetSliderValue(double value)
        {
            // Clamps first, for example 12.3 in a range of 0 to 10 becomes 10, before any integer
            // rounding.
            double newValue = Math.Max(MinValue, Math.Min(MaxValue, value));

            // Apply rounding for integer mode
            if (UseIntegerValues)
            {
                newValue = Math.Round(newValue);
            }

            // Only update if value actually changed AND not animating
            if (IsAnimate == false && Math.Abs(CurrentValue - newValue) > 0.0000000001)
            {
                // The value is stored only when not animating and the change exceeds 1e-10; during
                // animation SolveInstance sets the value, so menu edits are dropped.
                CurrentValue = newValue;
            }
        }

        /// <summary>
        /// Linear interpolation by wall-clock time. Example: endpoints 4 to 10 over 1200 ms, with
        /// 600 ms elapsed, gives 4 + 0.5 * 6 = 7. In reverse the end value is lower, so the same
        /// formula counts down.
        /// </summary>
        private double InterpolateAnimationValue()
        {
            if (!IsAnimate) return CurrentValue;

            DateTime currentTime = DateTime.UtcNow;

            // Check if animation is complete
            if (currentTime >= _animationTime1)
            {
                // Looping rebuilds endpoints and times through StartOrResumeAnimation, which also
                // schedules another solution; this frame reports the end value.
                if (IsLoop)
                {
                    // Reset and start again
                    StartOrResumeAnimation();
                    return _animationValue1;
                }
                else
                {
                    // Stop animation
                    IsAnimate = false;

                    // One final expiration to update the UI to the final position
                    OnPingDocument()?.ScheduleSolution(0, doc => ExpireSolution(false));

                    // Returning the end value lets SolveInstance store and output the final
                    // position, and with IsAnimate now false it schedules no further frame.
                    return _animationValue1;
                }
            }

            // Check for zero animation duration
            if (_animationTime1 <= _animationTime0) return _animationValue1;

            // Calculate interpolated value
            double totalDuration = (_animationTime1 - _animationTime0).Ticks;
            // Repeats the zero-duration check on ticks before they are used as a divisor.
            if (totalDuration <= 0) return _animationValue1;

            // Because currentTime is still before _animationTime1 here, elapsed is less than the
            // total and the result stays between the two endpoints.
            double timeElapsed = (currentTime - _animationTime0).Ticks;

            // Standard interpolation - this works for both normal and reverse
            // because we've already set _animationValue0 and _animationValue1 appropriately
            return _animationValue0 + (timeElapsed / totalDuration * (_animationValue1 - _animationValue0));
        }

        /// <summary>
        /// The animate flag is not written, and the width is written only when set, so Read treats
        /// a missing width as unset.
        /// </summary>
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            // Write custom properties
            writer.SetDouble("MinValue", _minValue);
            writer.SetDouble("MaxValue", _maxValue);
            writer.SetDouble("CurrentValue", _currentValue);
            writer.SetInt32("DecimalPlaces", _decimalPlaces);
            writer.SetBoolean("UseIntegerValues", _useIntegerValues);
            writer.SetInt32("AnimationDelay", _animationDelay);
            writer.SetBoolean("IsLoop", _isLoop);
            writer.SetBoolean("IsReverse", _isReverse);
            writer.SetBoolean("IsButtonClicked", IsButtonClicked);

            if (UserDefinedWidth.HasValue)
                writer.SetSingle("UserDefinedWidth", UserDefinedWidth.Value);

            return base.Write(writer);
        }

        /// <summary>
        /// Each TryGet leaves its field unchanged when the key is missing, so current values act as
        /// defaults for older files.
        /// </summary>
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // Read custom properties
            reader.TryGetDouble("MinValue", ref _minValue);
            reader.TryGetDouble("MaxValue", ref _maxValue);
            reader.TryGetDouble("CurrentValue", ref _currentValue);
            reader.TryGetInt32("DecimalPlaces", ref _decimalPlaces);
            reader.TryGetBoolean("UseIntegerValues", ref _useIntegerValues);
            // Integer mode is re-derived from DecimalPlaces after reading, so a stored flag that
            // disagrees with it is replaced.
            UseIntegerValues = _decimalPlaces == 0;
            reader.TryGetInt32("AnimationDelay", ref _animationDelay);
            reader.TryGetBoolean("IsLoop", ref _isLoop);
            reader.TryGetBoolean("IsReverse", ref _isReverse);
            reader.GetBoolean("IsButtonClicked"); // Read the boolean property

            _isAnimate = false; // Always start from reset state on read
            IsMenuVisible = false; //Reset menu display on read

            // A missing or non-positive width clears UserDefinedWidth, and CreateAttributes then
            // falls back to 220.
            float width = 0f;
            if (reader.TryGetSingle("UserDefinedWidth", ref width) && width > 0)
                UserDefinedWidth = width;
            else
                UserDefinedWidth = null;

            return base.Read(reader);
        }
    }
}
