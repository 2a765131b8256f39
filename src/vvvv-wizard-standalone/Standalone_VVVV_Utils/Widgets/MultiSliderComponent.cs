/*
 * A Grasshopper component that keeps a list of SliderState objects and, on each solve, outputs one
 * rounded value per slider. A value changes in one of two ways: it is typed into the right-click
 * menu and passed through SetSliderValue, or it is animated linearly between two UTC timestamps
 * stored on the slider. While any slider is animating or waiting to start, SolveInstance schedules
 * another solve 16 ms later, so the animation is driven by repeated solves rather than a timer. An
 * optional Config Tree input resizes the list to its branch count and sets each slider's range,
 * precision, duration and offset. When enabled, the global values then overwrite the per-slider
 * range and precision on every solve. Staggered play gives later sliders a ScheduledStartTime,
 * which SolveInstance turns into a running animation once that time has passed. Write and Read
 * store the settings under keys built from each slider's index.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using System.Windows.Forms;
using Grasshopper.GUI.Canvas;
using GH_IO.Serialization;

namespace NorriNex
{
    public class MultiSliderComponent : GH_Component
    {
        /// <summary>
        /// Backing field for SliderCount; SolveInstance and Read assign it directly, so neither of
        /// them goes through the property's clamp or undo record.
        /// </summary>
        private int _sliderCount = 1;

        /// <summary>
        /// Width in canvas units chosen in the header menu; Read replaces it only when the stored
        /// width is positive.
        /// </summary>
        public float? UserDefinedWidth { get; set; } = 200f;
        /// <summary>
        /// Kept the same length as _sliderCount by UpdateSliderList. A slider's position is its
        /// identity: it is used in the serialization keys, and index 0 never gets a stagger offset.
        /// </summary>
        public List<SliderState> Sliders { get; private set; } = new List<SliderState>();

        public int SliderCount
        {
            get => _sliderCount;
            set
            {
                // Clamps to 1..20, so 0 becomes 1 and 25 becomes 20.
                int newValue = Math.Max(1, Math.Min(20, value));
                // An unchanged count returns early, so no undo entry, layout change or new solve
                // is produced.
                if (_sliderCount == newValue) return;
                // Recorded before the field changes, so the undo entry holds the previous count.
                RecordUndoEvent("Set Slider Count");
                _sliderCount = newValue;
                UpdateSliderList();
                // The attributes must recompute their bounds for the new number of slider rows.
                Attributes.ExpireLayout();
                ((Control)Instances.ActiveCanvas).Refresh(); // Force redraw
                // Triggers a new solve so the output list length matches the new count.
                ExpireSolution(true);
            }
        }
        
        /// <summary>
        /// Chooses which context menu AppendAdditionalMenuItems builds: -1 builds the header menu,
        /// and a valid index builds that slider's menu. Any other value adds only the separator.
        /// </summary>
        public int MenuTargetSliderIndex = -1;

        public MultiSliderComponent() : base("Multi-Slider", "MSlider", "A component with multiple configurable sliders. Header Buttons: L=Loop, R=Reset, S=Stagger.", "Wizard", "C | Controls")
        {
            // Creates the first slider, so Sliders holds one entry even before Read runs.
            UpdateSliderList();
        }
        public override Guid ComponentGuid => new Guid("690CDDD2-BE1E-484F-99AA-8BD0EB8D30EF");
        public override GH_Exposure Exposure => GH_Exposure.primary;
        protected override System.Drawing.Bitmap Icon => Properties.Resources.mslider;
        public override TimeSpan ProcessorTime => TimeSpan.Zero;
        public override void CreateAttributes() { m_attributes = new MultiSliderAttributes(this); }
        
        /// <summary>
        /// Appends new sliders at the end, each named from its position, and removes sliders from
        /// the end. For example, growing from 2 to 4 adds "SL 03" and "SL 04". Shrinking from 4 to
        /// 2 drops the last two sliders and their settings, while the first two keep theirs.
        /// </summary>
        private void UpdateSliderList()
        {
            while (Sliders.Count < _sliderCount)
            {
                Sliders.Add(new SliderState { NickName = $"SL {Sliders.Count + 1:D2}" });
            }
            while (Sliders.Count > _sliderCount)
            {
                Sliders.RemoveAt(Sliders.Count - 1);
            }
        }

        /// <summary>
        /// When true, SliderCount's neighbours in the menu are driven by globals: SolveInstance
        /// copies GlobalMinValue, GlobalMaxValue and GlobalDecimalPlaces onto every slider, and
        /// animation timing uses GlobalAnimationDelay instead of each slider's own delay.
        /// </summary>
        public bool IsStaggerEnabled { get; set; } = false;
        public bool UseGlobalValues { get; set; } = false;
        /// <summary>
        /// Stored in milliseconds, so 2000 is the 2.0 s shown in the menu.
        /// </summary>
        public int GlobalAnimationDelay { get; set; } = 2000;
        public double GlobalMinValue { get; set; } = 0.0;
        public double GlobalMaxValue { get; set; } = 1.0;
        public int GlobalDecimalPlaces { get; set; } = 2;
        
        /// <summary>
        /// Enabling stagger also clears IsLoop on every slider. As a result, PlayStaggered skips
        /// sliders already at their end instead of rewinding them. Only the canvas is redrawn; no
        /// new solve is started.
        /// </summary>
        public void ToggleStaggerMode()
        {
            RecordUndoEvent("Toggle Stagger Mode");
            IsStaggerEnabled = !IsStaggerEnabled;
            
            if (IsStaggerEnabled)
            {
                foreach(var slider in Sliders)
                {
                    slider.IsLoop = false;
                }
            }
            
            ((Control)Instances.ActiveCanvas).Refresh(); // Force redraw
        }

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            // The base items come first, followed by a separator and then this component's own
            // items.
            base.AppendAdditionalMenuItems(menu);
            Menu_AppendSeparator(menu);
            if (MenuTargetSliderIndex == -1)
            {
                AddHeaderMenuItems(menu);
            }
            else if (MenuTargetSliderIndex >= 0 && MenuTargetSliderIndex < Sliders.Count)
            {
                AddSpecificSliderMenuItems(menu, Sliders[MenuTargetSliderIndex]);
            }
        }

        /// <summary>
        /// Builds the header menu: count and width rows, then a checkbox that enables the four
        /// global rows placed below it.
        /// </summary>
        private void AddHeaderMenuItems(ToolStripDropDown menu)
        {
            var countLabel = new Label { Text = "Count", Margin = new Padding(5, 5, 0, 0), Width = 60, TextAlign = ContentAlignment.MiddleLeft };
            // The count control is enabled, and given a handler, only when nothing is wired into
            // Config Tree, because a wired tree resizes the list on every solve anyway.
            var countNumeric = new NumericUpDown { Minimum = 1, Maximum = 40, Value = (decimal)SliderCount, Width = 110, Height = 23, Enabled = Params.Input[0].SourceCount == 0 };
            if (Params.Input[0].SourceCount == 0) { countNumeric.ValueChanged += (s, e) => SliderCount = (int)countNumeric.Value; }
            // Marks wheel events as handled so that scrolling over the menu does not change the
            // number.
            countNumeric.MouseWheel += (sender, e) => ((HandledMouseEventArgs)e).Handled = true;
            Menu_AppendCustomItem(menu, CreateMenuRow(countLabel, countNumeric));

            var widthLabel = new Label { Text = "Width", Margin = new Padding(5, 5, 0, 0), Width = 60, TextAlign = ContentAlignment.MiddleLeft };
            // The starting value is the current attribute width if attributes exist, otherwise
            // UserDefinedWidth, otherwise 200.
            var widthNumeric = new NumericUpDown { Minimum = 180, Maximum = 600, Increment = 5, Width = 110, Value = m_attributes != null ? (decimal)m_attributes.Bounds.Width : (UserDefinedWidth.HasValue ? (decimal)UserDefinedWidth.Value : 200) };
            // Width only affects layout, so the layout is expired and the canvas redrawn without
            // starting a new solve.
            widthNumeric.ValueChanged += (s, e) => { UserDefinedWidth = (float)widthNumeric.Value; Attributes.ExpireLayout(); ((Control)Instances.ActiveCanvas).Refresh(); };
            Menu_AppendCustomItem(menu, CreateMenuRow(widthLabel, widthNumeric));
            
            Menu_AppendSeparator(menu);

            // Global Controls
            var globalMinLabel = new Label { Text = "Global Min", Margin = new Padding(5, 5, 0, 0), Width = 120, TextAlign = ContentAlignment.MiddleLeft, Enabled = UseGlobalValues };
            var globalMinNumeric = new NumericUpDown { DecimalPlaces = 4, Minimum = -1000000, Maximum = 1000000, Value = (decimal)GlobalMinValue, Width = 70, Enabled = UseGlobalValues };
            // Each global edit starts a new solve, because SolveInstance is where the globals are
            // copied onto the sliders.
            globalMinNumeric.ValueChanged += (s, e) => { GlobalMinValue = (double)globalMinNumeric.Value; ExpireSolution(true); };

            var globalMaxLabel = new Label { Text = "Global Max", Margin = new Padding(5, 5, 0, 0), Width = 120, TextAlign = ContentAlignment.MiddleLeft, Enabled = UseGlobalValues };
            var globalMaxNumeric = new NumericUpDown { DecimalPlaces = 4, Minimum = -1000000, Maximum = 1000000, Value = (decimal)GlobalMaxValue, Width = 70, Enabled = UseGlobalValues };
            globalMaxNumeric.ValueChanged += (s, e) => { GlobalMaxValue = (double)globalMaxNumeric.Value; ExpireSolution(true); };

            var globalDecLabel = new Label { Text = "Global Decimals", Margin = new Padding(5, 5, 0, 0), Width = 120, TextAlign = ContentAlignment.MiddleLeft, Enabled = UseGlobalValues };
            var globalDecNumeric = new NumericUpDown { Minimum = 0, Maximum = 10, Value = GlobalDecimalPlaces, Width = 70, Enabled = UseGlobalValues };
            globalDecNumeric.ValueChanged += (s, e) => { GlobalDecimalPlaces = (int)globalDecNumeric.Value; ExpireSolution(true); };

            var globalDurationLabel = new Label { Text = "Global Duration (s)", Margin = new Padding(5, 5, 0, 0), Width = 120, TextAlign = ContentAlignment.MiddleLeft, Enabled = UseGlobalValues };
            // Displays milliseconds as seconds, so 2000 ms appears as 2.0.
            var globalDurationNumeric = new NumericUpDown { Minimum = 0.1M, Maximum = 100.0M, DecimalPlaces = 1, Increment = 0.1M, Width = 70, Value = (decimal)(GlobalAnimationDelay / 1000.0), Enabled = UseGlobalValues };
            // Converts back to milliseconds with a 100 ms floor, so 1.5 becomes 1500. No solve is
            // started because the duration is only read when an animation starts.
            globalDurationNumeric.ValueChanged += (s, e) => GlobalAnimationDelay = Math.Max(100, (int)((double)globalDurationNumeric.Value * 1000));

            // The handler flips UseGlobalValues and toggles Enabled on the label and control
            // objects captured above, so the menu that is already open updates without being
            // rebuilt.
            var globalCheckbox = Menu_AppendItem(menu, "Use Global Values", (s, e) => {
                UseGlobalValues = !UseGlobalValues;
                globalMinLabel.Enabled = UseGlobalValues; globalMinNumeric.Enabled = UseGlobalValues;
                globalMaxLabel.Enabled = UseGlobalValues; globalMaxNumeric.Enabled = UseGlobalValues;
                globalDecLabel.Enabled = UseGlobalValues; globalDecNumeric.Enabled = UseGlobalValues;
                globalDurationLabel.Enabled = UseGlobalValues; globalDurationNumeric.Enabled = UseGlobalValues;
                ExpireSolution(true);
                ((Control)Instances.ActiveCanvas).Refresh();
            }, true, UseGlobalValues);

            Menu_AppendCustomItem(menu, CreateMenuRow(globalMinLabel, globalMinNumeric));
            Menu_AppendCustomItem(menu, CreateMenuRow(globalMaxLabel, globalMaxNumeric));
            Menu_AppendCustomItem(menu, CreateMenuRow(globalDecLabel, globalDecNumeric));
            Menu_AppendCustomItem(menu, CreateMenuRow(globalDurationLabel, globalDurationNumeric));
        }
        
        private void AddSpecificSliderMenuItems(ToolStripDropDown menu, SliderState slider)
        {
            // Read-only while Config Tree has sources, since SolveInstance would overwrite these
            // settings on the next solve.
            bool isReadOnly = Params.Input[0].SourceCount > 0;
            // Order of the slider menu: value and integer mode, then range settings, then a
            // separator and the animation controls.
            AddValueControlMenuItem(menu, slider, isReadOnly);
            AddSettingsControls(menu, slider, isReadOnly);
            Menu_AppendSeparator(menu);
            AddAnimationControlMenuItem(menu, slider);
        }

        private void AddSettingsControls(ToolStripDropDown menu, SliderState slider, bool isReadOnly)
        {
            // Range controls are disabled when the tree drives the slider or when global values
            // override it; handlers are attached only when the controls are not read-only.
            var minNumeric = new NumericUpDown { DecimalPlaces = 4, Minimum = -1000000, Maximum = 1000000, Value = (decimal)slider.MinValue, Width = 110, Enabled = !isReadOnly && !UseGlobalValues };
            var maxNumeric = new NumericUpDown { DecimalPlaces = 4, Minimum = -1000000, Maximum = 1000000, Value = (decimal)slider.MaxValue, Width = 110, Enabled = !isReadOnly && !UseGlobalValues };
            var decNumeric = new NumericUpDown { Minimum = 0, Maximum = 10, Value = (decimal)slider.DecimalPlaces, Width = 110, Enabled = !isReadOnly && !UseGlobalValues };

            if(!isReadOnly) {
                minNumeric.ValueChanged += (s, e) => { slider.MinValue = (double)minNumeric.Value; ExpireSolution(true); };
                maxNumeric.ValueChanged += (s, e) => { slider.MaxValue = (double)maxNumeric.Value; ExpireSolution(true); };
                decNumeric.ValueChanged += (s, e) => { slider.DecimalPlaces = (int)decNumeric.Value; ExpireSolution(true); };
            }
            
            // A two-column, three-row grid with labels in column 0 and inputs in column 1.
            var settingsPanel = new TableLayoutPanel { ColumnCount = 2, RowCount = 3, AutoSize = true, BackColor = Color.Transparent };
            settingsPanel.Controls.Add(new Label { Text = "Min", Anchor = AnchorStyles.Left, Width = 60 }, 0, 0);
            settingsPanel.Controls.Add(minNumeric, 1, 0);
            settingsPanel.Controls.Add(new Label { Text = "Max", Anchor = AnchorStyles.Left, AutoSize=true }, 0, 1);
            settingsPanel.Controls.Add(maxNumeric, 1, 1);
            settingsPanel.Controls.Add(new Label { Text = "Decimals", Anchor = AnchorStyles.Left, AutoSize=true }, 0, 2);
            settingsPanel.Controls.Add(decNumeric, 1, 2);
            Menu_AppendCustomItem(menu, settingsPanel);
        }

        private void AddValueControlMenuItem(ToolStripDropDown menu, SliderState slider, bool isReadOnly)
        {
            // The integer toggle flips only this slider's flag and starts a new solve; it is
            // disabled while the tree is wired.
            var integerToggle = Menu_AppendItem(menu, "Integer Mode", (s, e) => { slider.UseIntegerValues = !slider.UseIntegerValues; ExpireSolution(true); }, true, slider.UseIntegerValues);
            integerToggle.Enabled = !isReadOnly; 
            Menu_AppendSeparator(menu);
            
            var label = new Label { Text = "Value", Margin = new Padding(5, 5, 0, 0), Width = 60 };
            // The control starts with wide bounds so that the Value assigned below is accepted
            // before the real Minimum and Maximum are applied.
            var valueNumericUpDown = new NumericUpDown { Width = 110, Height = 23, Minimum = -999999, Maximum = 999999 };

            // Uses the effective settings: the global values when they are enabled, otherwise the
            // slider's own.
            int decimalPlaces = UseGlobalValues ? GlobalDecimalPlaces : slider.DecimalPlaces;
            double min = UseGlobalValues ? GlobalMinValue : slider.MinValue;
            double max = UseGlobalValues ? GlobalMaxValue : slider.MaxValue;

            if (slider.UseIntegerValues) { 
                valueNumericUpDown.DecimalPlaces = 0; 
                valueNumericUpDown.Increment = 1; 
                valueNumericUpDown.Value = (decimal)Math.Round(slider.CurrentValue); 
            } else { 
                valueNumericUpDown.DecimalPlaces = decimalPlaces; 
                // The step is one unit in the last shown decimal, so 2 decimals gives a step of
                // about 0.01.
                valueNumericUpDown.Increment = (decimal)Math.Pow(0.1, decimalPlaces); 
                valueNumericUpDown.Value = (decimal)Math.Round(slider.CurrentValue, decimalPlaces); 
            }

            // Changing Minimum or Maximum pulls Value into the new range. No handler is attached
            // yet at this point, so this adjustment does not call SetSliderValue.
            valueNumericUpDown.Minimum = (decimal)min; 
            valueNumericUpDown.Maximum = (decimal)max;

            // Edits pass through SetSliderValue, which clamps the value and ignores it while the
            // slider is animating; a new solve then refreshes the output.
            valueNumericUpDown.ValueChanged += (s, e) => { 
                SetSliderValue(slider, (double)valueNumericUpDown.Value); 
                ExpireSolution(true); 
            };

            valueNumericUpDown.MouseWheel += (sender, e) => ((HandledMouseEventArgs)e).Handled = true;

            // A one-row grid pairing the label and the input, like CreateMenuRow but built here
            // inline.
            var valuePanel = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Height = 30, BackColor = Color.Transparent }; 
            valuePanel.Controls.Add(label, 0, 0); 
            valuePanel.Controls.Add(valueNumericUpDown, 1, 0); 
            Menu_AppendCustomItem(menu, valuePanel);
        }
        
        private void AddAnimationControlMenuItem(ToolStripDropDown menu, SliderState slider)
        {
            // The index decides below whether a start offset can be edited at all.
            int sliderIndex = Sliders.IndexOf(slider);
            bool isReadOnly = Params.Input[0].SourceCount > 0;
            bool durationEnabled = !isReadOnly && !UseGlobalValues;

            var durationLabel = new Label { Text = "Duration (s)", Margin = new Padding(5, 5, 0, 0), Width = 90, Anchor = AnchorStyles.Left, Enabled = durationEnabled };
            // The stored delay is clamped to the control's range of 0.1 to 100 s before display,
            // so an out-of-range delay does not reject the assignment.
            var durationNumeric = new NumericUpDown { Minimum = 0.1M, Maximum = 100.0M, DecimalPlaces = 1, Increment = 0.1M, Width = 80, Value = Math.Max(0.1M, Math.Min(100.0M, (decimal)(slider.AnimationDelay / 1000.0))), Enabled = durationEnabled };
            durationNumeric.ValueChanged += (s, e) => slider.AnimationDelay = Math.Max(100, (int)((double)durationNumeric.Value * 1000));
            durationNumeric.MouseWheel += (sender, e) => ((HandledMouseEventArgs)e).Handled = true;
            var durationPanel = new TableLayoutPanel { ColumnCount = 2, Height = 30, AutoSize = true, BackColor = Color.Transparent };
            durationPanel.Controls.Add(durationLabel, 0, 0);
            durationPanel.Controls.Add(durationNumeric, 1, 0);
            Menu_AppendCustomItem(menu, durationPanel);
            
            // An offset can only be edited in stagger mode and for sliders after the first. This
            // matches PlayStaggered, which uses 0 for index 0, and SolveInstance, which ignores
            // item 4 of branch 0.
            bool offsetEnabled = IsStaggerEnabled && sliderIndex > 0 && !isReadOnly;
            var offsetLabel = new Label { Text = "Start Offset (s)", Margin = new Padding(5, 5, 0, 0), Width = 90, Anchor = AnchorStyles.Left, Enabled = offsetEnabled };
            var offsetNumeric = new NumericUpDown { Minimum = 0, Maximum = 1000, DecimalPlaces = 2, Increment = 0.1M, Width = 80, Value = (decimal)slider.StartOffset, Enabled = offsetEnabled };
            // No new solve is needed here because StartOffset is read only when PlayStaggered
            // runs.
            offsetNumeric.ValueChanged += (s, e) => slider.StartOffset = (double)offsetNumeric.Value;
            offsetNumeric.MouseWheel += (sender, e) => ((HandledMouseEventArgs)e).Handled = true;
            var offsetPanel = new TableLayoutPanel { ColumnCount = 2, Height = 30, AutoSize = true, BackColor = Color.Transparent };
            offsetPanel.Controls.Add(offsetLabel, 0, 0);
            offsetPanel.Controls.Add(offsetNumeric, 1, 0);
            Menu_AppendCustomItem(menu, offsetPanel);

            Menu_AppendSeparator(menu);

            var animateImage = slider.IsAnimate ? Properties.Resources.pause : Properties.Resources.play;
            // Turning Animate on sets up the time window through StartOrResumeAnimation. Turning
            // it off leaves CurrentValue at the last interpolated value, so playing again resumes
            // from there.
            Menu_AppendItem(menu, "Animate", (s, e) => { slider.IsAnimate = !slider.IsAnimate; if (slider.IsAnimate) StartOrResumeAnimation(slider); ExpireSolution(true); }, animateImage, true, slider.IsAnimate);
            // Loop and Reverse only flip flags. Loop is checked when an interval ends, and Reverse
            // takes effect at the next StartOrResumeAnimation.
            Menu_AppendItem(menu, "Loop", (s, e) => { slider.IsLoop = !slider.IsLoop; }, Properties.Resources.loop, true, slider.IsLoop);
            Menu_AppendItem(menu, "Reverse", (s, e) => { slider.IsReverse = !slider.IsReverse; }, Properties.Resources.rev, true, slider.IsReverse);
        }


        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // One branch per slider, read in tree access; the input is optional, so the component
            // still solves when nothing is wired.
            pManager.AddNumberParameter("Config Tree", "Config Tree", "A Tree with one branch per slider. Items: [Min, Max, Decimals, Duration, StartOffset]", GH_ParamAccess.tree);
            pManager[0].Optional = true;
            pManager[0].MutableNickName = false;
        }
        /// <summary>
        /// Outputs one value per slider, in list order.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager) { pManager.AddNumberParameter("Values", "Values", "A list of current slider values", GH_ParamAccess.list); pManager[0].MutableNickName = false; }
        
        /// <summary>
        /// Runs in four stages, and their order matters: apply the tree, apply the globals, start
        /// any due scheduled sliders, then clamp, interpolate and round each slider for output.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Structure<GH_Number> configTree = new GH_Structure<GH_Number>();
            // When nothing is wired the call fails or the tree has no paths, so the current slider
            // settings are used unchanged.
            if (DA.GetDataTree(0, out configTree) && configTree.PathCount > 0)
            {
                // A branch count that differs from the slider count resizes the list to the branch
                // count.
                if (configTree.PathCount != SliderCount)
                {
                    _sliderCount = configTree.PathCount;
                    UpdateSliderList();
                    // The layout is expired at once, but the canvas refresh is posted with
                    // BeginInvoke instead of running inside the solve.
                    Attributes.ExpireLayout();
                    ((Control)Instances.ActiveCanvas).BeginInvoke(new Action(() => ((Control)Instances.ActiveCanvas).Refresh()));
                }

                for (int i = 0; i < configTree.PathCount; i++)
                {
                    if (i >= Sliders.Count) continue;
                    var branch = configTree.Branches[i];
                    // An empty or null branch leaves that slider's settings as they are.
                    if (branch == null || branch.Count == 0) continue;

                    var slider = Sliders[i];
                    // Each item is optional by position, so a branch with only two items sets just
                    // min and max.
                    if (branch.Count > 0 && branch[0] != null) slider.MinValue = branch[0].Value;
                    if (branch.Count > 1 && branch[1] != null) slider.MaxValue = branch[1].Value;
                    // Decimals are rounded from the number, so 2.6 gives 3.
                    if (branch.Count > 2 && branch[2] != null) slider.DecimalPlaces = (int)Math.Round(branch[2].Value);
                    // Seconds become milliseconds with a 100 ms floor, so 0.05 gives 50, which is
                    // raised to 100.
                    if (branch.Count > 3 && branch[3] != null) slider.AnimationDelay = Math.Max(100, (int)(branch[3].Value * 1000));
                    // The first branch's offset is ignored, because the first slider always starts
                    // at offset 0.
                    if (i > 0 && branch.Count > 4 && branch[4] != null) slider.StartOffset = branch[4].Value;
                }
            }

            // Runs after the tree stage, so global values override tree values too.
            if (UseGlobalValues)
            {
                foreach (var slider in Sliders)
                {
                    slider.MinValue = GlobalMinValue;
                    slider.MaxValue = GlobalMaxValue;
                    slider.DecimalPlaces = GlobalDecimalPlaces;
                }
            }


            var outputList = new List<double>();
            bool needsContinuousUpdate = false;

            foreach (var slider in Sliders)
            {
                // Promotes a pending staggered slider once its time has passed. This check runs
                // before the output loop, so the slider animates from this solve onward.
                if (slider.ScheduledStartTime.HasValue && !slider.IsAnimate && DateTime.UtcNow >= slider.ScheduledStartTime.Value)
                {
                    slider.IsAnimate = true;
                    StartOrResumeAnimation(slider);
                    slider.ScheduledStartTime = null;
                    needsContinuousUpdate = true;
                }
            }

            foreach (var slider in Sliders)
            {
                // Clamps before any use. With min 0 and max 10, 12 becomes 10; if min exceeds max,
                // the result is always min.
                slider.CurrentValue = Math.Max(slider.MinValue, Math.Min(slider.MaxValue, slider.CurrentValue));
                double outputValue = slider.CurrentValue;

                if (slider.IsAnimate)
                {
                    // The interpolated value is written back, so pausing keeps the reached
                    // position and a later resume starts from it.
                    outputValue = InterpolateAnimationValue(slider);
                    slider.CurrentValue = outputValue;
                    needsContinuousUpdate = true;
                }
                
                if (slider.UseIntegerValues)
                {
                    // Only the output is rounded, and CurrentValue keeps full precision.
                    // Math.Round uses round-half-to-even by default, so 2.5 gives 2.
                    outputValue = Math.Round(outputValue);
                }
                else
                {
                    outputValue = Math.Round(outputValue, slider.DecimalPlaces);
                }
                
                outputList.Add(outputValue);
            }

            // Pending scheduled starts also keep the loop going, since the solve that starts them
            // has to happen.
            if (needsContinuousUpdate || Sliders.Any(s => s.ScheduledStartTime.HasValue))
            {
                // Requests a new solve about 16 ms later. Nothing is scheduled when the component
                // is not in a document.
                OnPingDocument()?.ScheduleSolution(16, doc => ExpireSolution(false));
            }
            
            DA.SetDataList(0, outputList);
        }
        
        protected override string HelpDescription => "A component that provides multiple configurable sliders in a single, compact interface. It includes advanced animation controls for both simultaneous and sequential (staggered) animations." +
            "<BR><BR>" +
            "<b>Header Buttons:</b><BR>" +
            "The header contains four circular buttons for quick animation control:" +
            "<ul>" +
            "<li><b>Play/Pause:</b> Starts or stops the animation for all sliders. If paused, it will resume from the current state.</li>" +
            "<li><b>L (Loop):</b> Toggles looping for all sliders. When active, sliders will reset to their minimum value and start again upon completion. This button is disabled when Stagger mode is active.</li>" +
            "<li><b>R (Reset):</b> Resets all sliders to their minimum value and immediately stops any active animation.</li>" +
            "<li><b>S (Stagger):</b> Toggles staggered animation mode. When active, sliders start their animation sequentially based on their individual 'Start Offset' values.</li>" +
            "</ul>" +
            "<BR>" +
            "<b>Right-Click Menu (Header):</b><BR>" +
            "Right-clicking the component's main header area provides access to global settings:" +
            "<ul>" +
            "<li><b>Count:</b> Sets the number of sliders (from 1 to 20).</li>" +
            "<li><b>Width:</b> Adjusts the visual width of the component on the canvas.</li>" +
            "<li><b>Use Global Values:</b> A master toggle that enables or disables all global settings. When checked, the global values will override any individual slider settings.</li>" +
            "<li><b>Global Min/Max:</b> Sets a uniform minimum and maximum value for all sliders.</li>" +
            "<li><b>Global Decimals:</b> Sets a uniform number of decimal places for all sliders.</li>" +
            "<li><b>Global Duration (s):</b> Sets a uniform animation duration (in seconds) for all sliders.</li>" +
            "</ul>" +
            "<BR>" +
            "<b>Right-Click Menu (Slider Name):</b><BR>" +
            "Right-clicking on a specific slider's name (e.g., 'SL 01') opens a menu for its individual settings:" +
            "<ul>" +
            "<li><b>Value:</b> Allows for precise numerical input of the slider's current value.</li>" +
            "<li><b>Integer Mode:</b> Constrains the slider's output to whole numbers.</li>" +
            "<li><b>Min/Max/Decimals:</b> Sets the individual range and precision for that slider. These controls are disabled if 'Use Global Values' is active.</li>" +
            "<li><b>Duration (s):</b> Sets the time (in seconds) it takes for this slider to animate from min to max. This is disabled if 'Use Global Values' is active.</li>" +
            "<li><b>Start Offset (s):</b> Defines a delay (in seconds) for when this slider should start its animation, relative to the start of the first slider. This is only used when Stagger mode is enabled.</li>" +
            "</ul>" +
            "<BR>" +
            "<b>Inputs:</b><BR>" +
            "<ul>" +
            "<li><b>Config Tree (Tree, Number):</b> An optional input to configure the sliders parametrically. Provide a data tree where each branch corresponds to a slider. The items in each branch define its properties in the following order:" +
            "<ol><li>Minimum Value</li>" +
            "<li>Maximum Value</li>" +
            "<li>Decimal Places</li>" +
            "<li>Duration (in seconds)</li>" +
            "<li>Start Offset (in seconds) - <i>(Note: This value is ignored for the first branch.)</i></li></ol>" +
            "</li>" +
            "</ul>" +
            "<BR>" +
            "<b>Outputs:</b><BR>" +
            "<ul>" +
            "<li><b>Values (List, Number):</b> A list containing the current numerical value of each slider.</li>" +
            "</ul>";

        /// <summary>
        /// Clamps the value to the slider's range and rounds it in integer mode. It then stores the
        /// value only when the slider is not animating and the value differs by more than 1e-10, so
        /// an animated slider ignores typed values.
        /// </summary>
        public void SetSliderValue(SliderState slider, double value)
        {
            double clampedValue = Math.Max(slider.MinValue, Math.Min(slider.MaxValue, value));
            if (slider.UseIntegerValues) clampedValue = Math.Round(clampedValue);
            
            if (!slider.IsAnimate && Math.Abs(slider.CurrentValue - clampedValue) > 1e-10) 
            {
                slider.CurrentValue = clampedValue; 
            }
        }
        
        /// <summary>
        /// Sets the animation window from the current value to the end value for the current
        /// direction. A slider already at its end within 1e-9 is first moved back to its start. The
        /// time is scaled by the fraction still to go. For example, with a range of 0..10, a
        /// forward slider at 4 and a 2000 ms duration, the ratio is 0.6, giving 1200 ms. If the
        /// range is zero or negative, the method returns after setting the values but leaves the
        /// timestamps unchanged.
        /// </summary>
        public void StartOrResumeAnimation(SliderState slider)
        {
            bool atEnd = slider.IsReverse ? Math.Abs(slider.CurrentValue - slider.MinValue) < 1e-9 : Math.Abs(slider.CurrentValue - slider.MaxValue) < 1e-9;
            if (atEnd)
            {
                slider.CurrentValue = slider.IsReverse ? slider.MaxValue : slider.MinValue;
            }
            
            slider.AnimationValue0 = slider.CurrentValue;
            slider.AnimationValue1 = slider.IsReverse ? slider.MinValue : slider.MaxValue;
            
            double valueRange = slider.MaxValue - slider.MinValue;
            if (valueRange <= 0) return;

            int duration = UseGlobalValues ? GlobalAnimationDelay : slider.AnimationDelay;
            double progressRatio = slider.IsReverse 
                ? (slider.CurrentValue - slider.MinValue) / valueRange
                : (slider.MaxValue - slider.CurrentValue) / valueRange;
            int remainingTime = (int)(duration * progressRatio);

            slider.AnimationTime0 = DateTime.UtcNow;
            slider.AnimationTime1 = slider.AnimationTime0.AddMilliseconds(remainingTime);
        }

        /// <summary>
        /// Computes one master start time for all sliders, backdated by the first slider's
        /// progress, and offsets each later slider from it. For example, if the first slider is at
        /// 2.5 in a range of 0..10 going forward with a 2000 ms duration, its progress is 0.25, so
        /// the master time is now minus 500 ms. A slider with a 1 s offset then becomes due 500 ms
        /// from now.
        /// </summary>
        private void PlayStaggered()
        {
            if (!Sliders.Any()) return;
            RecordUndoEvent("Play Staggered Animation");
            
            var firstSlider = Sliders[0];
            int referenceDuration = UseGlobalValues ? GlobalAnimationDelay : firstSlider.AnimationDelay;
            
            // With a zero or negative range the progress stays 0, so the master time is now.
            double firstSliderProgress = 0.0;
            double valueRange = firstSlider.MaxValue - firstSlider.MinValue;
            if (valueRange > 0)
            {
                firstSliderProgress = firstSlider.IsReverse 
                    ? (firstSlider.MaxValue - firstSlider.CurrentValue) / valueRange
                    : (firstSlider.CurrentValue - firstSlider.MinValue) / valueRange;
            }
            double firstSliderElapsedMs = firstSliderProgress * referenceDuration;
            DateTime masterStartTime = DateTime.UtcNow.AddMilliseconds(-firstSliderElapsedMs);

            foreach (var slider in Sliders)
            {
                int sliderIndex = Sliders.IndexOf(slider);
                bool atEnd = slider.IsReverse ? Math.Abs(slider.CurrentValue - slider.MinValue) < 1e-9 : Math.Abs(slider.CurrentValue - slider.MaxValue) < 1e-9;

                // A non-looping slider already at its end is skipped and keeps its state, while a
                // looping one is rewound to its start before being scheduled.
                if (!slider.IsLoop && atEnd)
                {
                    continue;
                }

                if (slider.IsLoop && atEnd)
                {
                    slider.CurrentValue = slider.IsReverse ? slider.MaxValue : slider.MinValue;
                }

                double offset = (sliderIndex == 0) ? 0.0 : slider.StartOffset;
                DateTime scheduledStartTime = masterStartTime.AddSeconds(offset);

                // A slider whose time has already passed starts at once; otherwise it is marked as
                // not animating and waits for SolveInstance to start it.
                if (DateTime.UtcNow >= scheduledStartTime)
                {
                    slider.ScheduledStartTime = null;
                    slider.IsAnimate = true;
                    StartOrResumeAnimation(slider);
                }
                else
                {
                    slider.IsAnimate = false; 
                    slider.ScheduledStartTime = scheduledStartTime;
                }
            }
        }


        /// <summary>
        /// Pending scheduled starts count as animating, so a second press cancels them through
        /// PauseAll instead of starting more.
        /// </summary>
        public void ToggleAnimateAll()
        {
            RecordUndoEvent("Toggle Animate All");
            bool anyAnimating = Sliders.Any(s => s.IsAnimate || s.ScheduledStartTime.HasValue);
            if (anyAnimating)
            {
                PauseAll();
            }
            else
            {
                if (IsStaggerEnabled) { PlayStaggered(); }
                else
                {
                    foreach (var slider in Sliders)
                    {
                        // Sliders that are already animating keep their current window instead of
                        // being restarted.
                        if (!slider.IsAnimate) { slider.IsAnimate = true; StartOrResumeAnimation(slider); }
                    }
                }
            }
            ExpireSolution(true);
        }
        
        /// <summary>
        /// The stagger path hands off to PlayStaggered, which records its own undo entry.
        /// </summary>
        public void PlayAll() { if(IsStaggerEnabled) { PlayStaggered(); } else { RecordUndoEvent("Play All"); foreach (var slider in Sliders) { if (!slider.IsAnimate) { slider.IsAnimate = true; StartOrResumeAnimation(slider); } }; ExpireSolution(true); } }
        /// <summary>
        /// Stops every slider and clears pending starts, and CurrentValue stays where it is.
        /// </summary>
        public void PauseAll() { RecordUndoEvent("Pause All"); foreach (var slider in Sliders) { slider.IsAnimate = false; slider.ScheduledStartTime = null; }; ExpireSolution(true); }
        /// <summary>
        /// Stops every slider and moves it to its MinValue; the next solve then outputs the
        /// minimums.
        /// </summary>
        public void ResetAll() { RecordUndoEvent("Reset All Sliders"); foreach(var slider in Sliders) { slider.IsAnimate = false; slider.ScheduledStartTime = null; slider.CurrentValue = slider.MinValue; }; ExpireSolution(true); }

        /// <summary>
        /// Does nothing in stagger mode. Otherwise, if any slider loops, every slider's loop is
        /// turned off; if none do, every slider's loop is turned on. For example, three sliders
        /// with one looping all end up not looping.
        /// </summary>
        public void ToggleLoopAll()
        {
            if (IsStaggerEnabled) return;
            RecordUndoEvent("Toggle Loop All");
            bool anyLooping = Sliders.Any(s => s.IsLoop);
            bool newLoopState = !anyLooping;
            foreach (var slider in Sliders)
            {
                slider.IsLoop = newLoopState;
            }
            ((Control)Instances.ActiveCanvas).Refresh();
        }
        
        /// <summary>
        /// Interpolates linearly between AnimationValue0 and AnimationValue1 over the stored time
        /// window. For example, with a 1000 ms window, 250 ms elapsed and values 0 to 10, t is 0.25
        /// and the result is 2.5.
        /// </summary>
        private double InterpolateAnimationValue(SliderState slider)
        {
            if (!slider.IsAnimate) return slider.CurrentValue;
            
            DateTime now = DateTime.UtcNow;
            if (now >= slider.AnimationTime1)
            {
                // Past the end, a looping slider outside stagger mode calls
                // StartOrResumeAnimation. That call rewinds to the start only once CurrentValue
                // sits at the end within 1e-9, and this frame returns the new target. Every other
                // slider stops at its target.
                if (slider.IsLoop && !IsStaggerEnabled) 
                {
                    StartOrResumeAnimation(slider);
                    return slider.AnimationValue1;
                } 
                else 
                { 
                    slider.IsAnimate = false;
                    return slider.AnimationValue1;
                }
            }
            else if (slider.AnimationTime1 <= slider.AnimationTime0)
            {
                 // A zero-length or inverted window returns the target directly, which avoids
                 // dividing by zero below.
                 return slider.AnimationValue1;
            }

            // Ticks are converted to double so that t is a fraction rather than an integer
            // quotient.
            double duration = (slider.AnimationTime1 - slider.AnimationTime0).Ticks;
            double elapsed = (now - slider.AnimationTime0).Ticks;
            double t = elapsed / duration;
            return slider.AnimationValue0 + t * (slider.AnimationValue1 - slider.AnimationValue0);
        }

        /// <summary>
        /// Writes the count and global settings first, then each slider's fields under keys
        /// prefixed with "Slider_" and its index. Running state (IsAnimate, ScheduledStartTime and
        /// the animation window) is not written. The base data is written last.
        /// </summary>
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            writer.SetInt32("SliderCount", _sliderCount);
            if (UserDefinedWidth.HasValue) writer.SetSingle("UserDefinedWidth", UserDefinedWidth.Value);
            writer.SetBoolean("IsStaggerEnabled", IsStaggerEnabled);
            
            // Save Global Settings
            writer.SetBoolean("UseGlobalValues", UseGlobalValues);
            writer.SetInt32("GlobalAnimationDelay", GlobalAnimationDelay);
            writer.SetDouble("GlobalMinValue", GlobalMinValue);
            writer.SetDouble("GlobalMaxValue", GlobalMaxValue);
            writer.SetInt32("GlobalDecimalPlaces", GlobalDecimalPlaces);


            for (int i = 0; i < Sliders.Count; i++)
            {
                var slider = Sliders[i];
                string prefix = $"Slider_{i}_";
                writer.SetString(prefix + "NickName", slider.NickName);
                writer.SetDouble(prefix + "MinValue", slider.MinValue);
                writer.SetDouble(prefix + "MaxValue", slider.MaxValue);
                writer.SetDouble(prefix + "CurrentValue", slider.CurrentValue);
                writer.SetInt32(prefix + "DecimalPlaces", slider.DecimalPlaces);
                writer.SetBoolean(prefix + "UseIntegerValues", slider.UseIntegerValues);
                writer.SetBoolean(prefix + "IsLoop", slider.IsLoop);
                writer.SetBoolean(prefix + "IsReverse", slider.IsReverse);
                writer.SetInt32(prefix + "AnimationDelay", slider.AnimationDelay);
                writer.SetDouble(prefix + "StartOffset", slider.StartOffset);
            }
            return base.Write(writer);
        }
        /// <summary>
        /// Reads the count first so the list is resized before the per-slider keys are read, and a
        /// missing count gives 1. Each field is read into a variable preloaded with its current
        /// value, so a missing key keeps that value. Every slider is loaded stopped and with no
        /// pending start.
        /// </summary>
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            _sliderCount = 1;
            reader.TryGetInt32("SliderCount", ref _sliderCount);
            UpdateSliderList();
            
            float width = 0f;
            // A missing or non-positive width leaves UserDefinedWidth as it was.
            if (reader.TryGetSingle("UserDefinedWidth", ref width) && width > 0) UserDefinedWidth = width;
            bool temp = IsStaggerEnabled; if (reader.TryGetBoolean("IsStaggerEnabled", ref temp)) { IsStaggerEnabled = temp; }
            
            temp = UseGlobalValues; if (reader.TryGetBoolean("UseGlobalValues", ref temp)) { UseGlobalValues = temp; }
            
            int tempInt = GlobalAnimationDelay; if (reader.TryGetInt32("GlobalAnimationDelay", ref tempInt)) { GlobalAnimationDelay = tempInt; }
            double tempDouble = GlobalMinValue; if (reader.TryGetDouble("GlobalMinValue", ref tempDouble)) { GlobalMinValue = tempDouble; }
            tempDouble = GlobalMaxValue; if (reader.TryGetDouble("GlobalMaxValue", ref tempDouble)) { GlobalMaxValue = tempDouble; }
            tempInt = GlobalDecimalPlaces; if (reader.TryGetInt32("GlobalDecimalPlaces", ref tempInt)) { GlobalDecimalPlaces = tempInt; }


            for (int i = 0; i < Sliders.Count; i++)
            {
                var slider = Sliders[i];
                string prefix = $"Slider_{i}_";
                string tempString = slider.NickName; if (reader.TryGetString(prefix + "NickName", ref tempString)) slider.NickName = tempString;
                tempDouble = slider.MinValue; if (reader.TryGetDouble(prefix + "MinValue", ref tempDouble)) slider.MinValue = tempDouble;
                tempDouble = slider.MaxValue; if (reader.TryGetDouble(prefix + "MaxValue", ref tempDouble)) slider.MaxValue = tempDouble;
                tempDouble = slider.CurrentValue; if (reader.TryGetDouble(prefix + "CurrentValue", ref tempDouble)) slider.CurrentValue = tempDouble;
                tempInt = slider.DecimalPlaces; if (reader.TryGetInt32(prefix + "DecimalPlaces", ref tempInt)) slider.DecimalPlaces = tempInt;
                temp = slider.UseIntegerValues; if (reader.TryGetBoolean(prefix + "UseIntegerValues", ref temp)) slider.UseIntegerValues = temp;
                temp = slider.IsLoop; if (reader.TryGetBoolean(prefix + "IsLoop", ref temp)) slider.IsLoop = temp;
                temp = slider.IsReverse; if (reader.TryGetBoolean(prefix + "IsReverse", ref temp)) slider.IsReverse = temp;
                tempInt = slider.AnimationDelay; if (reader.TryGetInt32(prefix + "AnimationDelay", ref tempInt)) slider.AnimationDelay = tempInt;
                tempDouble = slider.StartOffset; if (reader.TryGetDouble(prefix + "StartOffset", ref tempDouble)) slider.StartOffset = tempDouble;
                // Animation is never restored from a file, so a loaded document shows static
                // values until play is pressed.
                slider.IsAnimate = false;
                slider.ScheduledStartTime = null;
            }
            return base.Read(reader);
        }

        /// <summary>
        /// Builds a two-column row with the label in column 0 and the control in column 1. The
        /// header menu uses it for its count, width and global rows.
        /// </summary>
        static internal TableLayoutPanel CreateMenuRow(Label label, Control control)
        {
            var panel = new TableLayoutPanel { ColumnCount = 2, Height = 30, AutoSize = true, BackColor = Color.Transparent, Width = 220 };
            panel.Controls.Add(label, 0, 0);
            panel.Controls.Add(control, 1, 0);
            return panel;
        }
    }
}
