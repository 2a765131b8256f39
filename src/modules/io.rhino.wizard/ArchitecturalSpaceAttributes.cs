using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;

using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;

namespace NorriNex
{
    ///
    /// Attributes class for the Architectural Space component.
    /// Provides a resizable rectangle with labels, pins (doors/openings), selection/deletion menus,
    /// interactive placement modes, editing handles, and a small in-place text editor.
    ///
    /// This class exposes several state-driven behaviors:
    /// - Idle: normal browsing
    /// - AwaitingHingePoint / AwaitingOpeningPoint / AwaitingOpeningConfirm: pick creation points on edges
    /// - AwaitingOrientationChoice: choose hinge placement orientation for new door pins
    /// - RepositioningDoor / RepositioningOpening: move existing pins along edges
    ///
    public class ArchitecturalSpaceAttributes : ProportionalResizableAttributes<ArchitecturalSpaceComponent>
    {
        #region Fields & Constants

        // Placement / interaction state used by the attributes class
        private PlacementMode _placementMode = PlacementMode.Idle; // Current UI mode (idle/awaiting/repositioning)
        private RectangleF _boundsOnMouseDown;                     // Bounds at mouse–down (used to detect geometry changes for canvas-driven move/resize)
        private TextBox _inputBox;                                 // Inline single-line text editor shown when editing the rectangle label
        private GH_Canvas _canvas;                                 // Canvas reference while inline editor is active

        // Pin objects used while user is interacting with a placement flow
        private Door _temporaryDoor;             // New door pin being created or a temporary sibling used while repositioning
        private Door _repositioningDoor;         // The real door instance being moved or having its direction changed
        private Opening _temporaryOpening;       // New opening pin being created or a temporary sibling used while repositioning
        private Opening _repositioningOpening;   // The real opening instance being moved

        // UI coordinates used for temporary rendering of hinge selection
        private PointF _hingePoint;                // Canvas-space hinge location (used for drawing temporary door lines)
        private PointF _currentMouseLocation;      // Latest canvas-space mouse location (used by the temporary rendering code)
        private PointF _resizeStartPoint;          // Starting point for shift-resize interactions
        private EdgeLocation _previousEdgeDuringReposition; // Last edge observed while repositioning to avoid unnecessary updates

        // These bounds are the center fields for the trio of interactive buttons.
        private RectangleF _doorButtonBounds;
        private RectangleF _openingButtonBounds;
        private RectangleF _removeButtonBounds;

        // Toggles for whether buttons are hovered/pressed
        private bool _removeButtonHovered;
        private bool _removeButtonPressed;
        private bool _doorButtonHovered;
        private bool _openingButtonHovered;
        private bool _doorButtonPressed;
        private bool _openingButtonPressed;

        // Invisible hit area for label so the inline editor activates (large midpoint clickable)
        private RectangleF _labelClickArea;

        // Selection container: holds references (Door / Opening) that are currently selected
        private List<object> _selectedItems = new List<object>();

        // Corner handling visuals and state
        private const float HandleDisplayZoomThreshold = 0.9f; // Minimum canvas zoom at which corner handles are visible
        private const float CornerHandleRadius = 3f;           // Visual radius of the corner handles
        private const float HandleOffset = 10f;                // Distance from the rectangle corner where handles sit (when radius==0)
        private const float SnapThreshold = 8f;                // Canvas distance to snap a corner to radius==0

        // Corner-radius resize state
        private bool _isResizing = false;   // True while shift-drag resizing a door/opening width
        private float _originalDoorWidth = 0f; // Width at start of shift-resize
        private int _draggingCornerIndex = -1; // -1 => none; 0=TL,1=TR,2=BR,3=BL

        // Track disposed state to avoid ObjectDisposedException during canvas redraws
        private bool _isDisposed;

        #endregion
        #region Constructor

        public ArchitecturalSpaceAttributes(ArchitecturalSpaceComponent owner) : base(owner)
        {
            Bounds = new RectangleF(0, 0, 150, 150);
        }

        #endregion
        #region Utility - Geometry & Paths

        ///
        /// Create a GraphicsPath for a rounded rectangle using four corner radii.
        /// The radii order maps 0->Top-Left, 1->Top-Right, 2->Bottom-Right, 3->Bottom-Left
        /// and are clamped to the rectangle size to avoid overlapping corners.
        ///
        /// Rectangle coordinates (canvas space)
        /// Array of 4 corner radii (float[4])
        /// GraphicsPath representing the rounded rectangle
        private GraphicsPath CreateRoundedRectanglePath(RectangleF bounds, float[] radii)
        {
            GraphicsPath path = new GraphicsPath();
            // Clamp radius values so corners don't overlap
            float maxRadius = Math.Min(bounds.Width, bounds.Height) / 2;
            float[] clampedRadii = radii.Select(rad => Math.Max(0, Math.Min(rad, maxRadius))).ToArray();

            // Quick exit: if all radii are zero produce a plain rectangle to avoid arc calculations
            if (clampedRadii.All(rad => rad <= 0))
            {
                path.AddRectangle(bounds);
                return path;
            }

            // Diameters for each corner (used for AddArc)
            float dTL = clampedRadii[0] * 2;
            float dTR = clampedRadii[1] * 2;
            float dBR = clampedRadii[2] * 2;
            float dBL = clampedRadii[3] * 2;

            path.StartFigure();
            // Top
            if (dTL > 0) path.AddArc(bounds.Left, bounds.Top, dTL, dTL, 180, 90);
            path.AddLine(bounds.Left + clampedRadii[0], bounds.Top, bounds.Right - clampedRadii[1], bounds.Top);

            // Right
            if (dTR > 0) path.AddArc(bounds.Right - dTR, bounds.Top, dTR, dTR, 270, 90);
            path.AddLine(bounds.Right, bounds.Top + clampedRadii[1], bounds.Right, bounds.Bottom - clampedRadii[2]);

            // Bottom
            if (dBR > 0) path.AddArc(bounds.Right - dBR, bounds.Bottom - dBR, dBR, dBR, 0, 90);
            path.AddLine(bounds.Right - clampedRadii[2], bounds.Bottom, bounds.Left + clampedRadii[3], bounds.Bottom);

            // Left
            if (dBL > 0) path.AddArc(bounds.Left, bounds.Bottom - dBL, dBL, dBL, 90, 90);
            path.AddLine(bounds.Left, bounds.Bottom - clampedRadii[3], bounds.Left, bounds.Top + clampedRadii[0]);

            path.CloseFigure();
            return path;
        }

        ///
        /// Create rounded rectangle path supporting both chamfered and filleted corners.
        ///
        private GraphicsPath CreateRoundedRectanglePath(RectangleF bounds, float[] radii, CornerStyle[] styles)
        {
            GraphicsPath path = new GraphicsPath();

            // Clamp radius values so corners don't overlap
            float maxRadius = Math.Min(bounds.Width, bounds.Height) / 2;
            float[] r = radii.Select(rad => Math.Max(0, Math.Min(rad, maxRadius))).ToArray();

            // Quick exit: if all radii are zero produce a plain rectangle
            if (r.All(rad => rad <= 0.000001))
            {
                path.AddRectangle(bounds);
                return path;
            }

            // Corner points
            PointF[] c = new PointF[]
            {
                new PointF(bounds.Left, bounds.Top),      // TL
                new PointF(bounds.Right, bounds.Top),     // TR
                new PointF(bounds.Right, bounds.Bottom),  // BR
                new PointF(bounds.Left, bounds.Bottom)    // BL
            };

            // Tangent points (one on each adjacent edge)
            PointF[] p1 = new PointF[]
            {
                new PointF(c[0].X + r[0], c[0].Y), // TL top-adjacent
                new PointF(c[1].X, c[1].Y + r[1]), // TR right-adjacent
                new PointF(c[2].X - r[2], c[2].Y), // BR bottom-adjacent
                new PointF(c[3].X, c[3].Y - r[3])  // BL left-adjacent
            };

            PointF[] p2 = new PointF[]
            {
                new PointF(c[1].X - r[1], c[1].Y), // TL next (top)
                new PointF(c[2].X, c[2].Y - r[2]), // TR next (right)
                new PointF(c[3].X + r[3], c[3].Y), // BR next (bottom)
                new PointF(c[0].X, c[0].Y + r[0])  // BL next (left)
            };

            path.StartFigure();
            path.AddLine(p1[0], p2[0]);

            // Top-right edge
            if (r[1] > 0.000001)
            {
                if (styles[1] == CornerStyle.Fillet)
                    path.AddArc(c[1].X - 2 * r[1], c[1].Y, 2 * r[1], 2 * r[1], 270, 90);
                else
                    path.AddLine(p2[0], p1[1]);
            }
            path.AddLine(p1[1], p2[1]); // Right edge

            // Bottom-right
            if (r[2] > 0.000001)
            {
                if (styles[2] == CornerStyle.Fillet)
                    path.AddArc(c[2].X - 2 * r[2], c[2].Y - 2 * r[2], 2 * r[2], 2 * r[2], 0, 90);
                else
                    path.AddLine(p2[1], p1[2]);
            }
            path.AddLine(p1[2], p2[2]); // Bottom edge

            // Bottom-left
            if (r[3] > 0.000001)
            {
                if (styles[3] == CornerStyle.Fillet)
                    path.AddArc(c[3].X, c[3].Y - 2 * r[3], 2 * r[3], 2 * r[3], 90, 90);
                else
                    path.AddLine(p2[2], p1[3]);
            }
            path.AddLine(p1[3], p2[3]); // Left edge

            // Top-left
            if (r[0] > 0.000001)
            {
                if (styles[0] == CornerStyle.Fillet)
                    path.AddArc(c[0].X, c[0].Y, 2 * r[0], 2 * r[0], 180, 90);
                else
                    path.AddLine(p2[3], p1[0]);
            }

            path.CloseFigure();
            return path;
        }

        ///
        /// Compute the four canvas-space handle points for the rounded rectangle corners.
        /// Each returned point lies at the corner moved inward along the diagonal toward
        /// the center, by the corner radius (or by the handle offset when the radius is zero).
        ///
        private PointF[] GetHandlePoints()
        {
            RectangleF bounds = Grasshopper.Kernel.GH_Convert.ToRectangle(Bounds);
            PointF center = new PointF(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2);

            float maxRadius = Math.Min(bounds.Width, bounds.Height) / 2;
            PointF[] corners = new PointF[]
            {
                new PointF(bounds.Left, bounds.Top), new PointF(bounds.Right, bounds.Top),
                new PointF(bounds.Right, bounds.Bottom), new PointF(bounds.Left, bounds.Bottom)
            };

            PointF[] points = new PointF[4];
            float offset = (Owner.BorderThickness / 2.0f) + HandleOffset;

            for (int i = 0; i < 4; i++)
            {
                float r = Math.Max(0, Math.Min(Owner.CornerRadii[i], maxRadius));
                float dx = center.X - corners[i].X;
                float dy = center.Y - corners[i].Y;
                float length = (float)Math.Sqrt(dx * dx + dy * dy);

                if (length < 0.000001) { points[i] = corners[i]; continue; }

                float normX = dx / length;
                float normY = dy / length;
                float handleDistance = r < 0.000001 ? offset : r;
                points[i] = new PointF(corners[i].X + normX * handleDistance,
                                       corners[i].Y + normY * handleDistance);
            }
            return points;
        }
        #endregion

        #region Dispose

        ///
        /// Disposable implementation allowing the attributes to guarantee native handles
        /// (the inline textbox) are freed when the component is destroyed.
        ///    
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_isDisposed) return;

            if (disposing)
            {
                // Ensure interactive handlers are removed and objects freed.
                EndPlacementInteraction();
                _inputBox?.Dispose();
            }

            _isDisposed = true;
        }
        #endregion

        #region Properties & Overridden Interface Implementation

        /// <ItemAdded>
        /// Disable the default input/output parameter tooltips.
        /// </ItemAdded>
        public override bool TooltipEnabled => false;

        /// <ItemAdded>
        /// Provide a minimum size so the rectangle cannot be resized below a usable threshold.
        /// </ItemAdded>
        protected override Size MinimumSize => new Size(20, 20);

        /// <ItemAdded>
        /// Padding used by the proportional resizable base to determine draggable grip regions.
        /// </ItemAdded>
        protected override Padding SizingBorders => new Padding(6);

        /// <ItemAdded>
        /// This component has no grips used by the generic Grasshopper connection UI.
        /// The flags are overridden to false because connections are represented internally
        /// by pins (doors/openings) rather than Grasshopper parameter pins.
        /// </ItemAdded>
        public override bool HasInputGrip => false;

        public override bool HasOutputGrip => false;

        /// <ItemAdded>
        /// Centralize Selected setter so we can cancel placements and clear placement state when
        /// the attributes object is deselected (prevents lurking tools after selection changes).
        /// </ItemAdded>
        public override bool Selected
        {
            get { return base.Selected; }
            set
            {
                // If we're being deselected while a placement tool is active, cancel the tool
                if (base.Selected && !value && _placementMode != PlacementMode.Idle)
                {
                    CancelPlacement();
                }

                base.Selected = value;
            }
        }

        /// <ItemAdded>
        /// Clear the multi-selection list of doors/openings.
        /// </ItemAdded>
        public void ClearAllSelections()
        {
            _selectedItems.Clear();
        }
        #endregion

        /// <ItemAdded>
        /// Mouse-down entry point. Responsible for:
        /// - corner-handle hit detection (begin corner-radius drag)
        /// - button hit detection (door/opening/remove)
        /// - canceling placement via right-click
        /// - starting placement via a canvas left-click when AwaitingHingePoint
        /// - single-click selection toggling
        /// - begin repositioning existing pins on left-click inside bounds
        /// </ItemAdded>
        #region Mouse/Keyboard & Canvas Interaction Handlers

        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // First check if clicking on a corner handle
            int handleIndex;
            if (IsMouseOverHandle(sender, e, out handleIndex))
            {
                if (e.Button == MouseButtons.Left)
                {
                    _draggingCornerIndex = handleIndex;
                    Owner.RecordUndoEvent("Set Corner Radius");
                    sender.CanvasPostPaintObjects += Canvas_PostPaintObjects_Radius;
                    return GH_ObjectResponse.Capture;
                }
                else if (e.Button == MouseButtons.Right)
                {
                    return GH_ObjectResponse.Handled;
                }
            }

            _boundsOnMouseDown = Bounds;

            // Check button clicks (if visible)
            if (Owner.showButtons && e.Button == MouseButtons.Left)
            {
                if (_doorButtonBounds.Contains(e.CanvasLocation))
                {
                    _doorButtonPressed = true;
                    Owner.OnDisplayExpired(true);
                    return GH_ObjectResponse.Handled;
                }
                if (_openingButtonBounds.Contains(e.CanvasLocation))
                {
                    _openingButtonPressed = true;
                    Owner.OnDisplayExpired(true);
                    return GH_ObjectResponse.Handled;
                }
                if (_selectedItems.Count > 0 && _removeButtonBounds.Contains(e.CanvasLocation))
                {
                    _removeButtonPressed = true;
                    Owner.OnDisplayExpired(true);
                    return GH_ObjectResponse.Handled;
                }
            }

            // While in a placement tool, allow right-click to cancel
            if (_placementMode != PlacementMode.Idle)
            {
                if (e.Button == MouseButtons.Right)
                {
                    CancelPlacement();
                    return GH_ObjectResponse.Handled;
                }

                if (e.Button == MouseButtons.Left)
                {
                    // Awaiting hinge selection (pin-to-edge line creation)
                    if (_placementMode == PlacementMode.AwaitingHingePoint && Bounds.Contains(e.CanvasLocation))
                    {
                        _hingePoint = e.CanvasLocation;
                        _currentMouseLocation = e.CanvasLocation;
                        _temporaryDoor = new Door();

                        // Determine nearest edge and write relative position into the temporary door pin
                        float relativePos;
                        _temporaryDoor.Edge = GetClosestEdge(e.CanvasLocation, out relativePos);
                        _temporaryDoor.RelativePosition = relativePos;
                        _hingePoint = GetHingePoint(_temporaryDoor);
                        _placementMode = PlacementMode.AwaitingOrientationChoice;

                        _canvas = sender;
                        _canvas.MouseMove += Canvas_MouseMove;
                        // Allow a click to confirm orientation
                        _canvas.MouseDown += Canvas_ConfirmMouseDown;
                        sender.Refresh();
                        return GH_ObjectResponse.Handled;
                    }
                    // Awaiting opening selection
                    else if (_placementMode == PlacementMode.AwaitingOpeningPoint && Bounds.Contains(e.CanvasLocation))
                    {
                        _currentMouseLocation = e.CanvasLocation;
                        _temporaryOpening = new Opening();

                        float relativePos;
                        _temporaryOpening.Edge = GetClosestEdge(e.CanvasLocation, out relativePos);
                        _temporaryOpening.RelativePosition = relativePos;

                        _placementMode = PlacementMode.AwaitingOpeningConfirm;
                        _canvas = sender;
                        _canvas.MouseMove += Canvas_MouseMove;
                        _canvas.MouseDown += Canvas_ConfirmMouseDown;
                        sender.Refresh();
                        return GH_ObjectResponse.Handled;
                    }
                }
            }

            // Selection & repositioning logic: left-click over a door/opening selects or begins repositioning
            if (_placementMode == PlacementMode.Idle && e.Button == MouseButtons.Left)
            {
                bool ctrlDown = (Control.ModifierKeys & Keys.Control) == Keys.Control;
                bool altDown = (Control.ModifierKeys & Keys.Alt) == Keys.Alt;

                object hitItem = null;
                var doorInteraction = GetDoorInteractionAtPoint(e.CanvasLocation);
                if (doorInteraction.Door != null) hitItem = doorInteraction.Door;
                else hitItem = GetOpeningAtPoint(e.CanvasLocation);

                // Selection is only accessible when clicking directly on a pin (door or opening).
                if (hitItem != null)
                {
                    if (altDown)
                    {
                        // Alt-click toggles multi-selection
                        if (_selectedItems.Contains(hitItem)) _selectedItems.Remove(hitItem);
                        else _selectedItems.Add(hitItem);

                        // Show buttons if not already visible
                        if (!Owner.showButtons)
                        {
                            Owner.RecordUndoEvent("Show Interactive Buttons");
                            Owner.showButtons = true;
                        }

                        Owner.OnDisplayExpired(true);
                        return GH_ObjectResponse.Handled;
                    }

                    // Begin repositioning by clicking on a door
                    if (hitItem is Door door)
                    {
                        if (ctrlDown) BeginChangingDoorDirection(sender, door, e.CanvasLocation);
                        else BeginRepositioningDoor(sender, door, e.CanvasLocation);
                        return GH_ObjectResponse.Handled;
                    }
                    else if (hitItem is Opening opening)
                    {
                        BeginRepositioningOpening(sender, opening, e.CanvasLocation);
                        return GH_ObjectResponse.Handled;
                    }
                }
                // Clicking inside the space but not on any pin clears the multi-selection unless Alt is held.
                else if (Bounds.Contains(e.CanvasLocation))
                {
                    if (!altDown && _selectedItems.Count > 0)
                    {
                        _selectedItems.Clear();
                        Owner.OnDisplayExpired(true);
                    }
                    // intentionally do not toggle Owner.Selected here; let the default handler manage that
                }
                // Let the base handle the mouse down (canvas selection/drag of component)
            }

            return base.RespondToMouseDown(sender, e);
        }

        public override GH_ObjectResponse RespondToMouseMove(GH_Canvas
                                                                 sender, GH_CanvasMouseEvent e)
        {
            if (_draggingCornerIndex != -1)
            {
                RectangleF bounds = Grasshopper.Kernel.GH_Convert.ToRectangle(Bounds);
                PointF[] corners = new PointF[]
                {
            new PointF(bounds.Left, bounds.Top), new PointF(bounds.Right, bounds.Top),
            new PointF(bounds.Right, bounds.Bottom), new PointF(bounds.Left, bounds.Bottom)
                };

                // Calculate distance in canvas space
                PointF corner = corners[_draggingCornerIndex];
                float distance = (float)Math.Sqrt(Math.Pow(e.CanvasLocation.X - corner.X, 2) +
                                                    Math.Pow(e.CanvasLocation.Y - corner.Y, 2));

                // Snap to 0 if within threshold
                float newRadius = distance;
                if (newRadius < SnapThreshold) { newRadius = 0; }

                // Clamp max radius to half the smallest dimension
                float maxRadius = Math.Min(bounds.Width, bounds.Height) / 2;
                newRadius = Math.Max(0, Math.Min(newRadius, maxRadius));

                bool mirror = (Control.ModifierKeys & Keys.Shift) == Keys.Shift;
                if (mirror)
                {
                    for (int i = 0; i < 4; i++) { Owner.CornerRadii[i] = newRadius; }
                }
                else
                {
                    Owner.CornerRadii[_draggingCornerIndex] = newRadius;
                }

                Owner.ExpireSolution(true);
                return GH_ObjectResponse.Handled;
            }

            if (Owner.showButtons)
            {
                bool newDoorHover = _doorButtonBounds.Contains(e.CanvasLocation);
                bool newOpeningHover = _openingButtonBounds.Contains(e.CanvasLocation);
                bool newRemoveHover = _selectedItems.Count > 0 && _removeButtonBounds.Contains(e.CanvasLocation);

                if (newDoorHover != _doorButtonHovered || newOpeningHover != _openingButtonHovered ||
                    newRemoveHover != _removeButtonHovered)
                {
                    _doorButtonHovered = newDoorHover;
                    _openingButtonHovered = newOpeningHover;
                    _removeButtonHovered = newRemoveHover;
                    Owner.OnDisplayExpired(true);
                    return GH_ObjectResponse.Handled;
                }
            }
            else
            {
                if (_doorButtonHovered || _openingButtonHovered || _removeButtonHovered)
                {
                    _doorButtonHovered = false;
                    _openingButtonHovered = false;
                    _removeButtonHovered = false;
                    Owner.OnDisplayExpired(true);
                    return GH_ObjectResponse.Handled;
                }
            }

            return base.RespondToMouseMove(sender, e);
        }

        public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (_draggingCornerIndex != -1)
            {
                sender.CanvasPostPaintObjects -= Canvas_PostPaintObjects_Radius;
                _draggingCornerIndex = -1;

                Owner.ExpireSolution(true);
                Owner.TriggerStateChangeNotification();
                return GH_ObjectResponse.Release;
            }

            if (e.Button == MouseButtons.Left)
            {
                if (Owner.showButtons)
                {
                    if (_doorButtonPressed)
                    {
                        _doorButtonPressed = false;
                        if (_doorButtonBounds.Contains(e.CanvasLocation)) BeginPlacingDoor();
                        Owner.OnDisplayExpired(true);
                        return GH_ObjectResponse.Handled;
                    }
                    if (_openingButtonPressed)
                    {
                        _openingButtonPressed = false;
                        if (_openingButtonBounds.Contains(e.CanvasLocation)) BeginPlacingOpening();
                        Owner.OnDisplayExpired(true);
                        return GH_ObjectResponse.Handled;
                    }
                    if (_removeButtonPressed)
                    {
                        _removeButtonPressed = false;
                        if (_selectedItems.Count > 0 && _removeButtonBounds.Contains(e.CanvasLocation))
                        {
                            DeleteSelectedItems();
                        }
                        Owner.OnDisplayExpired(true);
                        return GH_ObjectResponse.Handled;
                    }
                }

                // If bounds changed, this is a move/resize that should be undoable.
                if (Bounds != _boundsOnMouseDown)
                {
                    Owner.RecordUndoEvent("Move or Resize Space");
                    Owner.TriggerStateChangeNotification();
                }
            }

            return base.RespondToMouseUp(sender, e);
        }

        ///
        /// Hit detection for corner handles: test the canvas distance between the mouse and each handle point.
        ///
        private bool IsMouseOverHandle(GH_Canvas sender, GH_CanvasMouseEvent e, out int handleIndex)
        {
            handleIndex = -1;

            // Only show/interact with handles if enabled and zoomed in
            if (!Owner.ShowCornerHandles ||
                sender.Viewport.Zoom <= HandleDisplayZoomThreshold ||
                _placementMode != PlacementMode.Idle)
            {
                return false;
            }

            PointF[] handles = GetHandlePoints();
            for (int i = 0; i < handles.Length; i++)
            {
                float distance = (float)Math.Sqrt(
                    Math.Pow(e.CanvasLocation.X - handles[i].X, 2) +
                    Math.Pow(e.CanvasLocation.Y - handles[i].Y, 2)
                );

                if (distance < 5f)
                {
                    handleIndex = i;
                    return true;
                }
            }

            return false;

        }

        #endregion

        #region Rendering

        ///
        /// Rendering pipeline: draws the rounded rectangle, fills, background images, hatching,
        /// borders, pin openings, pin primitives (previews),
        /// buttons, label, handles and selection overlays.
        ///
        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            if (channel != GH_CanvasChannel.Objects)
            {
                base.Render(canvas, graphics, channel);
                return;
            }

            graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

            // 1. Calculate rectangle bounds
            var bounds = Grasshopper.Kernel.GH_Convert.ToRectangle(Bounds);

            using (var path = CreateRoundedRectanglePath(bounds, Owner.CornerRadii, Owner.CornerStyles))
            {
                // 2. Draw base fill and borders
                using (var fillBrush = new SolidBrush(Owner.FillColor))
                    graphics.FillPath(fillBrush, path);

                // Draw background image if present and an image style is set
                var backgroundImage = Owner.GetBackgroundImage();
                if (backgroundImage != null && Owner.ImageStyle != SpaceImageStyle.None)
                {
                    using (var imageAttributes = new System.Drawing.Imaging.ImageAttributes())
                    {
                        var colorMatrix = new System.Drawing.Imaging.ColorMatrix();
                        colorMatrix.Matrix33 = 1.0f - (Owner.ImageTransparency / 255.0f);
                        imageAttributes.SetColorMatrix(colorMatrix, System.Drawing.Imaging.ColorMatrixFlag.Default, System.Drawing.Imaging.ColorAdjustType.Bitmap);
                        var oldClip = graphics.Clip;
                        graphics.SetClip(path, System.Drawing.Drawing2D.CombineMode.Intersect);
                        try
                        {
                            switch (Owner.ImageStyle)
                            {
                                case SpaceImageStyle.Stretch:
                                    graphics.DrawImage(backgroundImage, new Rectangle((int)bounds.X, (int)bounds.Y, (int)bounds.Width, (int)bounds.Height), 0, 0, backgroundImage.Width, backgroundImage.Height, GraphicsUnit.Pixel, imageAttributes);
                                    break;
                                case SpaceImageStyle.Tile:
                                    float scaledWidth = backgroundImage.Width * Owner.ImageScale;
                                    float scaledHeight = backgroundImage.Height * Owner.ImageScale;
                                    if (scaledWidth > 1 && scaledHeight > 1)
                                    {
                                        for (float y = bounds.Top; y < bounds.Bottom; y += scaledHeight)
                                        {
                                            for (float x = bounds.Left; x < bounds.Right; x += scaledWidth)
                                            {
                                                var destRect = new Rectangle((int)x, (int)y, (int)scaledWidth + 1, (int)scaledHeight + 1);
                                                graphics.DrawImage(backgroundImage, destRect, 0, 0, backgroundImage.Width, backgroundImage.Height, GraphicsUnit.Pixel, imageAttributes);
                                            }
                                        }
                                    }
                                    break;
                                case SpaceImageStyle.Center:
                                    float imgWidth = backgroundImage.Width * Owner.ImageScale;
                                    float imgHeight = backgroundImage.Height * Owner.ImageScale;
                                    var destRectC = new Rectangle((int)(bounds.X + (bounds.Width - imgWidth) / 2f), (int)(bounds.Y + (bounds.Height - imgHeight) / 2f), (int)imgWidth, (int)imgHeight);
                                    graphics.DrawImage(backgroundImage, destRectC, 0, 0, backgroundImage.Width, backgroundImage.Height, GraphicsUnit.Pixel, imageAttributes);
                                    break;
                            }
                        }
                        finally { graphics.Clip = oldClip; }
                    }
                }
                if (Owner.HatchStyle != SpaceHatchStyle.None)
                {
                    DrawVectorHatch(graphics, path, Owner.HatchStyle, Owner.HatchScale);
                }
                using (var pen = new Pen(Color.Black, (float)Owner.BorderThickness))
                    graphics.DrawPath(pen, path);
            }

            // 3. Draw door and opening cut-outs along the edges
            RenderDoorOpenings(graphics, bounds);

            // Selection highlight drawn subtly
            if (Selected)
            {
                RectangleF selectionBounds = bounds;
                selectionBounds.Inflate(Owner.BorderThickness / 2, Owner.BorderThickness / 2);
                using (Pen selPen = new Pen(Color.FromArgb(150, 0, 120, 215), 1.5f))
                {
                    graphics.DrawRectangle(selPen, selectionBounds.X, selectionBounds.Y, selectionBounds.Width, selectionBounds.Height);
                }
            }

            foreach (var door in Owner.Doors)
            {
                // Skip rendering the original door while it's being repositioned (show only the preview)
                if (_placementMode == PlacementMode.RepositioningDoor && door == _repositioningDoor)
                {
                    continue;
                }
                RenderDoor(graphics, door, false);
            }
            if (_temporaryDoor != null) RenderDoor(graphics, _temporaryDoor, true);

            // Render preview opening if in preview modes
            if (_temporaryOpening != null)
            {
                RenderTemporaryOpening(graphics, bounds);
            }

            if (_placementMode != PlacementMode.Idle)
                RenderChoiceUI(graphics);

            // Draw Corner Handles
            // Handles are visible when:
            // - they are enabled on the component (Owner.ShowCornerHandles)
            // - the user has zoomed in beyond the configured threshold
            // - the control is not in a placement mode (we don't want to interfere with pin interactions)
            if (Owner.ShowCornerHandles && canvas.Viewport.Zoom > HandleDisplayZoomThreshold && _placementMode == PlacementMode.Idle)
            {
                PointF[] handlePoints = GetHandlePoints();
                using (SolidBrush brush = new SolidBrush(Color.FromArgb(200, 0, 120, 215)))
                using (Pen pen = new Pen(Color.White, 0.5f))
                {
                    foreach (PointF pt in handlePoints)
                    {
                        graphics.FillEllipse(brush, pt.X - CornerHandleRadius, pt.Y - CornerHandleRadius, CornerHandleRadius * 2, CornerHandleRadius * 2);
                        graphics.DrawEllipse(pen, pt.X - CornerHandleRadius, pt.Y - CornerHandleRadius, CornerHandleRadius * 2, CornerHandleRadius * 2);
                    }
                }
            }

            // Render interactive buttons if visible
            if (Owner.showButtons)
            {
                RenderInteractiveButtons(graphics);
            }
            else
            {
                // If input box not visible show label with click-area
                if (_inputBox == null)
                {
                    using (var b = new SolidBrush(Color.DarkOliveGreen))
                    using (var s = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
                        graphics.DrawString(Owner.LabelText, GH_FontServer.StandardBold, b, _labelClickArea, s);
                }
            }

            // Render selection overlays for multi-selection items
            RenderSelectionHighlights(graphics);
        }

        ///
        /// Render visual indicator while the user drags a corner to change its radius:
        /// connects the canvas corner coordinate to the drawn handle with a dashed line.
        ///
        private void Canvas_PostPaintObjects_Radius(GH_Canvas sender)
        {
            if (_draggingCornerIndex == -1) return;
            RectangleF bounds = Grasshopper.Kernel.GH_Convert.ToRectangle(Bounds);
            PointF[] corners = new PointF[]
            {
        new PointF(bounds.Left, bounds.Top), new PointF(bounds.Right, bounds.Top),
        new PointF(bounds.Right, bounds.Bottom), new PointF(bounds.Left, bounds.Bottom)
            };
            PointF[] handles = GetHandlePoints();

            PointF corner = corners[_draggingCornerIndex];
            PointF handle = handles[_draggingCornerIndex];

            using (Pen pen = new Pen(Color.FromArgb(150, 0, 120, 215), 1.0f))
            {
                pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
                sender.Graphics.DrawLine(pen, corner, handle);
            }
        }

        #endregion

        #region Context Menu

        // Extends base component context menus enabling multi-selection of doors and openings with checkboxes and delete buttons.
        public void AppendSelectionAndDeletionMenuItems(ToolStripDropDown menu)
        {
            // Doors submenu
            var doorsMenu = new ToolStripMenuItem("Doors");
            if (Owner.Doors.Any())
            {
                foreach (var (door, index) in Owner.Doors.Select((value, index) => (value, index)))
                {
                    // Row panel: checkbox on the left, red X button on the right
                    var row = new TableLayoutPanel
                    {
                        ColumnCount = 2,
                        RowCount = 1,
                        AutoSize = true,
                        AutoSizeMode = AutoSizeMode.GrowAndShrink,
                        Margin = new Padding(0),
                        Padding = new Padding(0)
                    };
                    row.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));   // checkbox column
                    row.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 26)); // button column

                    var checkBox = new CheckBox
                    {
                        Text = $"Door {index + 1}",
                        Checked = _selectedItems.Contains(door),
                        AutoSize = true,
                        Margin = new Padding(8, 2, 4, 2)
                    };

                    // Red X button in the right-hand cell
                    var deleteBtn = CreateRoundDeleteButton();
                    // No Anchor: the column style (SizeType.Absolute 26) controls the delete
                    // button's position; dropping the anchor avoids the TableLayoutPanel
                    // resetting the control back to (0,0) as the panel auto-sizes its columns.

                    row.Controls.Add(checkBox, 0, 0);
                    row.Controls.Add(deleteBtn, 1, 0);

                    var menuItemHost = new ToolStripControlHost(row);

                    checkBox.CheckedChanged += (s, ev) =>
                    {
                        if (checkBox.Checked)
                        {
                            if (!_selectedItems.Contains(door)) _selectedItems.Add(door);
                        }
                        else
                        {
                            _selectedItems.Remove(door);
                        }
                        Owner.OnDisplayExpired(true);
                    };

                    // X button: delete silently, no confirmation dialog
                    deleteBtn.Click += (s, ev) =>
                    {
                        Owner.RecordUndoEvent("Delete Door");
                        Owner.Doors.Remove(door);
                        _selectedItems.Remove(door);
                        doorsMenu.DropDownItems.Remove(menuItemHost);
                        menuItemHost.Dispose();
                        if (!doorsMenu.HasDropDownItems)
                        {
                            doorsMenu.Enabled = false;
                        }
                        Owner.ExpireSolution(true);
                        Owner.TriggerStateChangeNotification();
                    };

                    doorsMenu.DropDownItems.Add(menuItemHost);
                }
            }
            else
            {
                doorsMenu.Enabled = false;
            }

            menu.Items.Add(doorsMenu);

            // Openings submenu
            var openingsMenu = new ToolStripMenuItem("Openings");
            if (Owner.Openings.Any())
            {
                foreach (var (opening, index) in Owner.Openings.Select((value, index) => (value, index)))
                {
                    // Row panel: checkbox on the left, red X button on the right
                    var row = new TableLayoutPanel
                    {
                        ColumnCount = 2,
                        RowCount = 1,
                        AutoSize = true,
                        AutoSizeMode = AutoSizeMode.GrowAndShrink,
                        Margin = new Padding(0),
                        Padding = new Padding(0)
                    };
                    row.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
                    row.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 26));

                    var checkBox = new CheckBox
                    {
                        Text = $"Opening {index + 1}",
                        Checked = _selectedItems.Contains(opening),
                        AutoSize = true,
                        Margin = new Padding(8, 2, 4, 2)
                    };

                    var deleteBtn = CreateRoundDeleteButton();

                    row.Controls.Add(checkBox, 0, 0);
                    row.Controls.Add(deleteBtn, 1, 0);

                    var menuItemHost = new ToolStripControlHost(row);

                    checkBox.CheckedChanged += (s, ev) =>
                    {
                        if (checkBox.Checked)
                        {
                            if (!_selectedItems.Contains(opening)) _selectedItems.Add(opening);
                        }
                        else
                        {
                            _selectedItems.Remove(opening);
                        }
                        Owner.OnDisplayExpired(true);
                    };

                    deleteBtn.Click += (s, ev) =>
                    {
                        Owner.RecordUndoEvent("Delete Opening");
                        Owner.Openings.Remove(opening);
                        _selectedItems.Remove(opening);
                        openingsMenu.DropDownItems.Remove(menuItemHost);
                        menuItemHost.Dispose();
                        if (!openingsMenu.HasDropDownItems)
                        {
                            openingsMenu.Enabled = false;
                        }
                        Owner.ExpireSolution(true);
                        Owner.TriggerStateChangeNotification();
                    };

                    openingsMenu.DropDownItems.Add(menuItemHost);
                }
            }
            else
            {
                openingsMenu.Enabled = false;
            }

            menu.Items.Add(openingsMenu);
        }

        #endregion

        protected override void Layout()
        {
            base.Layout();

            // Center the label click area in the middle of the rectangle.
            float w = Bounds.Width * 0.75f, h = 20;
            _labelClickArea = new RectangleF(Bounds.X + (Bounds.Width - w) / 2, Bounds.Y + (Bounds.Height - h) / 2, w, h);

            float buttonDiameter = HandleOffset * 2;
            float buttonSpacing = 2;
            float totalWidth = buttonDiameter * 3 + buttonSpacing * 2;
            float centerX = Bounds.X + Bounds.Width / 2;
            float centerY = Bounds.Y + Bounds.Height / 2;
            float startX = centerX - totalWidth / 2;
            float startY = centerY - buttonDiameter / 2;

            _doorButtonBounds = new RectangleF(startX, startY, buttonDiameter, buttonDiameter);
            _openingButtonBounds = new RectangleF(startX + buttonDiameter + buttonSpacing, startY, buttonDiameter, buttonDiameter);
            _removeButtonBounds = new RectangleF(startX + (buttonDiameter + 2) * 2, startY, buttonDiameter, buttonDiameter);

            _doorButtonBounds.Inflate(-2, -2);
            _openingButtonBounds.Inflate(-2, -2);
            _removeButtonBounds.Inflate(-2, -2);
        }

        #region Interactive Placement Methods

        ///
        /// Cancel other placements: when a new placement tool opens, cancel the placements of all other space components in the document,
        /// preventing a scenario where multiple components have invisible "Awaiting" placement hooks awaiting mouseclicks.
        ///
        private void CancelOtherPlacements()
        {
            var doc = Owner.OnPingDocument();
            if (doc == null) return;

            foreach (var obj in doc.Objects)
            {
                if (obj is ArchitecturalSpaceComponent comp && comp != Owner)
                {
                    if (comp.Attributes is ArchitecturalSpaceAttributes attrib)
                    {
                        attrib.CancelPlacement();
                    }
                }
            }
        }

        ///
        /// Set corner style change
        ///
        private void SetCornerStyle(int cornerIndex, CornerStyle newStyle)
        {
            if (Owner.CornerStyles[cornerIndex] != newStyle)
            {
                Owner.RecordUndoEvent("Set Corner Style");
                Owner.CornerStyles[cornerIndex] = newStyle;
                Owner.ExpireSolution(true);
                Owner.TriggerStateChangeNotification();
            }
        }

        // Begin placement: reset state and switch to AwaitingHingePoint so the next canvas click starts a pin placement preview.
        public void BeginPlacingDoor()
        {
            CancelOtherPlacements();
            _placementMode = PlacementMode.AwaitingHingePoint;
            Grasshopper.Instances.DocumentEditor.Cursor = Cursors.Cross;
        }

        public void BeginPlacingOpening()
        {
            CancelOtherPlacements();
            _placementMode = PlacementMode.AwaitingOpeningPoint;
            Grasshopper.Instances.DocumentEditor.Cursor = Cursors.Cross;
        }

        ///
        /// Cancel placement: (Used by buttons, clicks outside, or component selection changes).
        ///
        private void CancelPlacement()
        {
            EndPlacementInteraction();
            _placementMode = PlacementMode.Idle;
            _temporaryDoor = null;
            _repositioningDoor = null;
            _temporaryOpening = null;
            _repositioningOpening = null;
            _isResizing = false;
            Grasshopper.Instances.DocumentEditor.Cursor = Cursors.Default;
            Owner.OnDisplayExpired(true);
        }

        private void EndPlacementInteraction()
        {
            if (_canvas != null)
            {
                _canvas.MouseMove -= Canvas_MouseMove;
                _canvas.MouseDown -= Canvas_ConfirmMouseDown;
                _canvas = null;
            }
        }

        #endregion

        #region Selection Methods

        ///
        /// Delete currently selected doors and openings.
        ///
        private void DeleteSelectedItems()
        {
            if (_selectedItems.Count == 0) return;

            Owner.RecordUndoEvent("Delete Selected Items");

            // Copy to avoid modifying collection while iterating
            var toRemove = new List<object>(_selectedItems);
            foreach (var item in toRemove)
            {
                if (item is Door d) Owner.Doors.Remove(d);
                else if (item is Opening o) Owner.Openings.Remove(o);
            }
            _selectedItems.Clear();
            Owner.ExpireSolution(true);
            Owner.TriggerStateChangeNotification();
        }

        #endregion

        #region Repositioning Methods

        ///
        /// Detect clicks on doors: returns door and whether the click hit the hinge.
        ///
        private (Door Door, bool IsHingeHit) GetDoorInteractionAtPoint(PointF point)
        {
            foreach (var door in Owner.Doors)
            {
                var hingePoint = GetHingePoint(door);
                var openingRectangle = GetDoorOpeningRectangle(door, Bounds);

                var distToHinge = (float)Math.Sqrt(Math.Pow(point.X - hingePoint.X, 2) + Math.Pow(point.Y - hingePoint.Y, 2));
                if (distToHinge <= 8)
                {
                    return (door, true);
                }

                if (openingRectangle.Contains(point))
                {
                    return (door, false);
                }
            }
            return (null, false);
        }

        #endregion

        #region Keyboard Handlers

        ///
        /// Key-down handling:
        /// - Escape cancels placement
        /// - Delete removes selected pins
        ///
        public override GH_ObjectResponse RespondToKeyDown(GH_Canvas sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape && _placementMode != PlacementMode.Idle)
            {
                CancelPlacement();
                return GH_ObjectResponse.Handled;
            }
            else if (e.KeyCode == Keys.Delete && _selectedItems.Count > 0)
            {
                DeleteSelectedItems();
                return GH_ObjectResponse.Handled;
            }
            return base.RespondToKeyDown(sender, e);
        }

        ///
        /// Start repositioning sequence: create temporary pin instance for live preview (hinge and orientation preserved) and await final confirm.
        ///
        private void BeginRepositioningDoor(GH_Canvas sender, Door door, PointF clickPoint)
        {
            _canvas = sender;
            _repositioningDoor = door;
            _temporaryDoor = new Door
            {
                RelativePosition = door.RelativePosition,
                Edge = door.Edge,
                Width = door.Width,
                IsOpenInward = door.IsOpenInward,
                IsRightHand = door.IsRightHand,
                VectorX = door.VectorX,
                VectorY = door.VectorY
            };

            _previousEdgeDuringReposition = _temporaryDoor.Edge;
            _hingePoint = GetHingePoint(_temporaryDoor);
            _currentMouseLocation = clickPoint;
            _placementMode = PlacementMode.RepositioningDoor;

            _canvas.MouseMove += Canvas_MouseMove;
            _canvas.MouseDown += Canvas_ConfirmMouseDown;
            sender.Refresh();
        }

        ///
        /// Hit-test opening: returns opening under point (if any).
        ///
        private Opening GetOpeningAtPoint(PointF point)
        {
            foreach (var opening in Owner.Openings)
            {
                var rect = GetOpeningRectangle(opening, Bounds);
                if (rect.Contains(point))
                {
                    return opening;
                }
            }
            return null;
        }

        ///
        /// Start repositioning an opening.
        ///
        private void BeginRepositioningOpening(GH_Canvas sender, Opening opening, PointF clickPoint)
        {
            _canvas = sender;
            _repositioningOpening = opening;
            _temporaryOpening = new Opening
            {
                RelativePosition = opening.RelativePosition,
                Edge = opening.Edge,
                Width = opening.Width
            };
            _currentMouseLocation = clickPoint;
            _placementMode = PlacementMode.RepositioningOpening;

            _canvas.MouseMove += Canvas_MouseMove;
            _canvas.MouseDown += Canvas_ConfirmMouseDown;
            sender.Refresh();
        }

        ///
        /// Begin changing a door's direction (orientation) without changing its position.
        /// Preview anchored to the existing door's position with its current hinge.
        ///
        private void BeginChangingDoorDirection(GH_Canvas sender, Door door, PointF clickPoint)
        {
            _canvas = sender;
            _repositioningDoor = door;
            _temporaryDoor = new Door
            {
                RelativePosition = door.RelativePosition,
                Edge = door.Edge,
                Width = door.Width,
                IsOpenInward = door.IsOpenInward,
                IsRightHand = door.IsRightHand,
                VectorX = door.VectorX,
                VectorY = door.VectorY
            };
            _hingePoint = GetHingePoint(_temporaryDoor);
            _currentMouseLocation = clickPoint;
            _placementMode = PlacementMode.AwaitingOrientationChoice;

            _canvas.MouseMove += Canvas_MouseMove;
            _canvas.MouseDown += Canvas_ConfirmMouseDown;
            sender.Refresh();
        }

        #endregion

        #region Temporary Rendering Helpers

        ///
        /// Mouse-move: update temporary UI state (preview position or orientation) as the user interacts.
        ///
        private void Canvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (_canvas?.Viewport == null) return;

            PointF mouseLocation = _canvas.Viewport.UnprojectPoint(e.Location);
            _currentMouseLocation = mouseLocation;

            bool isShiftDown = (Control.ModifierKeys & Keys.Shift) == Keys.Shift;
            bool isCtrlDown = (Control.ModifierKeys & Keys.Control) == Keys.Control;

            if (_placementMode == PlacementMode.RepositioningDoor)
            {
                if (isShiftDown && !_isResizing)
                {
                    _isResizing = true;
                    _originalDoorWidth = _temporaryDoor.Width;
                    _resizeStartPoint = mouseLocation;
                }
                else if (!isShiftDown && _isResizing)
                {
                    _isResizing = false;
                }

                if (_isResizing)
                {
                    UpdateDoorResize(mouseLocation);
                }
                else if (isCtrlDown)
                {
                    UpdateTemporaryDoorOrientation(mouseLocation);
                }
                else
                {
                    UpdateRepositioningDoor(mouseLocation);
                }
            }
            else if (_placementMode == PlacementMode.RepositioningOpening)
            {
                if (isShiftDown && !_isResizing)
                {
                    _isResizing = true;
                    _originalDoorWidth = _temporaryOpening.Width;
                    _resizeStartPoint = mouseLocation;
                }
                else if (!isShiftDown && _isResizing)
                {
                    _isResizing = false;
                }

                if (_isResizing)
                {
                    UpdateOpeningResize(mouseLocation);
                }
                else
                {
                    UpdateRepositioningOpening(mouseLocation);
                }
            }
            else if (_placementMode == PlacementMode.AwaitingOpeningConfirm)
            {
                UpdateTemporaryOpeningPosition(mouseLocation);
            }
            else if (_placementMode == PlacementMode.AwaitingOrientationChoice)
            {
                UpdateTemporaryDoorOrientation(mouseLocation);
            }

            _canvas.Refresh();
        }

        private void UpdateRepositioningDoor(PointF mouseLocation)
        {
            if (_temporaryDoor == null || !Bounds.Contains(mouseLocation)) return;
            EdgeLocation edge;
            float relativePos;

            edge = GetClosestEdge(mouseLocation, out relativePos);

            if (edge != _previousEdgeDuringReposition)
            {
                _temporaryDoor.Edge = edge;
                UpdateTemporaryDoorOrientation(mouseLocation);
                _previousEdgeDuringReposition = edge;
            }

            _temporaryDoor.RelativePosition = relativePos;
            _hingePoint = GetHingePoint(_temporaryDoor);
        }

        ///
        /// Update preview while opening placement: only while the mouse is inside the bounds.
        ///
        private void UpdateTemporaryOpeningPosition(PointF mouseLocation)
        {
            if (_temporaryOpening == null || !Bounds.Contains(mouseLocation)) return;
            float relativePos;
            _temporaryOpening.Edge = GetClosestEdge(mouseLocation, out relativePos);
            _temporaryOpening.RelativePosition = relativePos;
            _hingePoint = GetOpeningCenter(_temporaryOpening, Bounds);
        }

        ///
        /// Resize door width by dragging, anchored to the hinge and clamped to a range.
        ///
        private void UpdateDoorResize(PointF mouseLocation)
        {
            if (_temporaryDoor == null) return;

            float deltaX = mouseLocation.X - _resizeStartPoint.X;
            float deltaY = mouseLocation.Y - _resizeStartPoint.Y;

            // Use the dominant drag direction
            float drag = Math.Abs(deltaX) > Math.Abs(deltaY) ? deltaX : deltaY;

            float newWidth = Math.Max(HandleOffset, Math.Min(200f, _originalDoorWidth + drag));
            _temporaryDoor.Width = newWidth;

            // Hinge location stays the same
            _hingePoint = GetHingePoint(_temporaryDoor);
        }

        ///
        /// Resize opening width by dragging, clamped to a range.
        ///
        private void UpdateOpeningResize(PointF mouseLocation)
        {
            if (_temporaryOpening == null) return;

            float deltaX = mouseLocation.X - _resizeStartPoint.X;
            float deltaY = mouseLocation.Y - _resizeStartPoint.Y;

            float drag = Math.Abs(deltaX) > Math.Abs(deltaY) ? deltaX : deltaY;
            // Set minimum width to component's border thickness
            float openingMinWidth = Owner.BorderThickness;
            float newWidth = Math.Max(openingMinWidth, Math.Min(200f, _originalDoorWidth + drag));
            _temporaryOpening.Width = newWidth;
        }

        ///
        /// Mouse-click during temporary modes:
        /// - confirm placement on left-click
        /// - cancel on right-click
        ///
        private void Canvas_ConfirmMouseDown(object sender, MouseEventArgs e)
        {
            if (_placementMode == PlacementMode.AwaitingOrientationChoice)
            {
                if (e.Button == MouseButtons.Left)
                {
                    if (_repositioningDoor != null) FinalizeDirectionChange(); else FinalizeDoor();
                }
                else if (e.Button == MouseButtons.Right) CancelPlacement();
            }
            else if (_placementMode == PlacementMode.RepositioningDoor)
            {
                if (e.Button == MouseButtons.Left) FinalizeRepositioning();
                else if (e.Button == MouseButtons.Right) CancelPlacement();
            }
            else if (_placementMode == PlacementMode.RepositioningOpening)
            {
                if (e.Button == MouseButtons.Left) FinalizeOpeningRepositioning();
                else if (e.Button == MouseButtons.Right) CancelPlacement();
            }
            else if (_placementMode == PlacementMode.AwaitingOpeningConfirm)
            {
                if (e.Button == MouseButtons.Left) FinalizeOpening();
                else if (e.Button == MouseButtons.Right) CancelPlacement();
            }
        }

        private void UpdateRepositioningOpening(PointF mouseLocation)
        {
            if (_temporaryOpening == null || !Bounds.Contains(mouseLocation)) return;
            float relativePos;
            _temporaryOpening.Edge = GetClosestEdge(mouseLocation, out relativePos);
            _temporaryOpening.RelativePosition = relativePos;
        }

        ///
        /// Final commit for direction change: copy temporary door state back to the live pin and notify canvas refresh.
        ///
        private void FinalizeDirectionChange()
        {
            if (_temporaryDoor == null || _repositioningDoor == null) return;

            EndPlacementInteraction();
            Owner.RecordUndoEvent("Change Door Direction");
            _repositioningDoor.IsOpenInward = _temporaryDoor.IsOpenInward;
            _repositioningDoor.IsRightHand = _temporaryDoor.IsRightHand;
            _repositioningDoor.VectorX = _temporaryDoor.VectorX;
            _repositioningDoor.VectorY = _temporaryDoor.VectorY;
            _repositioningDoor.Width = _temporaryDoor.Width;

            _placementMode = PlacementMode.Idle;
            _temporaryDoor = null;
            _repositioningDoor = null;
            _isResizing = false;
            Grasshopper.Instances.DocumentEditor.Cursor = Cursors.Default;
            Owner.OnDisplayExpired(true);
            Owner.TriggerStateChangeNotification();
        }

        ///
        /// Final commit for position change: transfer relative position and edge back to the real instance and recompute visuals.
        ///
        private void FinalizeRepositioning()
        {
            if (_temporaryDoor == null || _repositioningDoor == null) return;

            EndPlacementInteraction();
            Owner.RecordUndoEvent("Reposition Door");
            _repositioningDoor.RelativePosition = _temporaryDoor.RelativePosition;
            _repositioningDoor.Edge = _temporaryDoor.Edge;
            _repositioningDoor.Width = _temporaryDoor.Width;
            _repositioningDoor.IsOpenInward = _temporaryDoor.IsOpenInward;
            _repositioningDoor.IsRightHand = _temporaryDoor.IsRightHand;
            _repositioningDoor.VectorX = _temporaryDoor.VectorX;
            _repositioningDoor.VectorY = _temporaryDoor.VectorY;

            _placementMode = PlacementMode.Idle;
            _temporaryDoor = null;
            _repositioningDoor = null;
            _isResizing = false;
            Grasshopper.Instances.DocumentEditor.Cursor = Cursors.Default;
            Owner.OnDisplayExpired(true);
            Owner.TriggerStateChangeNotification();
        }

        ///
        /// Determine proper VectorX/VectorY and open-side flag from the mouse position relative to the hinge.
        ///
        private void UpdateTemporaryDoorOrientation(PointF mouseLocation)
        {
            if (_temporaryDoor == null) return;

            PointF deltaP = new PointF(mouseLocation.X - _hingePoint.X, mouseLocation.Y - _hingePoint.Y);
            float dx = deltaP.X;
            float dy = deltaP.Y;

            _temporaryDoor.VectorX = dx >= 0 ? 1 : -1;
            _temporaryDoor.VectorY = dy >= 0 ? 1 : -1;

            bool openInward = false;
            switch (_temporaryDoor.Edge)
            {
                case EdgeLocation.Top: openInward = dy > 0; break;
                case EdgeLocation.Bottom: openInward = dy < 0; break;
                case EdgeLocation.Left: openInward = dx > 0; break;
                case EdgeLocation.Right: openInward = dx < 0; break;
            }
            _temporaryDoor.IsOpenInward = openInward;
            _temporaryDoor.IsRightHand = dx >= 0;
        }

        ///
        /// Commit newly placed door to the owner's list and trigger a solution + visual refresh.
        ///
        private void FinalizeDoor()
        {
            if (_temporaryDoor == null) return;

            EndPlacementInteraction();
            Owner.RecordUndoEvent("Place Door");
            Owner.Doors.Add(_temporaryDoor);
            _placementMode = PlacementMode.Idle;
            _temporaryDoor = null;
            Grasshopper.Instances.DocumentEditor.Cursor = Cursors.Default;
            Owner.OnDisplayExpired(true);
            Owner.TriggerStateChangeNotification();
        }

        #endregion

        #region Geometry Helpers
        ///
        /// Given a candidate canvas location, compute the closest of the 4 edge "lines" and a relative
        /// normalized position along that edge (0.0..1.0). This is used for both pins and openings.
        ///
        private EdgeLocation GetClosestEdge(PointF pt, out float relativePosition)
        {
            RectangleF bounds = Bounds;
            float[] radii = Owner.CornerRadii;
            float maxRadius = Math.Min(bounds.Width, bounds.Height) / 2;

            float rTL = Math.Min(radii[0], maxRadius);
            float rTR = Math.Min(radii[1], maxRadius);
            float rBR = Math.Min(radii[2], maxRadius);
            float rBL = Math.Min(radii[3], maxRadius);

            PointF p1I = new PointF(bounds.Left + rTL, bounds.Top);
            PointF p2I = new PointF(bounds.Right - rTR, bounds.Top);
            PointF p3I = new PointF(bounds.Left + rBL, bounds.Bottom);
            PointF p4I = new PointF(bounds.Right - rBR, bounds.Bottom);

            PointF p1V = new PointF(bounds.Left, bounds.Top + rTL);
            PointF p2V = new PointF(bounds.Left, bounds.Bottom - rBL);
            PointF p3V = new PointF(bounds.Right, bounds.Top + rTR);
            PointF p4V = new PointF(bounds.Right, bounds.Bottom - rBR);

            PointF proj1 = ProjectPointOntoSegment(pt, p1I, p2I);
            PointF proj2 = ProjectPointOntoSegment(pt, p3I, p4I);
            PointF proj3 = ProjectPointOntoSegment(pt, p1V, p2V);
            PointF proj4 = ProjectPointOntoSegment(pt, p3V, p4V);

            float dist1 = (pt.X - proj1.X) * (pt.X - proj1.X) + (pt.Y - proj1.Y) * (pt.Y - proj1.Y);
            float dist2 = (pt.X - proj2.X) * (pt.X - proj2.X) + (pt.Y - proj2.Y) * (pt.Y - proj2.Y);
            float dist3 = (pt.X - proj3.X) * (pt.X - proj3.X) + (pt.Y - proj3.Y) * (pt.Y - proj3.Y);
            float dist4 = (pt.X - proj4.X) * (pt.X - proj4.X) + (pt.Y - proj4.Y) * (pt.Y - proj4.Y);

            float minDist = Math.Min(Math.Min(dist1, dist2), Math.Min(dist3, dist4));

            if (minDist == dist1)
            {
                relativePosition = (proj1.X - bounds.Left) / bounds.Width;
                return EdgeLocation.Top;
            }
            else if (minDist == dist2)
            {
                relativePosition = (proj2.X - bounds.Left) / bounds.Width;
                return EdgeLocation.Bottom;
            }
            else if (minDist == dist3)
            {
                relativePosition = (proj3.Y - bounds.Top) / bounds.Height;
                return EdgeLocation.Left;
            }
            else
            {
                relativePosition = (proj4.Y - bounds.Top) / bounds.Height;
                return EdgeLocation.Right;
            }
        }

        public PointF GetHingePoint(Door door)
        {
            RectangleF bounds = Bounds;
            switch (door.Edge)
            {
                case EdgeLocation.Bottom: return new PointF(bounds.Left + bounds.Width * door.RelativePosition, bounds.Bottom);
                case EdgeLocation.Left: return new PointF(bounds.Left, bounds.Top + bounds.Height * door.RelativePosition);
                case EdgeLocation.Right: return new PointF(bounds.Right, bounds.Top + bounds.Height * door.RelativePosition);
                case EdgeLocation.Top:
                default: return new PointF(bounds.Left + bounds.Width * door.RelativePosition, bounds.Top);
            }
        }

        ///
        /// Draw a temporary opening preview that shows the attempt before finalization.
        /// Always render the white rectangle to simulate a cut on the canvas surface.
        ///
        private void RenderTemporaryOpening(Graphics graphics, RectangleF bounds)
        {
            if (_temporaryOpening == null) return;

            var rect = GetOpeningRectangle(_temporaryOpening, bounds);
            // Always draw a white rectangle to simulate a cut in the geometry
            using (var whiteBrush = new SolidBrush(Color.White))
            {
                graphics.FillRectangle(whiteBrush, rect);
            }
        }

        ///
        /// Final commit for opening placement.
        ///
        private void FinalizeOpening()
        {
            if (_temporaryOpening == null) return;

            EndPlacementInteraction();
            Owner.RecordUndoEvent("Place Opening");
            Owner.Openings.Add(_temporaryOpening);
            _placementMode = PlacementMode.Idle;
            _temporaryOpening = null;
            Grasshopper.Instances.DocumentEditor.Cursor = Cursors.Default;
            Owner.OnDisplayExpired(true);
            Owner.TriggerStateChangeNotification();
        }

        ///
        /// Final commit for opening position change.
        ///
        private void FinalizeOpeningRepositioning()
        {
            if (_temporaryOpening == null || _repositioningOpening == null) return;

            EndPlacementInteraction();
            Owner.RecordUndoEvent("Reposition Opening");
            _repositioningOpening.RelativePosition = _temporaryOpening.RelativePosition;
            _repositioningOpening.Edge = _temporaryOpening.Edge;
            _repositioningOpening.Width = _temporaryOpening.Width;

            _placementMode = PlacementMode.Idle;
            _temporaryOpening = null;
            _repositioningOpening = null;
            _isResizing = false;
            Grasshopper.Instances.DocumentEditor.Cursor = Cursors.Default;
            Owner.OnDisplayExpired(true);
            Owner.TriggerStateChangeNotification();
        }
        #endregion

        #region Pin Rendering & Openings

        ///
        /// Compute the canvas-space rectangle representing an opening's cut-out,
        /// centered on the opening position along its edge and spanning the opening width.
        ///
        private RectangleF GetOpeningRectangle(Opening opening, RectangleF bounds)
        {
            float offset = Owner.BorderThickness;
            var center = GetOpeningCenter(opening, bounds);

            switch (opening.Edge)
            {
                case EdgeLocation.Top:
                    return new RectangleF(center.X - opening.Width / 2f, bounds.Top - offset / 2f, opening.Width, offset);
                case EdgeLocation.Bottom:
                    return new RectangleF(center.X - opening.Width / 2f, bounds.Bottom - offset / 2f, opening.Width, offset);
                case EdgeLocation.Left:
                    return new RectangleF(bounds.Left - offset / 2f, center.Y - opening.Width / 2f, offset, opening.Width);
                case EdgeLocation.Right:
                    return new RectangleF(bounds.Right - offset / 2f, center.Y - opening.Width / 2f, offset, opening.Width);
                default:
                    return RectangleF.Empty;
            }
        }

        ///
        /// Compute the canvas-space center point for an opening given a relative position along the edge.
        ///
        private PointF GetOpeningCenter(Opening opening, RectangleF bounds)
        {
            switch (opening.Edge)
            {
                case EdgeLocation.Bottom:
                    return new PointF(bounds.Left + bounds.Width * opening.RelativePosition, bounds.Bottom);
                case EdgeLocation.Left:
                    return new PointF(bounds.Left, bounds.Top + bounds.Height * opening.RelativePosition);
                case EdgeLocation.Right:
                    return new PointF(bounds.Right, bounds.Top + bounds.Height * opening.RelativePosition);
                case EdgeLocation.Top:
                default:
                    return new PointF(bounds.Left + bounds.Width * opening.RelativePosition, bounds.Top);
            }
        }

        ///
        /// Render white rectangles along the border for each door and opening to simulate cut-outs.
        /// While repositioning, the original item is skipped and the temporary one is drawn instead.
        ///
        private void RenderDoorOpenings(Graphics graphics, RectangleF bounds)
        {
            using (var whiteBrush = new SolidBrush(Color.White))
            {
                // Render all existing doors EXCEPT the one being repositioned
                foreach (var door in Owner.Doors)
                {
                    if (_placementMode == PlacementMode.RepositioningDoor && door == _repositioningDoor)
                    {
                        continue; // Don't render original door while repositioning
                    }
                    var rect = GetDoorOpeningRectangle(door, bounds);
                    graphics.FillRectangle(whiteBrush, rect);
                }

                // Render all existing openings EXCEPT the one being repositioned
                foreach (var opening in Owner.Openings)
                {
                    if (_placementMode == PlacementMode.RepositioningOpening && opening == _repositioningOpening)
                    {
                        continue; // Don't render original opening while repositioning
                    }
                    var rect = GetOpeningRectangle(opening, bounds);
                    graphics.FillRectangle(whiteBrush, rect);
                }

                // Give instant feedback while user is making temporary moves by also rendering temporaries
                if ((_placementMode == PlacementMode.AwaitingOrientationChoice || _placementMode == PlacementMode.RepositioningDoor) && _temporaryDoor != null)
                {
                    var rect = GetDoorOpeningRectangle(_temporaryDoor, bounds);
                    graphics.FillRectangle(whiteBrush, rect);
                }

                if (_placementMode == PlacementMode.RepositioningOpening && _temporaryOpening != null)
                {
                    var rect = GetOpeningRectangle(_temporaryOpening, bounds);
                    graphics.FillRectangle(whiteBrush, rect);
                }
            }
        }

        ///
        /// Compute the cut-out rectangle along the edge between a door's hinge and the end of its leaf.
        ///
        private RectangleF GetDoorOpeningRectangle(Door door, RectangleF bounds)
        {
            float offset = Owner.BorderThickness;
            var hinge = GetHingePoint(door, bounds);
            PointF arcEnd = GetArcEndPoint(door, hinge);

            switch (door.Edge)
            {
                case EdgeLocation.Top:
                    float xTop = Math.Min(hinge.X, arcEnd.X);
                    return new RectangleF(xTop, bounds.Top - offset / 2f, Math.Abs(arcEnd.X - hinge.X), offset);
                case EdgeLocation.Bottom:
                    float xBottom = Math.Min(hinge.X, arcEnd.X);
                    return new RectangleF(xBottom, bounds.Bottom - offset / 2f, Math.Abs(arcEnd.X - hinge.X), offset);
                case EdgeLocation.Left:
                    float yLeft = Math.Min(hinge.Y, arcEnd.Y);
                    return new RectangleF(bounds.Left - offset / 2f, yLeft, offset, Math.Abs(arcEnd.Y - hinge.Y));
                case EdgeLocation.Right:
                    float yRight = Math.Min(hinge.Y, arcEnd.Y);
                    return new RectangleF(bounds.Right - offset / 2f, yRight, offset, Math.Abs(arcEnd.Y - hinge.Y));
                default:
                    return RectangleF.Empty;
            }
        }

        ///
        /// Compute the canvas-space arc end point by projecting "width" along the requested direction vector from the hinge.
        ///
        private PointF GetArcEndPoint(Door door, PointF hinge)
        {
            float vx = door.VectorX;
            float vy = door.VectorY;
            if (door.Edge == EdgeLocation.Top || door.Edge == EdgeLocation.Bottom)
            {
                if (vx > 0) return new PointF(hinge.X + door.Width, hinge.Y); else return new PointF(hinge.X - door.Width, hinge.Y);
            }
            else
            {
                if (vy > 0) return new PointF(hinge.X, hinge.Y + door.Width);
                else return new PointF(hinge.X, hinge.Y - door.Width);
            }
        }

        ///
        /// Compute the hinge point of a door for the given bounds.
        ///
        private PointF GetHingePoint(Door door, RectangleF bounds)
        {
            switch (door.Edge)
            {
                case EdgeLocation.Bottom: return new PointF(bounds.Left + bounds.Width * door.RelativePosition, bounds.Bottom);
                case EdgeLocation.Left: return new PointF(bounds.Left, bounds.Top + bounds.Height * door.RelativePosition);
                case EdgeLocation.Right: return new PointF(bounds.Right, bounds.Top + bounds.Height * door.RelativePosition);
                case EdgeLocation.Top:
                default: return new PointF(bounds.Left + bounds.Width * door.RelativePosition, bounds.Top);
            }
        }

        #endregion

        #region Buttons Handler

        /// <ItemAdded>
        /// Draw the door, opening and remove buttons with their hover/pressed states.
        /// </ItemAdded>
        private void RenderInteractiveButtons(Graphics graphics)
        {
            using (var font = new Font(GH_FontServer.StandardBold.FontFamily, 7f, FontStyle.Bold))
            using (var format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
            {
                using (var doorBgBrush = new SolidBrush(Color.DarkGoldenrod))
                {
                    int doorAlpha = _doorButtonHovered ? (_doorButtonPressed ? 255 : 200) : 100;
                    using (var doorButtonBrush = new SolidBrush(Color.FromArgb(doorAlpha, Color.LightGray)))
                    using (var doorButtonPen = new Pen(Color.CadetBlue, 0.5f))
                    {
                        graphics.FillEllipse(doorButtonBrush, _doorButtonBounds);
                        graphics.DrawEllipse(doorButtonPen, _doorButtonBounds);
                    }
                    if (_doorButtonHovered || _doorButtonPressed)
                    {
                        using (var outlinePen = new Pen(Color.AliceBlue, 1f))
                        {
                            graphics.DrawEllipse(outlinePen, _doorButtonBounds);
                        }
                    }
                    graphics.DrawString("D", font, doorBgBrush, _doorButtonBounds, format);

                    int openingAlpha = _openingButtonHovered ? (_openingButtonPressed ? 255 : 200) : 100;
                    using (var openingButtonBrush = new SolidBrush(Color.FromArgb(openingAlpha, Color.LightGray)))
                    using (var openingButtonPen = new Pen(Color.CadetBlue, 0.5f))
                    {
                        graphics.FillEllipse(openingButtonBrush, _openingButtonBounds);
                        graphics.DrawEllipse(openingButtonPen, _openingButtonBounds);
                    }
                    if (_openingButtonHovered || _openingButtonPressed)
                    {
                        using (var outlinePen = new Pen(Color.AliceBlue, 1f))
                        {
                            graphics.DrawEllipse(outlinePen, _openingButtonBounds);
                        }
                    }
                    graphics.DrawString("O", font, doorBgBrush, _openingButtonBounds, format);

                    bool hasSelectedItems = _selectedItems.Count > 0;
                    if (hasSelectedItems)
                    {
                        int removeAlpha = _removeButtonHovered ? (_removeButtonPressed ? 255 : 200) : 100;
                        using (var removeButtonBrush = new SolidBrush(Color.FromArgb(removeAlpha, Color.LightCoral)))
                        using (var removeButtonPen = new Pen(Color.Maroon, 0.5f))
                        using (var removeTextBrush = new SolidBrush(Color.Maroon))
                        {
                            graphics.FillEllipse(removeButtonBrush, _removeButtonBounds);
                            graphics.DrawEllipse(removeButtonPen, _removeButtonBounds);
                            graphics.DrawString("X", font, removeTextBrush, _removeButtonBounds, format);
                        }
                        if (_removeButtonHovered || _removeButtonPressed)
                        {
                            using (var outlinePen = new Pen(Color.LightGoldenrodYellow, 1f))
                            {
                                graphics.DrawEllipse(outlinePen, _removeButtonBounds);
                            }
                        }
                    }
                    else
                    {
                        using (var disabledButtonBrush = new SolidBrush(Color.FromArgb(60, Color.Gray)))
                        using (var disabledButtonPen = new Pen(Color.DarkGray, 0.5f))
                        using (var disabledTextBrush = new SolidBrush(Color.DarkGray))
                        {
                            graphics.FillEllipse(disabledButtonBrush, _removeButtonBounds);
                            graphics.DrawEllipse(disabledButtonPen, _removeButtonBounds);
                            graphics.DrawString("X", font, disabledTextBrush, _removeButtonBounds, format);
                        }
                    }
                }
            }
        }

        ///
        /// Draw a subtle outline around the currently selected items.
        ///
        private void RenderSelectionHighlights(Graphics graphics)
        {
            if (_selectedItems.Count == 0 || _placementMode != PlacementMode.Idle) return;
            using (var pen = new Pen(Color.FromArgb(200, 0, 120, 215), 2.0f))
            {
                foreach (object item in _selectedItems)
                {
                    RectangleF itemBounds;
                    if (item is Door door) itemBounds = GetDoorOpeningRectangle(door, Bounds);
                    else if (item is Opening opening) itemBounds = GetOpeningRectangle(opening, Bounds);
                    else continue;

                    itemBounds.Inflate(2, 2);
                    graphics.DrawRectangle(pen, itemBounds.X, itemBounds.Y, itemBounds.Width, itemBounds.Height);
                }
            }
        }

        private void RenderChoiceUI(Graphics g)
        {
            if (_temporaryDoor != null && (_placementMode == PlacementMode.AwaitingOrientationChoice || _placementMode == PlacementMode.RepositioningDoor))
            {
                // Door line drawn to the mouse for visual feedback while the user hasn't clicked confirm.
                using (var b = new SolidBrush(Color.FromArgb(150, 0, 120, 215)))
                    g.FillEllipse(b, _hingePoint.X - 4, _hingePoint.Y - 4, 8, 8);
                using (var p = new Pen(Color.Blue, 1.5f))
                    if (_currentMouseLocation != PointF.Empty) g.DrawLine(p, _hingePoint, _currentMouseLocation);
            }

            if (_temporaryOpening != null && (_placementMode == PlacementMode.AwaitingOpeningConfirm || _placementMode == PlacementMode.RepositioningOpening))
            {
                var center = GetOpeningCenter(_temporaryOpening, Bounds);
                using (var b = new SolidBrush(Color.FromArgb(150, 0, 120, 215)))
                    g.FillEllipse(b, center.X - 4, center.Y - 4, 8, 8);
                using (var p = new Pen(Color.Blue, 1.5f))
                    if (_currentMouseLocation != PointF.Empty) g.DrawLine(p, center, _currentMouseLocation);
            }
        }

        ///
        /// Draws a door as its leaf line from the hinge plus a quarter-circle swing arc.
        ///
        private void RenderDoor(Graphics g, Door door, bool isTemporary)
        {
            PointF hinge = GetHingePoint(door);
            float vx = door.VectorX;
            float vy = door.VectorY;

            PointF swingCenter;
            switch (door.Edge)
            {
                case EdgeLocation.Bottom: swingCenter = new PointF(hinge.X, hinge.Y + (door.IsOpenInward ? -door.Width : door.Width)); break;
                case EdgeLocation.Left: swingCenter = new PointF(hinge.X + (door.IsOpenInward ? door.Width : -door.Width), hinge.Y); break;
                case EdgeLocation.Right: swingCenter = new PointF(hinge.X + (door.IsOpenInward ? -door.Width : door.Width), hinge.Y); break;
                case EdgeLocation.Top:
                default: swingCenter = new PointF(hinge.X, hinge.Y + (door.IsOpenInward ? door.Width : -door.Width)); break;
            }

            PointF e1;
            PointF e2;
            if (vx > 0 && vy > 0) { e1 = new PointF(hinge.X, hinge.Y + door.Width); e2 = new PointF(hinge.X + door.Width, hinge.Y); }
            else if (vx > 0 && vy < 0) { e1 = new PointF(hinge.X + door.Width, hinge.Y); e2 = new PointF(hinge.X, hinge.Y - door.Width); }
            else if (vx < 0 && vy < 0) { e1 = new PointF(hinge.X, hinge.Y - door.Width); e2 = new PointF(hinge.X - door.Width, hinge.Y); }
            else { e1 = new PointF(hinge.X - door.Width, hinge.Y); e2 = new PointF(hinge.X, hinge.Y + door.Width); }

            using (var doorPen = new Pen(isTemporary ? Color.FromArgb(0, 120, 215) : Color.Black, 1.0f))
            using (var arcPen = new Pen(isTemporary ? Color.Red : Color.Gray, isTemporary ? 1.0f : 0.5f))
            {
                g.DrawLine(doorPen, hinge, swingCenter);
                RectangleF ellipseRect = new RectangleF(hinge.X - door.Width, hinge.Y - door.Width, door.Width * 2, door.Width * 2);
                float startAngle = (float)(Math.Atan2(e1.Y - hinge.Y, e1.X - hinge.X) * 180.0 / Math.PI);
                float endAngle = (float)(Math.Atan2(e2.Y - hinge.Y, e2.X - hinge.X) * 180.0 / Math.PI);
                float sweep = endAngle - startAngle;
                if (sweep > 180) sweep -= 360; if (sweep < -180) sweep += 360;
                if (Math.Abs(Math.Abs(sweep) - 90f) > 0.001) sweep = Math.Sign(sweep) * 90;
                g.DrawArc(arcPen, ellipseRect, startAngle, sweep);
            }
        }

        private void DrawVectorHatch(Graphics graphics, GraphicsPath clipPath, SpaceHatchStyle style, float scale)
        {
            float spacing = 8.0f * scale < 2f ? 2f : 8.0f * scale;
            RectangleF bounds = Bounds;
            using (Pen pen = new Pen(Color.Gray, 0.2f))
            {
                Region oldClip = graphics.Clip;
                graphics.SetClip(clipPath, System.Drawing.Drawing2D.CombineMode.Intersect);
                try
                {
                    if (style == SpaceHatchStyle.Horizontal || style == SpaceHatchStyle.Cross)
                        for (float y = bounds.Top; y < bounds.Bottom; y += spacing) graphics.DrawLine(pen, bounds.Left, y, bounds.Right, y);
                    if (style == SpaceHatchStyle.Vertical || style == SpaceHatchStyle.Cross)
                        for (float x = bounds.Left; x < bounds.Right; x += spacing) graphics.DrawLine(pen, x, bounds.Top, x, bounds.Bottom);
                    if (style == SpaceHatchStyle.None || style == SpaceHatchStyle.DiagonalCross)
                        for (float x = bounds.Left - bounds.Height - spacing; x < bounds.Right + spacing; x += spacing) graphics.DrawLine(pen, x, bounds.Top, x + bounds.Height, bounds.Bottom);
                    if (style == SpaceHatchStyle.DiagonalCross)
                        for (float x = bounds.Left - spacing; x < bounds.Right + bounds.Height + spacing; x += spacing) graphics.DrawLine(pen, x, bounds.Top, x - bounds.Height, bounds.Bottom);
                }
                finally { graphics.Clip = oldClip; }
            }
        }

        #endregion

        #region Mouse Double-Click (Label Editor & Corner Styles)

        public override GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            int handleIndex;
            if (IsMouseOverHandle(sender, e, out handleIndex))
            {
                CornerStyle currentStyle = Owner.CornerStyles[handleIndex];
                CornerStyle newStyle = currentStyle == CornerStyle.Chamfer ? CornerStyle.Fillet : CornerStyle.Chamfer;
                SetCornerStyle(handleIndex, newStyle);
                return GH_ObjectResponse.Handled;
            }

            if (e.Button == MouseButtons.Left)
            {
                if (_labelClickArea.Contains(e.CanvasLocation))
                {
                    // Cancel any active placement/repositioning before opening text editor
                    if (_placementMode != PlacementMode.Idle)
                    {
                        CancelPlacement();
                    }
                    ShowTextInputBox(sender);
                    return GH_ObjectResponse.Handled;
                }

                var doorInteraction = GetDoorInteractionAtPoint(e.CanvasLocation);
                var opening = GetOpeningAtPoint(e.CanvasLocation);

                if (doorInteraction.Door != null || opening != null)
                {
                    // Double-clicks on doors or openings are consumed without further action
                    return GH_ObjectResponse.Handled;
                }

                if (Bounds.Contains(e.CanvasLocation))
                {
                    if (_placementMode != PlacementMode.Idle)
                    {
                        CancelPlacement();
                    }

                    Owner.RecordUndoEvent("Toggle Interactive Buttons");
                    Owner.showButtons = !Owner.showButtons;

                    Owner.ExpireSolution(true);
                    return GH_ObjectResponse.Handled;
                }
            }
            return base.RespondToMouseDoubleClick(sender, e);
        }
        #endregion

        #region Label Input Handling (In-place Label Editing)

        public void ShowTextInputBox(GH_Canvas canvas)
        {
            if (_inputBox != null) return;

            _canvas = canvas;
            _canvas.ViewportChanged += Viewport_ZoomChanged;

            _inputBox = new TextBox
            {
                Text = Owner.LabelText,
                BorderStyle = BorderStyle.FixedSingle,
                TextAlign = HorizontalAlignment.Center,
                Multiline = false,
                WordWrap = false,
                AutoSize = false
            };

            UpdateTextInputBoxTransform();

            _inputBox.KeyDown += InputBox_KeyDown;
            _inputBox.LostFocus += InputBox_LostFocus;

            _inputBox.Disposed += (s, ev) =>
            {
                if (_canvas != null) _canvas.ViewportChanged -= Viewport_ZoomChanged;
            };

            canvas.Controls.Add(_inputBox);
            _inputBox.Focus();
            _inputBox.SelectAll();
        }

        private void UpdateTextInputBoxTransform()
        {
            if (_inputBox == null || _canvas == null) return;

            float scaledOffset = HandleOffset * _canvas.Viewport.Zoom;
            float fontSize = Math.Max(8f, scaledOffset);
            _inputBox.Font = new Font(GH_FontServer.StandardBold.FontFamily, fontSize, FontStyle.Bold);

            using (Graphics gLocal = _inputBox.CreateGraphics())
            {
                SizeF textSize = gLocal.MeasureString(_inputBox.Text.Length > 0 ? _inputBox.Text : "Sample", _inputBox.Font);
                float hPadding = Math.Max(4f, 8f * _canvas.Viewport.Zoom);
                int width = (int)(textSize.Width + hPadding * 2);
                int height = (int)(textSize.Height + hPadding);

                var canvasCenter = _canvas.Viewport.ProjectPoint(new PointF(Bounds.X + Bounds.Width / 2f, Bounds.Y + Bounds.Height / 2f));
                Rectangle rect = new Rectangle((int)(canvasCenter.X - width / 2), (int)(canvasCenter.Y - height / 2), width, height);
                if (rect.Width < 60) rect.Width = 60;
                if (rect.Height < 20) rect.Height = 20;
                _inputBox.Bounds = rect;
            }
        }

        private void Viewport_ZoomChanged(object sender, GH_CanvasViewportChangedEventArgs e)
        {
            UpdateTextInputBoxTransform();
        }

        private void InputBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                CommitAndDestroyInputBox();
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
            else if (e.KeyCode == Keys.Escape)
            {
                DestroyInputBox();
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
        }

        private void InputBox_LostFocus(object sender, EventArgs e)
        {
            CommitAndDestroyInputBox();
        }

        private void CommitAndDestroyInputBox()
        {
            if (_inputBox == null) return;

            if (Owner.LabelText != _inputBox.Text)
            {
                Owner.RecordUndoEvent("Set Label");
                Owner.LabelText = _inputBox.Text;
                DestroyInputBox();
                Owner.ExpireSolution(true);
                Owner.TriggerStateChangeNotification();
            }
            else
            {
                DestroyInputBox();
                Owner.ExpireSolution(true);
            }
        }

        private void DestroyInputBox()
        {
            if (_inputBox == null) return;

            if (_canvas != null)
            {
                _canvas.ViewportChanged -= Viewport_ZoomChanged;
                _canvas = null;
            }

            _inputBox.KeyDown -= InputBox_KeyDown;
            _inputBox.LostFocus -= InputBox_LostFocus;
            _inputBox.Parent?.Controls.Remove(_inputBox);
            _inputBox.Dispose();
            _inputBox = null;
            Owner.OnDisplayExpired(true);
        }
        #endregion

        #region Helper for UI Deletebuttons

        ///
        /// Create a small uniform red X button for the right-hand cell of a delete menu row.
        ///
        internal static Button CreateRoundDeleteButton()
        {
            var btn = new Button
            {
                Text = "X",
                ForeColor = System.Drawing.Color.Maroon,
                Font = new System.Drawing.Font("Arial", 8f, System.Drawing.FontStyle.Bold),
                Size = new Size(22, 22),
                FlatStyle = FlatStyle.Flat,
                Margin = new Padding(2),
                Padding = new Padding(0),
                TextAlign = System.Drawing.ContentAlignment.MiddleCenter
            };
            btn.FlatAppearance.BorderSize = 0;
            return btn;
        }

        ///
        /// Closest point to P on line segment AB in 2-D (canvas space).
        ///
        /// Projection parameter t:
        /// t <= 0  -> closest point is A
        /// t >= 1  -> closest point is B
        /// otherwise closest point falls somewhere along AB
        internal static PointF ProjectPointOntoSegment(PointF p, PointF a, PointF b)
        {
            float lenSq = (b.X - a.X) * (b.X - a.X) + (b.Y - a.Y) * (b.Y - a.Y);
            if (lenSq == 0)
                return a;   // A == B: degenerate segment

            float t = ((p.X - a.X) * (b.X - a.X) + (p.Y - a.Y) * (b.Y - a.Y)) / lenSq;
            t = Math.Max(0, Math.Min(1, t));   // clamp to segment bounds

            return new PointF(
                a.X + t * (b.X - a.X),
                a.Y + t * (b.Y - a.Y));
        }
        #endregion
    }
}
