/*
 * Provides a Grasshopper parameter that holds text typed on the canvas and outputs it either as
 * one string item or as one string per line. The nested attributes class draws a custom body with
 * a header checkbox for list mode, a line-index column and a draggable scrollbar. Clicking the
 * body overlays a WinForms TextBox, and its contents are passed through PromptProcessor.Process
 * before the parameter's UpdateText stores them. Context-menu dialogs for custom prompts, examples
 * and history also feed their choice into UpdateText, which records undo, rebuilds the output
 * through ProcessText and expires the solution. Across these members, the literal "Click to edit
 * text..." acts as a shared marker for "no text."
 */
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI.HTML;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Types;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using Grasshopper;

namespace NorriNex
{

    /// <summary>
    /// Its output comes from UserText rather than from wires. ProcessText turns the string into
    /// m_data, and the attributes read UserText directly for drawing.
    /// </summary>
    public class ResizableTextInputParam : GH_Param<GH_String>
    {
        /// <summary>
        /// The default is the placeholder marker. ProcessText, the index-column width, the text
        /// drawing and the editor all treat this exact string as empty, so text that literally
        /// equals it cannot be told apart from no text.
        /// </summary>
        public string UserText { get; set; } = "Click to edit text...";
        /// <summary>
        /// This must agree with Access. ToggleOutputMode and Read both set Access from this flag,
        /// and nothing else keeps the two in step.
        /// </summary>
        public bool OutputAsList { get; set; } = false;

        /// <summary>
        /// Passes the name, nickname, description, the "Wizard" category and the "B | Extra"
        /// subcategory to the base parameter.
        /// </summary>
        public ResizableTextInputParam() : base(new GH_InstanceDescription(
            "Input Text",
            "Input Text",
            "A resizable multiline text input. Can output as a single item or a list of lines.",
            "Wizard", "B | Extra"))
        {
        }

        /// <summary>
        /// Grasshopper uses this GUID to identify the type in saved documents, so it has to stay
        /// fixed.
        /// </summary>
        public override Guid ComponentGuid => new Guid("38658205-2F4F-4D80-8A5E-72015097AC3C");
        public override GH_Exposure Exposure => GH_Exposure.senary;
        protected override Bitmap Icon => Properties.Resources.wtxt;

        public override void CreateAttributes()
        {
            // ShowPromptExamples opens the editor only when the attributes are of this nested
            // type, so replacing them here would also change that behaviour.
            m_attributes = new ResizableTextInputAttributes(this);
        }

        /// <summary>
        /// Builds the context menu each time it opens. The custom prompt list is read fresh on each
        /// opening, so prompts saved in the manager dialog appear the next time the menu is shown.
        /// </summary>
        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            Menu_AppendDisconnectWires(menu);
            Menu_AppendSeparator(menu);

            var promptsMenu = new ToolStripMenuItem("Custom Prompts");
            promptsMenu.DropDownItems.Add("Manage Custom Prompts...", null, ShowCustomPromptManager);
            promptsMenu.DropDownItems.Add(new ToolStripSeparator());

            // If the list is empty, a single disabled item is shown instead, so the submenu never
            // looks blank.
            var customPrompts = CustomPromptManager.GetCustomPrompts();
            if (customPrompts.Any())
            {
                foreach (var prompt in customPrompts)
                {
                    // The foreach variable is captured once per iteration, so each menu item
                    // inserts its own prompt and not the last one in the list.
                    promptsMenu.DropDownItems.Add($"Use '{prompt.Name}'", null, (s, e) => InsertCustomPrompt(prompt));
                }
            }
            else
            {
                promptsMenu.DropDownItems.Add("(No custom prompts defined)").Enabled = false;
            }

            menu.Items.Add(promptsMenu);

            Menu_AppendItem(menu, "Insert Prompt Example", ShowPromptExamples);
            Menu_AppendItem(menu, "Show Prompts History", ShowPrompts);
        }

        /// <summary>
        /// Lets the user pick an earlier prompt. The choice is prefixed with "//", processed
        /// straight away, and its result becomes the text without opening the editor.
        /// </summary>
        private void ShowPrompts(object sender, EventArgs e)
        {
            var history = PromptHistoryManager.GetHistory();

            // With no history, a message box is shown and no dialog is created.
            if (history.Count == 0)
            {
                MessageBox.Show("There is no prompt history to show.", "Prompt History", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            using (var form = new PromptHistoryForm(history))
            {
                if (form.ShowDialog(Instances.DocumentEditor) == DialogResult.OK)
                {
                    if (!string.IsNullOrEmpty(form.SelectedPrompt))
                    {
                        // Add // prefix and process the command
                        string commandToInsert = "//" + form.SelectedPrompt;
                        // Whatever the processor returns is stored as the new text verbatim,
                        // including an empty result. This differs from CommitAndDestroyInputBox,
                        // which swaps an empty result for the placeholder.
                        string processedResult = PromptProcessor.Process(commandToInsert);
                        UpdateText(processedResult);
                    }
                }
            }
        }

        /// <summary>
        /// Unlike ShowPrompts, this stores the raw "//" command without processing it, then opens
        /// the in-canvas editor. Pressing Enter there commits and processes it, because text
        /// starting with "//" commits on a plain Enter.
        /// </summary>
        private void ShowPromptExamples(object sender, EventArgs e)
        {
            // Directly load examples from the PromptExamples class
            List<string> examples = PromptExamples.GetAllExamples();

            using (var form = new PromptExampleForm(examples))
            {
                if (form.ShowDialog(Instances.DocumentEditor) == DialogResult.OK)
                {
                    if (!string.IsNullOrEmpty(form.SelectedExample))
                    {
                        // We prepend '//' for clarity, as the prompt processor expects it for commands.
                        string commandToInsert = "//" + form.SelectedExample;

                        // Update the text first
                        UpdateText(commandToInsert);

                        // Check if our custom attributes are in use
                        if (m_attributes is ResizableTextInputAttributes resizableAttributes)
                        {
                            // Get the active canvas
                            var canvas = Instances.ActiveCanvas;
                            // With no active canvas the raw command stays as the text,
                            // unprocessed, until the user edits it.
                            if (canvas != null)
                            {
                                // Call ShowTextInputBox on the attributes to start editing
                                resizableAttributes.ShowTextInputBox(canvas);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The manager form saves its own changes. Once it closes, the display is expired so the
        /// canvas redraws.
        /// </summary>
        private void ShowCustomPromptManager(object sender, EventArgs e)
        {
            using (var form = new CustomPromptManagerForm())
            {
                form.ShowDialog(Instances.DocumentEditor);
                OnDisplayExpired(true);
            }
        }

        private void InsertCustomPrompt(CustomPrompt prompt)
        {
            // A null prompt leaves the text unchanged.
            if (prompt == null) return;

            // Prefix the prompt name with "//" and process it as a command
            string commandToInsert = "//" + prompt.Name;
            string processedResult = PromptProcessor.Process(commandToInsert);
            UpdateText(processedResult);
        }

        /// <summary>
        /// Undo is recorded before the flag flips so undo restores the earlier mode. Access is
        /// switched so the parameter's declared access matches the shape of the data that
        /// ProcessText is about to build. The solution is then expired so downstream objects
        /// recompute.
        /// </summary>
        public void ToggleOutputMode()
        {
            RecordUndoEvent("Toggle Output As List");
            OutputAsList = !OutputAsList;
            Access = OutputAsList ? GH_ParamAccess.list : GH_ParamAccess.item;

            ProcessText();
            ExpireSolution(true);
        }

        /// <summary>
        /// Returning early when the text is unchanged avoids an empty undo entry and a needless
        /// recompute. For example, this happens when the same history prompt is chosen twice, or
        /// when the editor is closed without edits.
        /// </summary>
        public void UpdateText(string newText)
        {
            if (UserText == newText) return;

            // The undo event is recorded before UserText is assigned, so the snapshot holds the
            // old text.
            RecordUndoEvent("Set Text");
            UserText = newText;
            ProcessText();
            ExpireSolution(true);
        }

        /// <summary>
        /// Rebuilds the output from scratch. The placeholder is mapped to "", so empty text still
        /// gives one empty string item in either mode.
        /// </summary>
        private void ProcessText()
        {
            m_data.Clear();
            var textToProcess = (UserText == "Click to edit text...") ? "" : UserText;
            if (OutputAsList)
            {
                // Split by any newline character combination
                var lines = textToProcess.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
                foreach (var line in lines)
                {
                    m_data.Append(new GH_String(line));
                }
            }
            else
            {
                m_data.Append(new GH_String(textToProcess));
            }
            // Raises a persistent-data change event so listeners know the stored values changed.
            OnObjectChanged(GH_ObjectEventType.PersistentData);
        }

        /// <summary>
        /// Runs when the solution collects data. It regenerates the output from UserText every
        /// time, so after Read restores the text and mode, the next solve produces matching data.
        /// </summary>
        protected override void CollectVolatileData_Custom()
        {
            ProcessText();
        }

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            // The keys "UserText" and "OutputAsList" must match those used in Read.
            writer.SetString("UserText", UserText);
            writer.SetBoolean("OutputAsList", OutputAsList);
            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // Access is not stored separately, so it is derived again from the restored flag. The
            // output data itself is rebuilt on the next collection, not here.
            UserText = reader.GetString("UserText");
            OutputAsList = reader.GetBoolean("OutputAsList");
            Access = OutputAsList ? GH_ParamAccess.list : GH_ParamAccess.item;
            return base.Read(reader);
        }

        /// <summary>
        /// Builds the help page from the description that PromptExamples supplies, plus a remark
        /// about the Ctrl+Enter commit key.
        /// </summary>
        protected override string HtmlHelp_Source()
        {
            var html = new GH_HtmlFormatter(this)
            {
                Title = "Resizable Text Input Help"
            };

            // Use description from PromptExamples, keep it dynamic
            string description = PromptExamples.Description();
            html.Description = description;

            html.AddRemark("For standard multi-line text, press <b>Ctrl+Enter</b> to commit your changes.");

            return html.HtmlFormat();
        }

        /// <summary>
        /// A modal editor for the saved custom prompts. Add, edit and delete each save the whole
        /// list through CustomPromptManager and then reload it, so the list box always shows the
        /// saved state and not a local copy.
        /// </summary>
        private class CustomPromptManagerForm : Form
        {
            private ListBox lstPrompts;
            private Button btnAdd, btnEdit, btnDelete, btnClose;
            /// <summary>
            /// This holds the list last loaded from the manager. The list box items are these same
            /// objects, which lets an edit change them in place.
            /// </summary>
            private List<CustomPrompt> _prompts;

            public CustomPromptManagerForm()
            {
                this.Text = "Custom Prompt Manager";
                this.Size = new Size(400, 450);
                this.FormBorderStyle = FormBorderStyle.SizableToolWindow;
                this.StartPosition = FormStartPosition.CenterParent;
                this.MinimizeBox = false;
                this.MaximizeBox = false;
                this.ShowInTaskbar = false;
                this.Padding = new Padding(10);

                var lblInfo = new Label { Text = "Create aliases for frequently used values or commands.\nExample: Name 'mycolor', Value '#ff00aa'. Use with '//mycolor'.", Dock = DockStyle.Top, Height = 40, ForeColor = Color.DimGray };
                lstPrompts = new ListBox { Dock = DockStyle.Fill, Font = new Font("Consolas", 9), IntegralHeight = false };

                var buttonPanel = new FlowLayoutPanel { Dock = DockStyle.Right, FlowDirection = FlowDirection.TopDown, Width = 100, Padding = new Padding(10, 0, 0, 0) };
                btnAdd = new Button { Text = "Add...", Width = 80 };
                btnEdit = new Button { Text = "Edit...", Width = 80 };
                btnDelete = new Button { Text = "Delete", Width = 80 };
                // Because btnClose has DialogResult set, it closes the form. Being the
                // AcceptButton, Enter does the same.
                btnClose = new Button { Text = "Close", Width = 80, DialogResult = DialogResult.OK };

                buttonPanel.Controls.AddRange(new Control[] { btnAdd, btnEdit, btnDelete, new Panel { Height = 10 }, btnClose });

                // Docking is laid out from the last-added control to the first. So lblInfo takes
                // the top, buttonPanel takes the right, and lstPrompts, added first, fills what is
                // left. Changing the order changes the layout.
                this.Controls.Add(lstPrompts);
                this.Controls.Add(buttonPanel);
                this.Controls.Add(lblInfo);
                this.AcceptButton = btnClose;

                btnAdd.Click += BtnAdd_Click;
                btnEdit.Click += BtnEdit_Click;
                btnDelete.Click += BtnDelete_Click;
                // Double-clicking an entry runs the same path as the Edit button.
                lstPrompts.DoubleClick += BtnEdit_Click;
                lstPrompts.SelectedIndexChanged += LstPrompts_SelectedIndexChanged;

                // This must run after the buttons exist, because LoadPrompts calls UpdateButtons,
                // which sets their Enabled state.
                LoadPrompts();
            }

            private void LstPrompts_SelectedIndexChanged(object sender, EventArgs e)
            {
                UpdateButtons();
            }

            /// <summary>
            /// Replaces _prompts with a fresh list from the manager and refills the list box, which
            /// shows each object through its ToString. Reloading clears the selection, so Edit and
            /// Delete are disabled again afterwards.
            /// </summary>
            private void LoadPrompts()
            {
                _prompts = CustomPromptManager.GetCustomPrompts();
                lstPrompts.Items.Clear();
                foreach (var p in _prompts) lstPrompts.Items.Add(p);
                UpdateButtons();
            }

            private void UpdateButtons()
            {
                // Edit and Delete are enabled only while an entry is selected. Their handlers also
                // check for a selection, because double-clicking empty space can still reach
                // BtnEdit_Click.
                btnEdit.Enabled = lstPrompts.SelectedItem != null;
                btnDelete.Enabled = lstPrompts.SelectedItem != null;
            }

            /// <summary>
            /// The new prompt is appended only when the edit dialog returns OK. Names are not
            /// checked for duplicates here.
            /// </summary>
            private void BtnAdd_Click(object sender, EventArgs e)
            {
                using (var editForm = new CustomPromptEditForm())
                {
                    if (editForm.ShowDialog(this) == DialogResult.OK)
                    {
                        _prompts.Add(editForm.Prompt);
                        CustomPromptManager.SaveCustomPrompts(_prompts);
                        LoadPrompts();
                    }
                }
            }

            private void BtnEdit_Click(object sender, EventArgs e)
            {
                if (lstPrompts.SelectedItem == null) return;
                // The edit form writes straight into this object, which is the same object held in
                // _prompts. Saving _prompts therefore persists the change without replacing the
                // entry.
                var selectedPrompt = (CustomPrompt)lstPrompts.SelectedItem;
                using (var editForm = new CustomPromptEditForm(selectedPrompt))
                {
                    if (editForm.ShowDialog(this) == DialogResult.OK)
                    {
                        CustomPromptManager.SaveCustomPrompts(_prompts);
                        LoadPrompts();
                    }
                }
            }

            /// <summary>
            /// Asks for confirmation first. Remove matches by reference, so only the selected
            /// object is removed, even if other prompts share its name.
            /// </summary>
            private void BtnDelete_Click(object sender, EventArgs e)
            {
                if (lstPrompts.SelectedItem == null) return;
                var selectedPrompt = (CustomPrompt)lstPrompts.SelectedItem;
                if (MessageBox.Show($"Are you sure you want to delete the prompt '{selectedPrompt.Name}'?", "Confirm Delete", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                {
                    _prompts.Remove(selectedPrompt);
                    CustomPromptManager.SaveCustomPrompts(_prompts);
                    LoadPrompts();
                }
            }
        }

        /// <summary>
        /// A small dialog that edits a CustomPrompt in place. Name and Value are written only when
        /// OK is clicked with a non-blank name. The name is trimmed and the value is kept exactly
        /// as typed.
        /// </summary>
        private class CustomPromptEditForm : Form
        {
            public CustomPrompt Prompt { get; private set; }
            private TextBox txtName, txtValue;

            public CustomPromptEditForm(CustomPrompt prompt = null)
            {
                this.Text = prompt == null ? "Add Custom Prompt" : "Edit Custom Prompt";
                this.Size = new System.Drawing.Size(350, 200);
                this.FormBorderStyle = FormBorderStyle.FixedDialog;
                this.StartPosition = FormStartPosition.CenterParent;
                this.ShowInTaskbar = false;
                this.Padding = new Padding(10);

                // With no prompt passed, a new empty one is created, and the caller reads it back
                // through Prompt after OK.
                this.Prompt = prompt ?? new CustomPrompt();

                var lblName = new Label { Text = "Name (the command you type):", Dock = DockStyle.Top };
                txtName = new TextBox { Text = this.Prompt.Name, Dock = DockStyle.Top, Margin = new Padding(0, 0, 0, 10) };

                var lblValue = new Label { Text = "Value (the result):", Dock = DockStyle.Top };
                txtValue = new TextBox { Text = this.Prompt.Value, Dock = DockStyle.Top };

                var btnOk = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
                // The button applies its DialogResult of OK to the form before this handler runs.
                // Setting None afterwards keeps the form open when the name is blank, so invalid
                // input never closes the dialog.
                btnOk.Click += (s, e) =>
                {
                    if (string.IsNullOrWhiteSpace(txtName.Text))
                    {
                        MessageBox.Show("The prompt name cannot be empty.", "Validation Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        this.DialogResult = DialogResult.None;
                    }
                    else
                    {
                        Prompt.Name = txtName.Text.Trim();
                        Prompt.Value = txtValue.Text;
                    }
                };

                // Top-docked controls are stacked from the last-added, so the visible order from
                // top to bottom is lblName, txtName, lblValue, txtValue, with btnOk at the bottom.
                this.Controls.Add(btnOk);
                this.Controls.Add(txtValue);
                this.Controls.Add(lblValue);
                this.Controls.Add(txtName);
                this.Controls.Add(lblName);
                this.AcceptButton = btnOk;
            }
        }

        /// <summary>
        /// Shows the history strings in a list. The selected entry is returned through
        /// SelectedPrompt when the form closes with OK.
        /// </summary>
        private class PromptHistoryForm : Form
        {
            private ListBox lstHistory;
            public string SelectedPrompt { get; private set; }

            public PromptHistoryForm(List<string> history)
            {
                this.Text = "Prompt History";
                this.Size = new Size(300, 400);
                this.FormBorderStyle = FormBorderStyle.SizableToolWindow;
                this.StartPosition = FormStartPosition.CenterParent;
                this.MinimizeBox = false;
                this.MaximizeBox = false;
                this.ShowInTaskbar = false;

                lstHistory = new ListBox
                {
                    Dock = DockStyle.Fill,
                    BorderStyle = BorderStyle.None,
                    Font = new Font("Consolas", 9),
                    IntegralHeight = false
                };
                lstHistory.Items.AddRange(history.ToArray());
                lstHistory.DoubleClick += LstHistory_DoubleClick;

                var btnUse = new Button
                {
                    Text = "Use Prompt",
                    Dock = DockStyle.Bottom,
                    Height = 30,
                    DialogResult = DialogResult.OK
                };
                // The button's DialogResult would close the form on its own. The click handler
                // sets it back to None when nothing is selected, so the dialog stays open.
                btnUse.Click += BtnUse_Click;

                var panel = new Panel
                {
                    Dock = DockStyle.Bottom,
                    Height = 30
                };
                panel.Controls.Add(btnUse);

                this.Controls.Add(lstHistory);
                this.Controls.Add(panel);

                // The first entry is preselected so that pressing Enter straight away returns a
                // prompt.
                if (lstHistory.Items.Count > 0)
                {
                    lstHistory.SelectedIndex = 0;
                }

                this.AcceptButton = btnUse;
            }

            private void LstHistory_DoubleClick(object sender, EventArgs e)
            {
                // A double-click goes through the same handler, which closes the form with OK when
                // an item is selected.
                BtnUse_Click(sender, e);
            }

            private void BtnUse_Click(object sender, EventArgs e)
            {
                if (lstHistory.SelectedItem != null)
                {
                    SelectedPrompt = lstHistory.SelectedItem.ToString();
                    this.DialogResult = DialogResult.OK;
                    this.Close();
                }
                else
                {
                    MessageBox.Show("Please select a prompt from the list.", "No Selection",
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                    this.DialogResult = DialogResult.None;
                }
            }
        }

        /// <summary>
        /// Works the same way as the history form, but returns the chosen example through
        /// SelectedExample.
        /// </summary>
        private class PromptExampleForm : Form
        {
            private ListBox lstExamples;
            public string SelectedExample { get; private set; }

            public PromptExampleForm(List<string> examples)
            {
                this.Text = "Prompt Examples";
                this.Size = new Size(300, 400);
                this.FormBorderStyle = FormBorderStyle.SizableToolWindow;
                this.StartPosition = FormStartPosition.CenterParent;
                this.MinimizeBox = false;
                this.MaximizeBox = false;
                this.ShowInTaskbar = false;

                lstExamples = new ListBox
                {
                    Dock = DockStyle.Fill,
                    BorderStyle = BorderStyle.None,
                    Font = new Font("Consolas", 9),
                    IntegralHeight = false
                };
                lstExamples.Items.AddRange(examples.ToArray());
                lstExamples.DoubleClick += LstExamples_DoubleClick;

                var btnInsert = new Button
                {
                    Text = "Insert Example",
                    Dock = DockStyle.Bottom,
                    Height = 30,
                    DialogResult = DialogResult.OK
                };
                btnInsert.Click += BtnInsert_Click;

                var panel = new Panel
                {
                    Dock = DockStyle.Bottom,
                    Height = 30
                };
                panel.Controls.Add(btnInsert);

                this.Controls.Add(lstExamples);
                this.Controls.Add(panel);

                // The first example is preselected so that Enter or the button works without
                // clicking the list first.
                if (lstExamples.Items.Count > 0)
                {
                    lstExamples.SelectedIndex = 0;
                }

                this.AcceptButton = btnInsert;
            }

            private void LstExamples_DoubleClick(object sender, EventArgs e)
            {
                // A double-click reuses the button's logic, including the warning when nothing is
                // selected.
                BtnInsert_Click(sender, e);
            }

            private void BtnInsert_Click(object sender, EventArgs e)
            {
                if (lstExamples.SelectedItem != null)
                {
                    SelectedExample = lstExamples.SelectedItem.ToString();
                    this.DialogResult = DialogResult.OK;
                    this.Close();
                }
                else
                {
                    MessageBox.Show("Please select an example from the list.", "No Selection",
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                    this.DialogResult = DialogResult.None;
                }
            }
        }

        /// <summary>
        /// Draws the parameter and handles its mouse input. Layout computes every rectangle used
        /// for drawing and hit testing, in canvas coordinates. Render and the mouse handlers only
        /// read them, except RenderScrollBar, which sets the grip rectangle. While _inputBox is not
        /// null, a text box covers the input area and the drawn text is skipped.
        /// </summary>
        public class ResizableTextInputAttributes : GH_ResizableAttributes<ResizableTextInputParam>
        {
            private const int HEADER_HEIGHT = 20;
            private const int CHECKBOX_SIZE = 12;
            private const int PADDING = 4;
            private const int INDEX_AREA_PADDING = 5;
            /// <summary>
            /// Besides the bar width, this value is also used as the alpha (10) of the scrollbar
            /// track and the index column background.
            /// </summary>
            private const int SCROLLBAR_WIDTH = 10; // Width of the scrollbar

            private RectangleF _headerBounds;
            private RectangleF _bodyBounds;
            private RectangleF _inputAreaBounds;
            /// <summary>
            /// This is set to the input area width minus the index column and, when scrolling is
            /// needed, minus the scrollbar width.
            /// </summary>
            private RectangleF _textDisplayBounds; // Text area minus index
            private RectangleF _outputModeCheckBoxBounds;
            private RectangleF _indexBounds; // For the line number column

            private TextBox _inputBox;

            /// <summary>
            /// This is non-null only while the editor is open, so the viewport handler can be
            /// detached when the box is destroyed.
            /// </summary>
            private GH_Canvas _canvas;
            private RectangleF _scrollBarBounds; // World-space bounds of the scrollbar
            private RectangleF _scrollGripBounds; // World-space bounds of the draggable thumb

            /// <summary>
            /// Equal to the line count times the line height. It is computed in Layout and again,
            /// against the actual Graphics, in DrawTextAndIndices.
            /// </summary>
            private float _totalContentHeight;
            private float _lineHeight;
            private PointF _dragStartPoint;
            /// <summary>
            /// Holds the ratio at the moment the grip was pressed. Mouse moves add their offset to
            /// this value, not to the current ratio, so small steps do not add up errors.
            /// </summary>
            private float _dragStartScrollRatio; // From 0.0 to 1.0

            /// <summary>
            /// A value of 0 shows the first line at the top and 1 shows the last lines at the
            /// bottom. Layout resets it to 0 whenever the content fits.
            /// </summary>
            private float _scrollRatio = 0f;
            private bool _isDraggingGrip = false;

            public ResizableTextInputAttributes(ResizableTextInputParam owner) : base(owner)
            {
                // This sets the starting size of a newly placed object. The user can then resize
                // it down to MinimumSize.
                this.Bounds = new RectangleF(0f, 0f, 150f, 100f);
            }

            protected override System.Drawing.Size MinimumSize => new System.Drawing.Size(80, 60);
            /// <summary>
            /// Gives a six-pixel border on each side that the base resizable attributes use for
            /// resizing.
            /// </summary>
            protected override Padding SizingBorders => new Padding(6);
            /// <summary>
            /// There is no input grip, so nothing can be wired into this parameter. Its tooltip is
            /// also turned off.
            /// </summary>
            public override bool HasInputGrip => false;
            public override bool TooltipEnabled => false;

            /// <summary>
            /// Returns 0 when there is no real text, which removes the index column entirely. In
            /// list mode, the widest label is the last index, lineCount - 1. The sample string
            /// repeats '8' for as many digits as that index has. For example, 12 lines give index
            /// 11, which is measured as "88". Item mode shows only "0".
            /// </summary>
            private int CalculateIndexColumnWidth()
            {
                if (string.IsNullOrEmpty(Owner.UserText) || Owner.UserText == "Click to edit text...")
                {
                    return 0;
                }

                string indexString;
                if (Owner.OutputAsList)
                {
                    var lines = Owner.UserText.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
                    int lineCount = lines.Length;
                    indexString = new string('8', (lineCount - 1).ToString().Length);
                }
                else
                {
                    indexString = "0";
                }

                var size = System.Windows.Forms.TextRenderer.MeasureText(indexString, GH_FontServer.Standard);

                // Add the scrollbar width to prevent overlap
                return size.Width + SCROLLBAR_WIDTH;
            }

            protected override void Layout()
            {
                base.Layout();

                // Rounding to whole pixels keeps the header, body and border lines aligned to the
                // pixel grid.
                var componentBounds = (RectangleF)GH_Convert.ToRectangle(Bounds);
                _headerBounds = new RectangleF(componentBounds.X, componentBounds.Y, componentBounds.Width, HEADER_HEIGHT);
                _bodyBounds = new RectangleF(componentBounds.X, componentBounds.Y + HEADER_HEIGHT, componentBounds.Width, componentBounds.Height - HEADER_HEIGHT);

                _inputAreaBounds = _bodyBounds;
                // The input area is the body inset by 3 pixels on every side. For the starting
                // size of 150 by 100, the header takes 20, the body is 80 tall and the input area
                // is 74 tall.
                _inputAreaBounds.Inflate(-3f, -3f);

                _lineHeight = GH_FontServer.Standard.GetHeight();

                // Counts lines the same way ProcessText does, but on the raw text, so the
                // placeholder counts as one line here.
                var lines = Owner.UserText.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
                _totalContentHeight = lines.Length * _lineHeight;

                // The text scrolls when the lines need more height than the input area. If the
                // font height were 13, six lines would need 78 pixels, more than 74, so a
                // scrollbar would be reserved.
                bool needsScrolling = _totalContentHeight > _inputAreaBounds.Height;
                float scrollbarWidthForLayout = needsScrolling ? SCROLLBAR_WIDTH : 0;

                int indexColumnWidth = CalculateIndexColumnWidth();
                if (indexColumnWidth > 0)
                {
                    // The index column runs the full height of the input area. The text area
                    // starts where it ends.
                    _indexBounds = new RectangleF(_inputAreaBounds.Left, _inputAreaBounds.Top, indexColumnWidth, _inputAreaBounds.Height);
                    _textDisplayBounds = new RectangleF(
                        _inputAreaBounds.Left + indexColumnWidth,
                        _inputAreaBounds.Top,
                        _inputAreaBounds.Width - indexColumnWidth - scrollbarWidthForLayout,
                        _inputAreaBounds.Height);
                }
                else
                {
                    _indexBounds = RectangleF.Empty;
                    _textDisplayBounds = new RectangleF(
                        _inputAreaBounds.Left,
                        _inputAreaBounds.Top,
                        _inputAreaBounds.Width - scrollbarWidthForLayout,
                        _inputAreaBounds.Height);
                }

                // The scrollbar sits directly right of the text area. Since the text width already
                // had the bar's width taken off, the bar ends at the input area's right edge.
                if (needsScrolling)
                {
                    _scrollBarBounds = new RectangleF(
                        _textDisplayBounds.Right,
                        _textDisplayBounds.Top,
                        SCROLLBAR_WIDTH,
                        _textDisplayBounds.Height);
                }
                else
                {
                    _scrollBarBounds = RectangleF.Empty;
                    _scrollRatio = 0f; // Reset position if no scrollbar
                }

                // Layout the checkbox in the header
                float checkBoxY = _headerBounds.Y + (_headerBounds.Height - CHECKBOX_SIZE) / 2f;
                _outputModeCheckBoxBounds = new RectangleF(
                    _headerBounds.Left + PADDING,
                    checkBoxY,
                    CHECKBOX_SIZE,
                    CHECKBOX_SIZE);
            }

            /// <summary>
            /// Only the Objects channel is custom-drawn. Every other channel, such as wires, is
            /// left to the base class.
            /// </summary>
            protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
            {
                if (channel != GH_CanvasChannel.Objects)
                {
                    base.Render(canvas, graphics, channel);
                }
                else
                {
                    graphics.SmoothingMode = SmoothingMode.AntiAlias;

                    // Draw a temporary, standard GH capsule ONLY to get the output grip rendered
                    var tempCapsule = GH_Capsule.CreateCapsule(this.Bounds, GH_Palette.Transparent, PADDING, 0);
                    tempCapsule.AddOutputGrip(this.OutputGrip);
                    tempCapsule.Render(graphics, Color.Transparent); // Render with transparent color, ONLY for grip
                    tempCapsule.Dispose();

                    // Draw our completely custom capsule body
                    DrawCustomCapsule(graphics);

                    DrawHeader(graphics);

                    // Draw the input area border and text content
                    if (_inputBox == null)
                    {
                        using (var borderPen = new Pen(Color.FromArgb(170, 170, 170), 0.5f))
                        {
                            graphics.DrawRectangle(borderPen, GH_Convert.ToRectangle(_inputAreaBounds));
                        }
                        DrawTextAndIndices(graphics);
                        RenderScrollBar(graphics);
                        if (!_indexBounds.IsEmpty)
                        {
                            using (var divider = new Pen(Color.FromArgb(30, Color.Black)))
                                graphics.DrawLine(divider, _indexBounds.Right, _indexBounds.Top, _indexBounds.Right, _indexBounds.Bottom);
                        }
                    }
                }
            }

            /// <summary>
            /// The grip bounds are cleared first so that a mouse-down cannot hit a grip from an
            /// earlier frame once scrolling is no longer needed. The grip height is the visible
            /// fraction of the bar, with a minimum of 10. For example, a 74-pixel view of 148
            /// pixels of content gives a grip of 37. At a ratio of 0.5, it starts 18.5 below the
            /// bar's top.
            /// </summary>
            private void RenderScrollBar(Graphics graphics)
            {
                _scrollGripBounds = Rectangle.Empty;
                if (_totalContentHeight <= _textDisplayBounds.Height) return;

                // 1. Draw the static track
                using (var trackBrush = new SolidBrush(Color.FromArgb(SCROLLBAR_WIDTH, Color.Black)))
                {
                    graphics.FillRectangle(trackBrush, _scrollBarBounds);
                }

                // 2. Calculate the grip's size and position
                float gripHeight = (_textDisplayBounds.Height / _totalContentHeight) * _scrollBarBounds.Height;
                if (gripHeight < 10) gripHeight = 10; // Minimum grip size

                float gripTopY = _scrollBarBounds.Top + (_scrollBarBounds.Height - gripHeight) * _scrollRatio;
                _scrollGripBounds = new RectangleF(_scrollBarBounds.Left, gripTopY, _scrollBarBounds.Width, gripHeight);

                // 3. Draw the interactive grip (thumb)
                using (var gripBrush = new SolidBrush(_isDraggingGrip ? Color.FromArgb(160, Color.Black) : Color.FromArgb(120, Color.Black)))
                {
                    var gripRect = _scrollGripBounds;
                    // The grip is inset by 1 pixel so a sliver of the track stays visible around
                    // it.
                    gripRect.Inflate(-1f, -1f);
                    graphics.FillRectangle(gripBrush, gripRect);
                }
            }

            /// <summary>
            /// Fills the whole object bounds with white and draws a border with 4-pixel rounded
            /// corners. The border is blue when the object is selected and gray otherwise.
            /// </summary>
            private void DrawCustomCapsule(Graphics graphics)
            {
                Rectangle componentBoundsRect = GH_Convert.ToRectangle(this.Bounds);

                using (var brush = new SolidBrush(Color.White))
                using (var path = CreateRoundedRectanglePath(componentBoundsRect, 4)) // 4px radius
                    graphics.FillPath(brush, path);

                var borderColor = Selected ? Color.FromArgb(0, 120, 215) : Color.FromArgb(180, 180, 180);
                using (var pen = new Pen(borderColor, 1f))
                using (var path = CreateRoundedRectanglePath(componentBoundsRect, 4)) // 4px radius
                    graphics.DrawPath(pen, path);
            }

            private void DrawHeader(Graphics graphics)
            {
                RectangleF headerBounds = _headerBounds;
                // The header is inset by 1 pixel so its fill stays inside the capsule border.
                headerBounds.Inflate(-1f, -1f);

                // 1. Draw rounded top corners and square bottom corners
                using (var brush = new SolidBrush(Color.FromArgb(215, 215, 215))) // Medium gray
                using (var path = new GraphicsPath())
                {
                    int cornerRadius = 3;
                    int diameter = cornerRadius * 2;
                    var arc = new RectangleF(headerBounds.Left, headerBounds.Top, diameter, diameter);

                    path.AddArc(arc, 180, 90); // Top-left corner
                    arc.X = headerBounds.Right - diameter;
                    path.AddArc(arc, 270, 90); // Top-right corner
                    // Joining the top-right arc to the bottom edge and back to the left leaves the
                    // bottom corners square, so the header meets the body in a straight line.
                    path.AddLine(headerBounds.Right, headerBounds.Bottom, headerBounds.Left, headerBounds.Bottom); // Bottom-right and bottom-left (straight lines)

                    graphics.FillPath(brush, path);
                }

                // 2. Draw the checkbox "button"
                using (var borderPen = new Pen(Color.Black, 1f))
                using (var path = CreateRoundedRectanglePath(Rectangle.Round(_outputModeCheckBoxBounds), 2)) // Keep checkbox details rounded
                {
                    graphics.DrawPath(borderPen, path);
                    if (Owner.OutputAsList)
                    {
                        var r = _outputModeCheckBoxBounds;
                        // The tick mark is three points placed in proportion to the box. For the
                        // 12-pixel box they sit at about (2.4, 6), (5.4, 9) and (9, 3) from its
                        // top-left corner.
                        var points = new PointF[] { new PointF(r.Left + r.Width * 0.2f, r.Top + r.Height * 0.5f), new PointF(r.Left + r.Width * 0.45f, r.Top + r.Height * 0.75f), new PointF(r.Right - r.Width * 0.25f, r.Top + r.Height * 0.25f) };
                        using (var pen = new Pen(Color.Black, 1.5f)) graphics.DrawLines(pen, points);
                    }
                }

                // 3. Draw the title text
                var titleTextBounds = new RectangleF(
                    _outputModeCheckBoxBounds.Right - 2f, headerBounds.Y,
                    headerBounds.Width - _outputModeCheckBoxBounds.Width,
                    headerBounds.Height);
                // The nickname is centred in the rest of the header, starting just left of the
                // checkbox's right edge.
                graphics.DrawString(Owner.NickName, GH_FontServer.StandardBold, Brushes.Black, titleTextBounds, GH_TextRenderingConstants.CenterCenter);
            }

            /// <summary>
            /// Draws the visible lines with a line-number column and applies the scroll offset.
            /// Placeholder or empty text draws only the gray hint.
            /// </summary>
            private void DrawTextAndIndices(Graphics graphics)
            {
                // --- Part 0: Handle Placeholder Text First ---
                if (string.IsNullOrEmpty(Owner.UserText) || Owner.UserText == "Click to edit text...")
                {
                    var placeholderFormat = new StringFormat { Alignment = StringAlignment.Near, LineAlignment = StringAlignment.Near, Trimming = StringTrimming.Word };
                    using (placeholderFormat)
                    using (var textBrush = new SolidBrush(Color.FromArgb(120, 120, 120))) // Light gray
                    {
                        graphics.DrawString("Click to edit text...", GH_FontServer.Standard, textBrush, _textDisplayBounds, placeholderFormat);
                    }
                    return; // Exit early, nothing else to draw for placeholder.
                }

                // --- Part 1: Pre-calculations ---
                _lineHeight = GH_FontServer.Standard.GetHeight(graphics);
                var lines = Owner.UserText.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
                _totalContentHeight = lines.Length * _lineHeight;

                bool needsScrolling = _totalContentHeight > _inputAreaBounds.Height;
                // The line height here comes from the real Graphics, so it can differ from the
                // value Layout used. If the two disagree about needing a scrollbar, the layout is
                // expired and a redraw is requested. Nothing is drawn in this pass, so the next
                // one uses consistent bounds.
                if ((needsScrolling && _scrollBarBounds.IsEmpty) || (!needsScrolling && !_scrollBarBounds.IsEmpty))
                {
                    this.ExpireLayout();
                    Owner.OnDisplayExpired(false);
                    return;
                }

                var oldClip = graphics.Save();
                // The clip is the union of the index and text areas, so lines scrolled past either
                // edge are cut off instead of drawing over the header or border.
                var clipBounds = RectangleF.Union(_indexBounds, _textDisplayBounds);
                graphics.SetClip(clipBounds);

                // --- Part 2: Draw Index Area ---
                if (!_indexBounds.IsEmpty)
                {
                    using (var indexBackground = new SolidBrush(Color.FromArgb(SCROLLBAR_WIDTH, Color.Black)))
                    {
                        graphics.FillRectangle(indexBackground, _indexBounds);
                    }
                }

                // --- Part 3: Draw Text Area ---
                float scrollOffsetY = 0;
                if (needsScrolling)
                {
                    // This shifts the content up by the hidden height times the ratio. For
                    // example, with 148 pixels of content, a 74-pixel view and a ratio of 0.5, the
                    // offset is -37.
                    scrollOffsetY = -(_totalContentHeight - _textDisplayBounds.Height) * _scrollRatio;
                }

                using (var textBrush = new SolidBrush(Color.Black))
                using (var indexBrush = new SolidBrush(Color.FromArgb(120, 120, 120))) // Light gray
                {
                    var textFormat = new StringFormat { Alignment = StringAlignment.Near, LineAlignment = StringAlignment.Near, Trimming = StringTrimming.EllipsisCharacter, FormatFlags = StringFormatFlags.NoWrap }; // NoWrap prevents auto-wrapping
                    var indexFormat = new StringFormat { Alignment = StringAlignment.Far, LineAlignment = StringAlignment.Near, Trimming = StringTrimming.None, FormatFlags = StringFormatFlags.NoWrap };

                    using (textFormat)
                    using (indexFormat)
                    {
                        for (int i = 0; i < lines.Length; i++)
                        {
                            // Y position of the line, shifted by our scroll offset
                            float lineY = _textDisplayBounds.Top + scrollOffsetY + (i * _lineHeight);

                            // Culling: Don't bother drawing if the line is outside the visible text area
                            if (lineY + _lineHeight < _textDisplayBounds.Top || lineY > _textDisplayBounds.Bottom)
                            {
                                continue;
                            }

                            // Lines start 4 pixels inside the text area. The index labels are
                            // right-aligned, 5 pixels short of the column's edge.
                            var lineBounds = new RectangleF(_textDisplayBounds.Left + 4f, lineY, _textDisplayBounds.Width - 4f, _lineHeight);
                            var indexLineBounds = new RectangleF(_indexBounds.Left, lineY, _indexBounds.Width - INDEX_AREA_PADDING, _lineHeight);

                            // Draw the index number
                            if (!_indexBounds.IsEmpty)
                            {
                                // In list mode, each line is labelled with its output index. In
                                // item mode, only the first line shows "0", because the whole text
                                // is one item.
                                if (Owner.OutputAsList)
                                    graphics.DrawString(i.ToString(), GH_FontServer.Standard, indexBrush, indexLineBounds, indexFormat);
                                else if (i == 0)
                                    graphics.DrawString("0", GH_FontServer.Standard, indexBrush, indexLineBounds, indexFormat);
                            }

                            // Draw the actual text line
                            graphics.DrawString(lines[i], GH_FontServer.Standard, textBrush, lineBounds, textFormat);
                        }
                    }
                }

                // Restore graphics state after clipping
                graphics.Restore(oldClip);
            }
            /// <summary>
            /// Builds a closed rounded rectangle by adding arcs clockwise: top-left, top-right,
            /// bottom-right, bottom-left. A radius of zero or less gives a plain rectangle. Callers
            /// own the returned path and dispose of it.
            /// </summary>
            private GraphicsPath CreateRoundedRectanglePath(Rectangle rect, int radius)
            {
                var path = new GraphicsPath();
                if (radius <= 0)
                {
                    path.AddRectangle(rect);
                    return path;
                }
                int diameter = radius * 2;
                Rectangle arc = new Rectangle(rect.Location, new Size(diameter, diameter));
                path.AddArc(arc, 180, 90);
                arc.X = rect.Right - diameter;
                path.AddArc(arc, 270, 90);
                arc.Y = rect.Bottom - diameter;
                path.AddArc(arc, 0, 90);
                arc.X = rect.Left;
                path.AddArc(arc, 90, 90);
                path.CloseFigure();
                return path;
            }

            /// <summary>
            /// The order of the tests matters. The grip lies inside the body and the checkbox
            /// inside the header, so each is tested before the region that contains it. Otherwise a
            /// grip press would open the editor and a checkbox press would start a drag.
            /// </summary>
            public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
            {
                if (e.Button == System.Windows.Forms.MouseButtons.Left) // Check for left click
                {
                    // Check that the scrollbar exists before testing the grip
                    if (!_scrollBarBounds.IsEmpty && _scrollGripBounds.Contains(e.CanvasLocation))
                    {
                        _isDraggingGrip = true;
                        _dragStartPoint = e.CanvasLocation;
                        _dragStartScrollRatio = _scrollRatio;
                        sender.Refresh();
                        // Capture sends the following moves and the release to this object until
                        // RespondToMouseUp releases it.
                        return GH_ObjectResponse.Capture;
                    }

                    // Check if the click was on the output mode checkbox
                    if (_outputModeCheckBoxBounds.Contains(e.CanvasLocation))
                    {
                        Owner.ToggleOutputMode();
                        sender.Refresh();
                        return GH_ObjectResponse.Handled;
                    }

                    // A press on the header, outside the checkbox, goes to the base handler so the
                    // object can still be selected and dragged by its header.
                    if (_headerBounds.Contains(e.CanvasLocation))
                        return base.RespondToMouseDown(sender, e);

                    // Check if the click was within the body/input area
                    if (_bodyBounds.Contains(e.CanvasLocation))
                    {
                        ShowTextInputBox(sender);
                        return GH_ObjectResponse.Handled; // We handle the click, preventing any other interaction
                    }
                }

                // If the click was not on a control, allow default Grasshopper behavior (like selection)
                return base.RespondToMouseDown(sender, e);
            }

            /// <summary>
            /// The new ratio is the start ratio plus the vertical drag divided by how far the grip
            /// can travel. For example, a bar of 74 with a grip of 37 gives a travel of 37, so
            /// dragging 18.5 down from 0 gives 0.5. The result is clamped to the range 0 to 1.
            /// </summary>
            public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
            {
                if (_isDraggingGrip)
                {
                    // Calculate mouse movement delta Y
                    float deltaY = e.CanvasLocation.Y - _dragStartPoint.Y;

                    // Calculate the total draggable range of the grip
                    float maxMove = _scrollBarBounds.Height - _scrollGripBounds.Height;
                    if (maxMove <= 0) return GH_ObjectResponse.Handled; // Cannot scroll if grip fills the bar

                    // Calculate the change in our 0.0-1.0 scroll ratio
                    float scrollRatioDelta = deltaY / maxMove;

                    // Update scroll ratio, clamping between 0.0 and 1.0
                    _scrollRatio = _dragStartScrollRatio + scrollRatioDelta;
                    if (_scrollRatio < 0f) _scrollRatio = 0f;
                    if (_scrollRatio > 1f) _scrollRatio = 1f;

                    sender.Refresh();
                    return GH_ObjectResponse.Handled;
                }
                return base.RespondToMouseMove(sender, e);
            }

            public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
            {
                if (_isDraggingGrip)
                {
                    // Clearing the flag ends the drag and switches the grip back to its lighter
                    // colour.
                    _isDraggingGrip = false;
                    sender.Refresh(); // Redraw to show grip is no longer "hot"
                    return GH_ObjectResponse.Release;
                }
                return base.RespondToMouseUp(sender, e);
            }

            public override GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e)
            {
                // This tells the Grasshopper canvas that we are handling the event ourselves.
                // This prevents the parameter "Manage Collection" window from opening.
                return GH_ObjectResponse.Handled;
            }

            // --- INPUT BOX LOGIC ---
            public void ShowTextInputBox(GH_Canvas canvas)
            {
                // Does nothing if an editor is already open. Otherwise, it subscribes to viewport
                // changes so the box follows panning and zooming, places the box over the input
                // area, and gives it focus with all text selected.
                if (_inputBox != null) return;

                _canvas = canvas;
                _canvas.ViewportChanged += Viewport_ZoomChanged;

                _inputBox = new TextBox
                {
                    Text = (Owner.UserText == "Click to edit text...") ? "" : Owner.UserText,
                    BorderStyle = BorderStyle.FixedSingle,
                    BackColor = Color.White,            // Set background to white
                    ForeColor = Color.Black,            // Set text color to black for readability
                    Multiline = true,
                    WordWrap = true,                    // Ensure text wraps
                    AcceptsReturn = true,
                    ScrollBars = ScrollBars.Vertical,   // Keep vertical scrolling
                    AutoSize = false
                };

                UpdateTextInputBoxTransform();

                _inputBox.KeyDown += InputBox_KeyDown;
                _inputBox.LostFocus += InputBox_LostFocus;
                // When the box is disposed, this detaches the viewport handler too.
                // DestroyInputBox normally does this first and clears _canvas before the box is
                // disposed.
                _inputBox.Disposed += (s, ev) =>
                {
                    if (_canvas != null) _canvas.ViewportChanged -= Viewport_ZoomChanged;
                };

                canvas.Controls.Add(_inputBox);
                _inputBox.Focus();
                _inputBox.SelectAll();
            }

            /// <summary>
            /// Maps the input area from canvas to screen coordinates and scales an 8-point font by
            /// the zoom, with a minimum of 6. For example, zoom 2 gives 16 points, and zoom 0.5
            /// would give 4, which is raised to 6.
            /// </summary>
            private void UpdateTextInputBoxTransform()
            {
                if (_inputBox == null || _canvas == null) return;

                // Use the CONSTRAINED input area bounds for the transform
                var inputAreaBounds = _inputAreaBounds;
                var screenRect_raw = _canvas.Viewport.ProjectRectangle(inputAreaBounds);
                var screenRect = GH_Convert.ToRectangle(screenRect_raw);

                // Scale the font to match the current canvas zoom.
                float baseFontSize = 8f;
                float scaledFontSize = baseFontSize * _canvas.Viewport.Zoom;
                if (scaledFontSize < 6f) scaledFontSize = 6f;

                _inputBox.Font = new Font(GH_FontServer.Standard.FontFamily, scaledFontSize);

                // Set the final bounds and transform
                _inputBox.Bounds = screenRect;
            }

            private void Viewport_ZoomChanged(object sender, GH_CanvasViewportChangedEventArgs e)
            {
                // This handler runs on every viewport change, so the box keeps following panning
                // as well as zooming.
                UpdateTextInputBoxTransform();
            }

            /// <summary>
            /// Ctrl+Enter commits and Escape discards. A plain Enter commits only when the trimmed
            /// text starts with "//". Otherwise it falls through and, because AcceptsReturn is set,
            /// inserts a new line. Keys.Enter and Keys.Return are the same key value.
            /// </summary>
            private void InputBox_KeyDown(object sender, KeyEventArgs e)
            {
                if ((e.KeyCode == Keys.Enter || e.KeyCode == Keys.Return) && e.Control)
                {
                    CommitAndDestroyInputBox();
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                }
                else if (e.KeyCode == Keys.Escape)
                {
                    DestroyInputBox(); // Just destroy, don't commit
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                }
                else if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Return)
                {
                    // Check for prompt commands
                    if (!(sender is TextBox tb)) return;

                    // If text starts with //, allow Enter to commit (bypassing Ctrl+Enter)
                    if (tb.Text.Trim().StartsWith("//", StringComparison.OrdinalIgnoreCase))
                    {
                        CommitAndDestroyInputBox();
                        e.Handled = true;
                        e.SuppressKeyPress = true;
                    }
                }
            }

            private void InputBox_LostFocus(object sender, EventArgs e)
            {
                // Clicking elsewhere commits the edit just as Ctrl+Enter does, so nothing typed is
                // lost unless Escape was pressed.
                CommitAndDestroyInputBox(); // Commit when user clicks away
            }

            /// <summary>
            /// The processed result replaces the text, and a blank result goes back to the
            /// placeholder. UpdateText runs before the box is destroyed, while _inputBox is still
            /// set. If the processed text is unchanged, UpdateText does nothing.
            /// </summary>
            private void CommitAndDestroyInputBox()
            {
                if (_inputBox == null) return;

                string textToProcess = _inputBox.Text;

                // Use the prompt processor to process the text. It handles null/empty cases.
                string processedText = PromptProcessor.Process(textToProcess);

                // If the processed result is empty, fall back to the placeholder.
                string finalText = string.IsNullOrWhiteSpace(processedText) ? "Click to edit text..." : processedText;

                Owner.UpdateText(finalText);
                DestroyInputBox();
            }

            private void DestroyInputBox()
            {
                // The null check makes repeated calls harmless, for example when a commit and a
                // focus loss both arrive.
                if (_inputBox == null) return;

                // Remove the event handler from the canvas
                if (_canvas != null)
                {
                    _canvas.ViewportChanged -= Viewport_ZoomChanged;
                    _canvas = null;
                }

                // The key and focus handlers are removed before the box leaves the canvas. If
                // removing a focused control raises LostFocus, the handler no longer runs, so text
                // discarded with Escape is not committed by accident.
                _inputBox.KeyDown -= InputBox_KeyDown;
                _inputBox.LostFocus -= InputBox_LostFocus;

                _inputBox.Parent?.Controls.Remove(_inputBox);
                _inputBox.Dispose();
                _inputBox = null;

                // Requests a redraw now that _inputBox is null, so Render draws the static text
                // and scrollbar again.
                Owner.OnDisplayExpired(true);
            }
        }
    }
}
