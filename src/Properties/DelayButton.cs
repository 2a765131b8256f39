/*
 * Provides Grasshopper canvas attributes that draw a clickable button capsule on a component's
 * face, and a delay toggle component that flips its boolean output once a set number of seconds
 * has passed after a click. Pressing inside the button captures the mouse. Releasing inside it
 * calls the owner's StartTimer or Trigger, and releasing elsewhere does nothing. For the toggle,
 * Trigger records a UTC start time and expires the solution. SolveInstance then reschedules itself
 * every 10 ms until the delay has elapsed, flips the value and keeps the measured time for the
 * message. Render picks a palette from the owner's state on each redraw, and a double-click resets
 * it.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Special;
using System.Windows.Forms;
using Rhino.Geometry;
using Grasshopper.Kernel.Types;
using Grasshopper.GUI;
using GH_IO.Serialization;

namespace NorriNex
{
    /// <summary>
    /// Canvas attributes for DelayButtonComponent, which is used through StartTimer, ResetTimer,
    /// IsPulseActive, IsAnimating and NicknameVisible.
    /// </summary>
    public class DelayButtonComponentAttributes : Grasshopper.Kernel.Attributes.GH_ComponentAttributes
    {
        /// <summary>
        /// Set in Layout and read by Render and the mouse handlers, so hit tests use the rectangle
        /// from the most recent layout pass.
        /// </summary>
        private RectangleF _buttonBounds;
        /// <summary>
        /// True from a left press inside the button until the next mouse-up; it drives the pressed
        /// look and decides whether a mouse-up is handled here.
        /// </summary>
        private bool _mouseDown = false; 

        public DelayButtonComponentAttributes(Grasshopper.Kernel.GH_Component owner) : base(owner) { }
        
        /// <summary>
        /// Turns off tooltips for the whole component, button included.
        /// </summary>
        public override bool TooltipEnabled => false;

        protected override void Layout()
        {
            base.Layout();

            DelayButtonComponent delayButton = Owner as DelayButtonComponent;
            // Gives the component a fresh 1x1 bitmap as its icon, so the button capsule drawn on
            // the face is not layered over a full icon.
            delayButton.SetIconOverride(new Bitmap(1, 1));

            int buttonHeight = 22;
            float buttonWidth = 50;
            // The button is 50 wide, sits 3 px inside the right edge and is centred vertically.
            // For Bounds X=100, Y=200, W=80, H=40 it gives buttonX = 180-50-3 = 127 and buttonY =
            // 200+(40-22)/2 = 209.
            float buttonX = Bounds.Right - buttonWidth - 3;
            float buttonY = Bounds.Y + (Bounds.Height - buttonHeight) / 2;
            _buttonBounds = new RectangleF(buttonX, buttonY, buttonWidth, buttonHeight);
            
            // The bounds are truncated to whole pixels before the union. The union only grows them
            // if the 22 px button is taller than the body: with height 18, buttonY = Y-2, so the
            // result reaches 2 px further up and down.
            var originalBounds = new Rectangle((int)Bounds.X, (int)Bounds.Y, (int)Bounds.Width, (int)Bounds.Height);
            var unionBounds = RectangleF.Union(originalBounds, _buttonBounds);
            Bounds = unionBounds;

            // Runs after Bounds is final, so the grips sit on the enlarged edges. Only the first
            // input and first output are placed here.
            LayoutInputParams(Owner, Bounds);
            LayoutOutputParams(Owner, Bounds);
        }

        private void LayoutInputParams(IGH_Component owner, RectangleF bounds)
        {
            if (owner.Params.Input.Count == 0) return;
            var param = owner.Params.Input[0];
            // The pivot is at the middle of the left edge, and the 4x4 grip box lies just outside
            // it to the left.
            param.Attributes.Pivot = new PointF(bounds.Left, bounds.Y + (bounds.Height / 2));
            param.Attributes.Bounds = new RectangleF(param.Attributes.Pivot.X - 4, param.Attributes.Pivot.Y - 2, 4, 4);
        }

        private void LayoutOutputParams(IGH_Component owner, RectangleF headerBounds)
        {
            if (owner.Params.Output.Count == 0) return;
            var param = owner.Params.Output[0];
            // The output pivot is at the middle of the right edge, and the 4x4 grip box extends
            // outward to the right.
            param.Attributes.Pivot = new PointF(headerBounds.Right, headerBounds.Y + (headerBounds.Height / 2));
            param.Attributes.Bounds = new RectangleF(param.Attributes.Pivot.X, param.Attributes.Pivot.Y - 2, 4, 4);
        }

        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            // The base draws the component body first, so the button and nickname are painted over
            // it, and only on the Objects channel.
            base.Render(canvas, graphics, channel);
            if (channel == GH_CanvasChannel.Objects)
            {
                graphics.SmoothingMode = SmoothingMode.AntiAlias;

                var delayButton = (DelayButtonComponent)Owner;
                var buttonStyle = GH_Palette.Normal;
                bool isHovered = false;

                // Order of precedence: an active pulse wins over the animating state, which wins
                // over a held press. Any other state draws the Normal palette without hover.
                if (delayButton.IsPulseActive())
                {
                    isHovered = true; // Force hover style while the pulse is active
                    buttonStyle = GH_Palette.Transparent; 
                }
                else if (delayButton.IsAnimating())
                {
                    buttonStyle = GH_Palette.Pink; 
                }
                else if (_mouseDown)
                {
                    isHovered = true;
                    buttonStyle = GH_Palette.Transparent;
                }

                var buttonCapsule = GH_Capsule.CreateCapsule(_buttonBounds, buttonStyle);
                buttonCapsule.Render(graphics, false, Owner.Locked, isHovered);
                // The capsule is disposed straight after drawing because a new one is built on
                // every render.
                buttonCapsule.Dispose();

                // The nickname goes in a 20 px strip starting 18 px above the component, centred
                // across its width, and is drawn only when NicknameVisible is true.
                var nicknameBounds = new RectangleF(Bounds.X, Bounds.Y - 18, Bounds.Width, 20);
                var format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
                var component = Owner as DelayButtonComponent;
                if(component.NicknameVisible) graphics.DrawString(Owner.NickName, GH_FontServer.Standard, Brushes.Black, nicknameBounds, format);
            }
        }
        
        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // Only a left press inside the button is taken. Returning Capture keeps the following
            // move and up events coming to this object even outside its bounds.
            if (e.Button == MouseButtons.Left && _buttonBounds.Contains(e.CanvasLocation))
            {
                _mouseDown = true;
                sender.Refresh();
                return GH_ObjectResponse.Capture;
            }
            return base.RespondToMouseDown(sender, e);
        }

        public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (_mouseDown)
            {
                _mouseDown = false;
                
                // A release outside the button cancels the click, so moving off before letting go
                // does not start the timer.
                if (_buttonBounds.Contains(e.CanvasLocation))
                {
                    ((DelayButtonComponent)Owner).StartTimer();
                }
                
                sender.Refresh();
                return GH_ObjectResponse.Release;
            }
            return base.RespondToMouseUp(sender, e);
        }
        
        public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // While the button is held, each move redraws the canvas and the event goes no
            // further.
            if (_mouseDown)
            {
                sender.Refresh();
                return GH_ObjectResponse.Ignore; 
            }
            return base.RespondToMouseMove(sender, e);
        }
        
        public override GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
             ((DelayButtonComponent)Owner).ResetTimer();
             sender.Refresh();
             return GH_ObjectResponse.Handled;
        }
    }
    /// <summary>
    /// Rounded-rectangle fill and outline helpers built from four corner arcs.
    /// </summary>
    public static class GraphicsExtensions
        {
            public static void FillRoundedRectangle(this Graphics graphics, Brush brush, Rectangle bounds, int radius)
            {
                // A radius of zero or less draws a plain rectangle instead.
                if (radius <= 0)
                {
                    graphics.FillRectangle(brush, bounds);
                    return;
                }

                using (var path = new GraphicsPath())
                {
                    // Each arc has a 2*radius square and they run clockwise from the top-left
                    // corner. For bounds (0,0,100,40) and radius 5, the squares sit at (0,0),
                    // (90,0), (90,30) and (0,30), each 10x10. CloseAllFigures joins them with
                    // straight edges.
                    path.AddArc(bounds.X, bounds.Y, radius * 2, radius * 2, 180, 90);
                    path.AddArc(bounds.Right - (radius * 2), bounds.Y, radius * 2, radius * 2, 270, 90);
                    path.AddArc(bounds.Right - (radius * 2), bounds.Bottom - (radius * 2), radius * 2, radius * 2, 0, 90);
                    path.AddArc(bounds.X, bounds.Bottom - (radius * 2), radius * 2, radius * 2, 90, 90);
                    path.CloseAllFigures();
                    graphics.FillPath(brush, path);
                }
            }

            /// <summary>
            /// Strokes the same rounded outline with a pen instead of filling it.
            /// </summary>
            public static void DrawRoundedRectangle(this Graphics graphics, Pen pen, Rectangle bounds, int radius)
            {
                if (radius <= 0)
                {
                    graphics.DrawRectangle(pen, bounds);
                    return;
                }

                using (var path = new GraphicsPath())
                {
                    path.AddArc(bounds.X, bounds.Y, radius * 2, radius * 2, 180, 90);
                    path.AddArc(bounds.Right - (radius * 2), bounds.Y, radius * 2, radius * 2, 270, 90);
                    path.AddArc(bounds.Right - (radius * 2), bounds.Bottom - (radius * 2), radius * 2, radius * 2, 0, 90);
                    path.AddArc(bounds.X, bounds.Bottom - (radius * 2), radius * 2, radius * 2, 90, 90);
                    path.CloseAllFigures();
                    graphics.DrawPath(pen, path);
                }
            }

        }
    
    /// <summary>
    /// Boolean output that flips only after the input's number of seconds has passed since a click
    /// on its button. The button's state and the last elapsed time are shown as the component
    /// message.
    /// </summary>
    public class DelayToggleComponent : GH_Component
        {
            protected override System.Drawing.Bitmap Icon => NorriNex.Properties.Resources.tctrl;
            public bool NicknameVisible { get; set; } = true;

            /// <summary>
            /// The current output. ResetState sets it back to _isSwitched, and a completed
            /// countdown inverts it.
            /// </summary>
            private bool _value;
            /// <summary>
            /// True from Trigger until SolveInstance sees that the delay has passed, or until
            /// ResetState runs.
            /// </summary>
            private bool _isAnimating;
            private DateTime _startTime;
            /// <summary>
            /// Only refreshed from the input while idle, so changing the input mid-countdown does
            /// not change the running delay.
            /// </summary>
            private double _delaySeconds;
            /// <summary>
            /// Elapsed time measured when the value flipped. Zero means no countdown has finished
            /// since the last reset, and the message then shows "Ready".
            /// </summary>
            private double _finalElapsedMs;

            /// <summary>
            /// The resting value that ResetState restores. Flipping it makes the idle output true.
            /// </summary>
            private bool _isSwitched = false; 
            private bool _displayAsSeconds = false; 

            public DelayToggleComponent()
              : base("Delay Toggle", "DToggle", 
                     "Toggles state after a delay. Single-click to toggle, double-click to reset.",
                     "Wizard", "C | Controls")
            {
                // The same 2-second default as the input. ResetState then sets the output to
                // _isSwitched, which starts false.
                _delaySeconds = 2.0;
                ResetState();
            }

            public override GH_Exposure Exposure => GH_Exposure.tertiary;
            public override Guid ComponentGuid => new Guid("E0CEA021-E32A-4068-96EE-2806E53F14AF");
            /// <summary>
            /// Reports no processor time for the component.
            /// </summary>
            public override TimeSpan ProcessorTime => TimeSpan.Zero;
            public bool Value => _value;
            public bool IsAnimating => _isAnimating;
            public bool IsSwitched => _isSwitched;

            public override void CreateAttributes()
            {
                m_attributes = new DelayToggleComponentAttributes(this);
            }

            public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
            {
                base.AppendAdditionalMenuItems(menu);
                var label = NicknameVisible ? "Hide Nickname" : "Show Nickname";
                GH_DocumentObject.Menu_AppendItem(menu, label, ShowHideNickname, true, NicknameVisible);

                // The item text names the unit a click would switch to, while its check mark shows
                // whether seconds are being shown now. Expiring re-runs SolveInstance so the
                // message is rebuilt in the new unit.
                var timeUnitLabel = _displayAsSeconds ? "Milliseconds" : "Seconds";
                GH_DocumentObject.Menu_AppendItem(menu, timeUnitLabel, (s, e) => {
                    _displayAsSeconds = !_displayAsSeconds;
                    this.ExpireSolution(true);
                }, true, _displayAsSeconds);

                // Changing the resting value also cancels any countdown and sets the output to the
                // new resting value.
                GH_DocumentObject.Menu_AppendItem(menu, "Switch", Switch_Clicked, true, _isSwitched);
            }

            private void Switch_Clicked(object sender, EventArgs e)
            {
                _isSwitched = !_isSwitched;
                ResetState();
            }

            private void ShowHideNickname(object sender, EventArgs e)
            {
                NicknameVisible = !NicknameVisible;
                this.ExpireSolution(true);
            }

            protected override void RegisterInputParams(GH_InputParamManager pManager)
            {
                // This input is the delay in seconds, defaulting to 2.0. Its nickname is locked.
                pManager.AddNumberParameter("Toggle", "Toggle", "The timer duration in seconds", GH_ParamAccess.item, 2.0);
                pManager[0].MutableNickName = false;
            }

            protected override void RegisterOutputParams(GH_OutputParamManager pManager)
            {
                pManager.AddBooleanParameter("Pulse", "Pulse", "The current state of the toggle", GH_ParamAccess.item);
                pManager[0].MutableNickName = false;
            }

            public void Trigger()
            {
                // Clicks during a countdown are ignored, so the start time cannot be pushed back.
                if (_isAnimating) return;

                _isAnimating = true;
                _startTime = DateTime.UtcNow;
                this.ExpireSolution(true);
            }

            /// <summary>
            /// Cancels a countdown, clears the last elapsed time so the message returns to "Ready",
            /// and puts the output back to the resting value.
            /// </summary>
            public void ResetState()
            {
                _isAnimating = false;
                _finalElapsedMs = 0;
                
                _value = _isSwitched; 
                
                this.ExpireSolution(true);
            }

            protected override void SolveInstance(IGH_DataAccess DA)
            {
                if (!_isAnimating)
                {
                    // The delay is read only while idle; once Trigger has run, the value read at
                    // the last idle solve is used.
                    DA.GetData(0, ref _delaySeconds);
                }

                if (_isAnimating)
                {
                    DateTime currentTime = DateTime.UtcNow;
                    TimeSpan elapsedTime = currentTime - _startTime;

                    // With a 2.0 delay, the first solve at or after 2000 ms inverts the value and
                    // stores the actual elapsed time, which can be slightly over because polling
                    // is 10 ms apart.
                    if (elapsedTime.TotalSeconds >= _delaySeconds)
                    {
                        _isAnimating = false;
                        _value = !_value;
                        _finalElapsedMs = elapsedTime.TotalMilliseconds;
                    }
                    else
                    {
                        // Asks the document to expire this component again 10 ms from now, which
                        // polls the clock until the delay is reached. With no document nothing is
                        // scheduled, and the countdown waits for the next solution.
                        OnPingDocument()?.ScheduleSolution(10, doc => this.ExpireSolution(false));
                    }
                }

                if (_isAnimating)
                {
                    // Measures the time again for display. For 1234.6 ms this shows "1235ms", or
                    // "1.23s" in seconds mode.
                    var currentMs = (DateTime.UtcNow - _startTime).TotalMilliseconds;
                    Message = _displayAsSeconds
                        ? $"{Math.Round(currentMs / 1000.0, 2)}s"
                        : $"{Math.Round(currentMs)}ms";
                    
                }
                else if (_finalElapsedMs > 0)
                {
                    Message = _displayAsSeconds
                        ? $"{Math.Round(_finalElapsedMs / 1000.0, 2)}s"
                        : $"{Math.Round(_finalElapsedMs)}ms";
                }
                else
                {
                    Message = "Ready";
                }

                // The output keeps its old value during the countdown and changes only on the
                // solve that finishes it.
                DA.SetData(0, _value);
            }
            
            public override bool Write(GH_IO.Serialization.GH_IWriter writer)
            {
                // The running state and start time are not written, so a loaded component always
                // starts idle with the saved value.
                writer.SetBoolean("TogNicknameVisible", NicknameVisible);
                writer.SetBoolean("displayAsSeconds", _displayAsSeconds);
                writer.SetBoolean("isSwitched", _isSwitched);
                writer.SetBoolean("value", _value);
                return base.Write(writer);
            }

            public override bool Read(GH_IO.Serialization.GH_IReader reader)
            {
                // Files without this key show the nickname.
                if (reader.ItemExists("TogNicknameVisible"))
                {
                    NicknameVisible = reader.GetBoolean("TogNicknameVisible");
                }
                else
                {
                    NicknameVisible = true;
                }
                
                // TryGetBoolean leaves each field as it was when its key is missing.
                reader.TryGetBoolean("displayAsSeconds", ref _displayAsSeconds);
                reader.TryGetBoolean("isSwitched", ref _isSwitched);
                reader.TryGetBoolean("value", ref _value);
                return base.Read(reader);
            }
        }
 /// <summary>
 /// Canvas attributes for DelayToggleComponent, with the same button placement as the delay button
 /// above and a text capsule showing the current value.
 /// </summary>
 public class DelayToggleComponentAttributes : GH_ComponentAttributes
    {
        private RectangleF _buttonBounds;
        private bool _mouseDown = false;

        public DelayToggleComponentAttributes(GH_Component owner) : base(owner) { }

        public override bool TooltipEnabled => false;

        protected override void Layout()
        {
            base.Layout();

            DelayToggleComponent delayToggle = Owner as DelayToggleComponent;
            // Fresh 1x1 icon so the text capsule is not drawn over a full icon.
            delayToggle.SetIconOverride(new Bitmap(1, 1));

            int buttonHeight = 22;
            float buttonWidth = 50;
            // Same geometry as the delay button: a 50x22 button 3 px inside the right edge,
            // centred vertically, with the bounds widened by a union if needed.
            float buttonX = Bounds.Right - buttonWidth - 3;
            float buttonY = Bounds.Y + (Bounds.Height - buttonHeight) / 2;
            _buttonBounds = new RectangleF(buttonX, buttonY, buttonWidth, buttonHeight);

            var originalBounds = new Rectangle((int)Bounds.X, (int)Bounds.Y, (int)Bounds.Width, (int)Bounds.Height);
            var unionBounds = RectangleF.Union(originalBounds, _buttonBounds);
            Bounds = unionBounds;

            // Grips are placed after the bounds grow, on the first input and first output only.
            LayoutInputParams(Owner, Bounds);
            LayoutOutputParams(Owner, Bounds);
        }

        private void LayoutInputParams(IGH_Component owner, RectangleF bounds)
        {
            if (owner.Params.Input.Count == 0) return;
            var param = owner.Params.Input[0];
            // Input grip box lies just left of the middle of the left edge.
            param.Attributes.Pivot = new PointF(bounds.Left, bounds.Y + (bounds.Height / 2));
            param.Attributes.Bounds = new RectangleF(param.Attributes.Pivot.X - 4, param.Attributes.Pivot.Y - 2, 4, 4);
        }

        private void LayoutOutputParams(IGH_Component owner, RectangleF headerBounds)
        {
            if (owner.Params.Output.Count == 0) return;
            var param = owner.Params.Output[0];
            // Output grip box lies just right of the middle of the right edge.
            param.Attributes.Pivot = new PointF(headerBounds.Right, headerBounds.Y + (headerBounds.Height / 2));
            param.Attributes.Bounds = new RectangleF(param.Attributes.Pivot.X, param.Attributes.Pivot.Y - 2, 4, 4);
        }

        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            base.Render(canvas, graphics, channel);
            if (channel == GH_CanvasChannel.Objects)
            {
                graphics.SmoothingMode = SmoothingMode.AntiAlias;

                var delayToggle = (DelayToggleComponent)Owner;
                bool isToggled = delayToggle.Value;
                // The label shows the current output, not the value a running countdown will
                // switch to.
                string buttonText = isToggled ? "True" : "False";
                
                GH_Palette buttonStyle;
                // A countdown or a held press uses the Locked palette. Otherwise a true value uses
                // Warning and a false value uses Normal.
                if (delayToggle.IsAnimating)
                {
                    buttonStyle = GH_Palette.Locked; 
                }
                else if (_mouseDown)
                {
                    buttonStyle = GH_Palette.Locked; 
                }
                else if (isToggled)
                {
                    buttonStyle = GH_Palette.Warning; 
                }
                else
                {
                    buttonStyle = GH_Palette.Normal;
                }

                using (var buttonCapsule = GH_Capsule.CreateTextCapsule(_buttonBounds, _buttonBounds, buttonStyle, buttonText, 1, 0))
                {
                    // The hover look is forced only for a held press, so it is not added while a
                    // countdown runs.
                    bool forceHover = _mouseDown && !delayToggle.IsAnimating;
                    buttonCapsule.Render(graphics, false, Owner.Locked, forceHover);
                }
                
                var nicknameBounds = new RectangleF(Bounds.X, Bounds.Y - 18, Bounds.Width, 20);
                var format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
                var component = Owner as DelayToggleComponent;
                if(component.NicknameVisible) graphics.DrawString(Owner.NickName, GH_FontServer.Standard, Brushes.Black, nicknameBounds, format);
            }
        }

        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // Only a left press inside the button captures the mouse. Other presses go to the base
            // behaviour, such as dragging the component.
            if (e.Button == MouseButtons.Left && _buttonBounds.Contains(e.CanvasLocation))
            {
                _mouseDown = true;
                sender.Refresh();
                return GH_ObjectResponse.Capture;
            }
            return base.RespondToMouseDown(sender, e);
        }

        public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (_mouseDown)
            {
                _mouseDown = false;
                // A release inside the button starts the countdown. A release outside only clears
                // the pressed look.
                if (_buttonBounds.Contains(e.CanvasLocation))
                {
                     ((DelayToggleComponent)Owner).Trigger();
                }
                sender.Refresh();
                return GH_ObjectResponse.Release;
            }
            return base.RespondToMouseUp(sender, e);
        }

        /// <summary>
        /// A double-click anywhere on the component cancels a countdown and restores the resting
        /// value.
        /// </summary>
        public override GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            ((DelayToggleComponent)Owner).ResetState();
            sender.Refresh();
            return GH_ObjectResponse.Handled;
        }
    }
}
