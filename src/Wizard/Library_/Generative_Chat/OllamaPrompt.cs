/*
 * Provides a Grasshopper parameter that chats with an Ollama server and keeps the conversation as
 * context. The user types into an in-place text box on the canvas, and the Send button or
 * Ctrl+Enter sets a trigger flag and expires the solution. CollectVolatileData_Custom then starts
 * an async streaming request. CallOllamaChatApiAsync appends the prompt to the shared history,
 * posts recent messages, collects streamed tokens into a buffer and schedules solutions so the
 * output shows the growing text. The status string is shared with the attributes class, which
 * switches Send and Stop on it; Write and Read persist settings and history.
 */
using System;
using System.IO;
using System.Net;
using System.Linq;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections.Generic;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Types;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using System.Net.Http;
using System.Text;
using System.Threading;

namespace NorriNex
{
    /// <summary>
    /// A GH_Param component that acts as a conversational chat interface with Ollama.
    /// It maintains a history of the conversation to provide context for follow-up questions.
    /// </summary>
    public class OllamaPromptParam : GH_Param<GH_String>
    {
        /// <summary>
        /// Holds the in-flight chat request. When it is null or completed, a new query may start,
        /// and CollectVolatileData_Custom reads its state to choose the status text.
        /// </summary>
        private Task _ollamaTask = null;
        /// <summary>
        /// Filled only by RefreshModelList. It stays null until the first refresh and becomes null
        /// again after a failed fetch; in both cases the Select Model menu shows a disabled hint
        /// item.
        /// </summary>
        private List<string> _availableModels = null;
        /// <summary>
        /// A new source is created for each query in CollectVolatileData_Custom and disposed in the
        /// finally block of CallOllamaChatApiAsync. RequestCancellation signals it to stop the
        /// streaming read loop.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// The placeholder doubles as an empty marker: several checks test for the "Click to type"
        /// prefix, so such text is drawn gray, cleared when editing starts and never sent as a
        /// query.
        /// </summary>
        public string PromptText { get; set; } = "Click to type a new prompt.";
        /// <summary>
        /// Other code compares this as a literal string. "Processing..." makes the footer button
        /// read Stop and makes a click cancel, and "Stopped" is kept by CollectVolatileData_Custom
        /// instead of being reset to Ready.
        /// </summary>
        public string StatusMessage { get; private set; } = "Ready";

        /// <summary>
        /// Base server address. Endpoint paths such as /api/tags and /api/chat are appended to it
        /// by plain string concatenation.
        /// </summary>
        private string _ollamaUrl = "http://localhost:11434";
        private string _modelName = "llama3";

        /// <summary>
        /// The completed, stopped or error reply that is shown whenever no streamed text is in
        /// progress; Write also persists it.
        /// </summary>
        private string _lastResponse = "";
        /// <summary>
        /// Set by TriggerOllamaQuery and consumed once by the next CollectVolatileData_Custom, so
        /// ordinary solution recalculations do not resend the prompt.
        /// </summary>
        private bool _shouldTriggerQuery = false;

        // This class represents a single message in the chat history
        private class Message
        {
            /// <summary>
            /// The lowercase role and content names become the JSON field names in the request
            /// body, because the list is serialized directly. Timestamp is serialized too and
            /// labels the View History menu entries.
            /// </summary>
            public string role { get; set; }
            public string content { get; set; }
            public DateTime Timestamp { get; set; }
        }
        /// <summary>
        /// User and assistant entries in the order they were added. RestoreConversation pairs each
        /// user entry with the entry at the next index.
        /// </summary>
        private List<Message> _chatHistory = new List<Message>();

        /// <summary>
        /// Number of most recent messages sent with each request; zero sends the whole history.
        /// Example: with 25 stored messages and a limit of 20, the first 5 are skipped.
        /// </summary>
        private int _historyLimit = 20;
        /// <summary>
        /// Collects streamed tokens for the active request. While it is non-empty it is output
        /// instead of _lastResponse, and it is cleared when the request ends.
        /// </summary>
        private string _currentStreamingResponse = "";

        #region Constructor and Properties

        /// <summary>
        /// Registers under the Wizard category and the "B | Extra" subcategory; the hidden exposure
        /// below keeps it off the toolbar.
        /// </summary>
        public OllamaPromptParam()
            : base(new GH_InstanceDescription("Ollama Chat", "Ollama Chat",
                "A conversational chat component for Ollama with memory.", "Wizard", "B | Extra"))
        { }

        public override Guid ComponentGuid => new Guid("{CB0CF1F8-D883-4AD7-834F-F77F06FF7F10}");
        public override GH_Exposure Exposure => GH_Exposure.hidden;
        protected override System.Drawing.Bitmap Icon => global::NorriNex.Properties.Resources.oll2;

        /// <summary>
        /// Swaps in the custom attributes so the canvas draws the chat panel and routes mouse input
        /// to it.
        /// </summary>
        public override void CreateAttributes()
        {
            m_attributes = new OllamaPromptAttributes(this);
        }

        #endregion

        #region UI and Context Menu

        /// <summary>
        /// Builds the menu each time it opens, so the model list, the check mark and the history
        /// entries reflect the fields at that moment.
        /// </summary>
        public override void AppendAdditionalMenuItems(System.Windows.Forms.ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            Menu_AppendSeparator(menu);

            var modelMenuItem = new ToolStripMenuItem("Select Model");
            // Without a fetched list only a disabled hint appears; opening the menu does not fetch
            // models by itself.
            if (_availableModels == null || !_availableModels.Any())
            {
                modelMenuItem.DropDownItems.Add("Click 'Refresh Model List' below...", null, (s, e) => { }).Enabled = false;
            }
            else
            {
                foreach (var modelName in _availableModels)
                {
                    // Each lambda captures its own loop variable, so a click sets that specific
                    // model and redraws the header that shows it.
                    var item = new ToolStripMenuItem(modelName, null, (s, e) => {
                        RecordUndoEvent("Set Model Name");
                        _modelName = modelName;
                        OnDisplayExpired(true);
                    });
                    item.Checked = (modelName == _modelName);
                    modelMenuItem.DropDownItems.Add(item);
                }
            }
            menu.Items.Add(modelMenuItem);

            Menu_AppendItem(menu, "Refresh Model List", (s, e) => RefreshModelList());

            Menu_AppendSeparator(menu);
            var historyMenu = new ToolStripMenuItem("View History");
            // Filter for just the user prompts to create the list of items to restore
            var userMessages = _chatHistory.Where(m => m.role == "user").ToList();

            if (userMessages.Any())
            {
                // Iterate in reverse so the most recent item is at the top
                foreach (var userMessage in userMessages.OrderByDescending(m => m.Timestamp))
                {
                    // Entries show only the time of day, newest first.
                    string timestampString = userMessage.Timestamp.ToString("HH:mm:ss");
                    var item = new ToolStripMenuItem(timestampString, null, (s, e) => {
                        // Find the original index of this message in the full history list
                        int originalIndex = _chatHistory.IndexOf(userMessage);
                        // IndexOf looks the message up at click time, so the index matches the
                        // current history. If the entry has since been removed it returns -1,
                        // which RestoreConversation rejects.
                        RestoreConversation(originalIndex);
                    });
                    historyMenu.DropDownItems.Add(item);
                }
            }
            else
            {
                historyMenu.DropDownItems.Add("(No history to show)").Enabled = false;
            }
            menu.Items.Add(historyMenu);
            Menu_AppendItem(menu, "Save Chat History...", (s, e) => SaveHistoryToFile());
            Menu_AppendItem(menu, "Clear Chat History", (s, e) => ClearChatHistory());

            Menu_AppendSeparator(menu);

            // The label shows the current limit so it can be read without opening the dialog.
            Menu_AppendItem(menu, $"Set Chat History Limit ({_historyLimit} messages)...", (s, e) => SetHistoryLimit());

            // Any text confirmed with OK becomes the URL and is recorded as an undo step; a bad
            // value shows up later as a fetch or request error.
            Menu_AppendItem(menu, "Set Ollama Server URL", (s, e) => {
                using (var inputBox = CreateInputDialog("Set Ollama Server URL", "Enter the full URL:", _ollamaUrl))
                {
                    if (inputBox.ShowDialog(Instances.DocumentEditor) == DialogResult.OK)
                    {
                        RecordUndoEvent("Set Ollama URL");
                        _ollamaUrl = inputBox.InputText;
                    }
                }
            });
        }
        // Method to restore a full Q&A pair from history
        private void RestoreConversation(int userPromptIndex)
        {
            // Needs the user entry and a following entry. Example: with 4 messages, index 3
            // returns early because 3 + 1 >= 4, and -1 from a missing entry is also rejected.
            if (userPromptIndex < 0 || userPromptIndex + 1 >= _chatHistory.Count) return;

            var userMessage = _chatHistory[userPromptIndex];
            var assistantMessage = _chatHistory[userPromptIndex + 1];

            // The undo step is recorded before PromptText and _lastResponse change, so undo can
            // bring back their previous values.
            RecordUndoEvent("Restore History Item");

            // Update the UI with the correct string values
            PromptText = userMessage.content;
            _lastResponse = assistantMessage.content;

            RequestCancellation();
            // With the streaming buffer empty, the next solution outputs _lastResponse rather than
            // partial text.
            _currentStreamingResponse = "";
            ExpireSolution(true);
        }
        /// <summary>
        /// Acts only while a request is still running. It cancels the token and keeps whatever text
        /// has streamed as the last response. If the history ends with the pending user message,
        /// that message is removed, and any received text is stored as an assistant message marked
        /// "[stopped]".
        /// </summary>
        public void RequestCancellation()
        {
            if (_ollamaTask != null && !_ollamaTask.IsCompleted)
            {
                // The read loop checks this token after each line it receives and throws;
                // CallOllamaChatApiAsync swallows that, and its finally block still clears the
                // buffer and schedules a solution.
                _cancellationTokenSource?.Cancel();
                // CollectVolatileData_Custom leaves "Stopped" in place instead of resetting it to
                // Ready, so the footer keeps showing it.
                StatusMessage = "Stopped";
                _lastResponse = _currentStreamingResponse;

                if (_chatHistory.LastOrDefault()?.role == "user")
                {
                    _chatHistory.RemoveAt(_chatHistory.Count - 1);
                }
                if (!string.IsNullOrEmpty(_lastResponse))
                {
                    _chatHistory.Add(new Message { role = "assistant", content = _lastResponse + " [stopped]", Timestamp = DateTime.Now });
                }

                OnDisplayExpired(true);
            }
        }
        // Method to set the history limit
        private void SetHistoryLimit()
        {
            using (var inputBox = CreateInputDialog("Set Chat History Limit", "Enter the number of recent messages to send (e.g., 20):", _historyLimit.ToString()))
            {
                if (inputBox.ShowDialog(Instances.DocumentEditor) == DialogResult.OK)
                {
                    // Zero is accepted and means no limit. Negative or non-numeric input leaves
                    // the limit unchanged and shows a warning.
                    if (int.TryParse(inputBox.InputText, out int newLimit) && newLimit >= 0)
                    {
                        RecordUndoEvent("Set History Limit");
                        _historyLimit = newLimit;
                    }
                    else
                    {
                        MessageBox.Show("Please enter a valid non-negative number.", "Invalid Input", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
            }
        }

        // Method to clear the history
        private void ClearChatHistory()
        {
            // The history, the last response and the prompt all reset together, so the next query
            // starts a fresh conversation from the placeholder state.
            _chatHistory.Clear();
            _lastResponse = "";
            PromptText = "Click to type a new prompt.";
            AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "Chat history has been cleared.");
            ExpireSolution(true);

            // This locates the UI component and tells it to reset its visual scroll bar
            if (m_attributes is OllamaPromptAttributes att)
            {
                att.ResetScroll();
            }
        }
        #endregion

        #region UI and Interaction Methods (called from Attributes)

        private void SaveHistoryToFile()
        {
            // An empty history shows a notice and opens no file dialog.
            if (_chatHistory.Count == 0)
            {
                MessageBox.Show("There is no history to save.", "History Empty", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            using (var saveFileDialog = new SaveFileDialog())
            {
                saveFileDialog.Filter = "Text Files (*.txt)|*.txt|All files (*.*)|*.*";
                saveFileDialog.FileName = $"Ollama_Chat_{DateTime.Now:yyyy-MM-dd}.txt";
                saveFileDialog.Title = "Save Chat History";

                if (saveFileDialog.ShowDialog() == DialogResult.OK)
                {
                    try
                    {
                        // Each message becomes its timestamp and upper-cased role on one line,
                        // with the content below. Messages are joined with a ruled divider between
                        // them.
                        var formattedHistory = _chatHistory.Select(msg => $"[{msg.Timestamp:yyyy-MM-dd HH:mm:ss}] {msg.role.ToUpper()}:\n{msg.content}");
                        string historyText = string.Join("\n\n==================================\n\n", formattedHistory);
                        // A write failure, such as a bad path or denied access, is caught below
                        // and shown in a message box instead of escaping to Grasshopper.
                        File.WriteAllText(saveFileDialog.FileName, historyText);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Failed to save file: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Returning early on equal text avoids an empty undo step. This does not expire the
        /// solution, so the output changes only when a query is triggered.
        /// </summary>
        public void UpdatePromptText(string newText)
        {
            if (PromptText == newText) return;
            RecordUndoEvent("Set Prompt Text");
            PromptText = newText;
        }

        /// <summary>
        /// The request is deferred through the flag to CollectVolatileData_Custom, which runs
        /// during the solution that ExpireSolution starts.
        /// </summary>
        public void TriggerOllamaQuery()
        {
            _shouldTriggerQuery = true;
            ExpireSolution(true);
        }

        #endregion

        /// <summary>
        /// GetOllamaModelsAsync catches its own errors and returns null, so a failed fetch leaves
        /// _availableModels null and the menu shows its hint again.
        /// </summary>
        private async void RefreshModelList()
        {
            StatusMessage = "Fetching models...";
            OnDisplayExpired(true);
            _availableModels = await GetOllamaModelsAsync();
            StatusMessage = "Ready";
            OnDisplayExpired(true);
        }

        private async Task<List<string>> GetOllamaModelsAsync()
        {
            var modelNames = new List<string>();
            try
            {
                // Create a request to the /api/tags endpoint, which lists local models
                WebRequest request = WebRequest.Create(_ollamaUrl + "/api/tags");
                request.Method = "GET";
                // For HTTP error status codes GetResponseAsync throws a WebException, which the
                // catch below turns into an error runtime message.
                using (WebResponse response = await request.GetResponseAsync())
                using (Stream responseStream = response.GetResponseStream())
                using (StreamReader reader = new StreamReader(responseStream))
                {
                    string responseFromServer = await reader.ReadToEndAsync();
                    var json = JObject.Parse(responseFromServer);

                    // The API returns a JSON object with a "models" array
                    var modelsArray = json["models"] as JArray;
                    if (modelsArray != null)
                    {
                        foreach (var model in modelsArray)
                        {
                            // Each entry in the array is an object with a "name" property
                            modelNames.Add(model["name"]?.ToString());
                        }
                    }
                }
                // Sorted with the default string comparison so the menu lists models
                // alphabetically.
                modelNames.Sort(); // Alphabetize the list
                return modelNames;
            }
            catch (Exception ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to fetch models: " + ex.Message);
                // Returning null makes the caller overwrite any earlier list, so a failed refresh
                // also clears previously fetched models.
                return null;
            }
        }

        /// <summary>
        /// Runs on every solution of this parameter. It starts a query only when the trigger flag
        /// is set and no request is running, then sets the status from the task state. Each run
        /// replaces the output with one string: the partial streamed text if there is any,
        /// otherwise the last complete response.
        /// </summary>
        protected override void CollectVolatileData_Custom()
        {
            if (_shouldTriggerQuery)
            {
                // The flag is cleared before the checks, so a trigger that is rejected or arrives
                // while a request is running is dropped, not retried later.
                _shouldTriggerQuery = false;
                if (_ollamaTask == null || _ollamaTask.IsCompleted)
                {
                    // Needs a model name and a prompt that is neither blank nor the placeholder;
                    // otherwise a warning is shown and nothing is sent.
                    if (!string.IsNullOrEmpty(_modelName) && !string.IsNullOrWhiteSpace(PromptText) && !PromptText.StartsWith("Click to type"))
                    {
                        StatusMessage = "Processing...";
                        OnDisplayExpired(true);
                        _currentStreamingResponse = ""; // Reset for a new query
                        _cancellationTokenSource = new CancellationTokenSource();
                        // The task is not awaited here. It streams on its own and schedules
                        // further solutions, and each of them re-enters this method to refresh the
                        // status and output.
                        _ollamaTask = CallOllamaChatApiAsync(PromptText, _modelName, _cancellationTokenSource.Token);
                    }
                    else
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Model or Prompt is empty.");
                        StatusMessage = "Ready";
                    }
                }
            }

            if (_ollamaTask != null && !_ollamaTask.IsCompleted)
            {
                StatusMessage = "Processing...";
            }
            else if (_ollamaTask != null && _ollamaTask.IsFaulted)
            {
                // Do not show an error if the user stopped the request.
                if (!(_ollamaTask.Exception.InnerException is TaskCanceledException))
                {
                    // Cancellation is caught inside CallOllamaChatApiAsync, so a stopped task
                    // completes normally. A fault comes from the rethrow in its general catch, and
                    // the error is reported again on each solution while that task remains
                    // current.
                    StatusMessage = "Error";
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, _ollamaTask.Exception?.InnerException?.Message ?? _ollamaTask.Exception.Message);
                }
            }
            else
            {
                // This ensures the "Stopped" message lingers and isn't immediately overwritten
                if (StatusMessage != "Stopped")
                {
                    StatusMessage = "Ready";
                }
            }

            // Example: mid-stream with "Hel" buffered the output is "Hel"; once the request ends
            // the finally block empties the buffer and the output becomes the full _lastResponse.
            string outputToDisplay = string.IsNullOrEmpty(_currentStreamingResponse) ? _lastResponse : _currentStreamingResponse;

            // The data is replaced, not appended, so the parameter carries exactly one item after
            // each run.
            m_data.Clear();
            m_data.Append(new GH_String(outputToDisplay));
        }
        
        /// <summary>
        /// Runs one chat turn. The prompt is added to history first so it is part of the messages
        /// sent, and the assistant reply is added only after the stream finishes. On a failure
        /// other than cancellation the pending user entry is removed and the exception is rethrown
        /// so the task faults.
        /// </summary>
        private async Task CallOllamaChatApiAsync(string prompt, string model, CancellationToken cancellationToken)
        {
            try
            {
                _chatHistory.Add(new Message { role = "user", content = prompt, Timestamp = DateTime.Now });

                // Without a limit the live list itself is serialized; with a limit a trimmed copy
                // is sent. Example: 30 messages with a limit of 20 sends the messages at indices
                // 10 to 29.
                var messagesToSend = _chatHistory;
                if (_historyLimit > 0 && _chatHistory.Count > _historyLimit)
                {
                    messagesToSend = _chatHistory.Skip(_chatHistory.Count - _historyLimit).ToList();
                }

                // The anonymous object serializes to model, messages and stream fields, and each
                // Message contributes role, content and Timestamp.
                var requestData = new { model = model, messages = messagesToSend, stream = true }; // Stream is always true
                string jsonData = JsonConvert.SerializeObject(requestData);
                byte[] byteArray = Encoding.UTF8.GetBytes(jsonData);
                WebRequest request = WebRequest.Create(_ollamaUrl + "/api/chat");
                request.Method = "POST";
                request.ContentType = "application/json";
                request.ContentLength = byteArray.Length;

                using (Stream dataStream = await request.GetRequestStreamAsync())
                {
                    // The token is passed to the body write; GetResponseAsync below takes no
                    // token.
                    await dataStream.WriteAsync(byteArray, 0, byteArray.Length, cancellationToken);
                }

                using (WebResponse response = await request.GetResponseAsync())
                using (Stream responseStream = response.GetResponseStream())
                using (StreamReader reader = new StreamReader(responseStream))
                {
                    string line;
                    // The reply is read as newline-delimited JSON: each line is parsed as one
                    // object holding a message.content fragment and a done flag.
                    while ((line = await reader.ReadLineAsync()) != null)
                    {
                        // Checked once per received line, so a stop takes effect when the next
                        // line arrives.
                        cancellationToken.ThrowIfCancellationRequested();
                        if (string.IsNullOrWhiteSpace(line)) continue;

                        JObject responseJson = JObject.Parse(line);
                        var message = responseJson["message"];
                        // A line without message content gives null, and appending null to a
                        // string leaves it unchanged.
                        string token = message?["content"]?.ToString();
                        
                        _currentStreamingResponse += token;

                        // Each token schedules a solution 1 ms later that expires this parameter
                        // without an immediate recompute, so the canvas shows the text as it
                        // grows.
                        OnPingDocument()?.ScheduleSolution(1, doc => ExpireSolution(false));

                        // A true done flag ends reading even if the connection stays open; a
                        // stream that simply closes also ends the loop.
                        if (responseJson["done"]?.Value<bool>() == true)
                        {
                            break;
                        }
                    }
                }

                // After the loop, assign the full response to the history variable.
                _lastResponse = _currentStreamingResponse;
                // The reply is stored only after the stream completes, so it follows the user
                // entry added at the start of this call.
                _chatHistory.Add(new Message { role = "assistant", content = _lastResponse, Timestamp = DateTime.Now });
            }
            catch (OperationCanceledException)
            {
                // This is expected when the request is cancelled. Swallow the exception.
                // The state is already handled by RequestCancellation().
            }
            catch (Exception ex)
            {
                // The error text becomes the visible output, and removing the trailing user entry
                // keeps the failed prompt out of later context.
                _lastResponse = "Error: " + ex.Message;
                if (_chatHistory.LastOrDefault()?.role == "user")
                {
                    _chatHistory.RemoveAt(_chatHistory.Count - 1);
                }
                StatusMessage = "Error";
                // Rethrowing faults the task, which is how CollectVolatileData_Custom sees the
                // error and reports it.
                throw;
            }
            finally
            {
                // Runs on success, cancellation and error. Clearing the buffer makes the output
                // fall back to _lastResponse, and the final scheduled solution recomputes so the
                // status and downstream components update.
                _currentStreamingResponse = "";
                _cancellationTokenSource?.Dispose();
                OnPingDocument()?.ScheduleSolution(1, doc => ExpireSolution(true));
            }
        }

        /// <summary>
        /// History is stored as a single JSON string and is written only when it has entries.
        /// </summary>
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            writer.SetString("PromptText", PromptText);
            writer.SetString("OllamaURL", _ollamaUrl);
            writer.SetString("ModelName", _modelName);
            writer.SetString("LastResponse", _lastResponse);

            if (_chatHistory != null && _chatHistory.Any())
            {
                string historyJson = JsonConvert.SerializeObject(_chatHistory);
                writer.SetString("ChatHistoryJson", historyJson);
            }
            writer.SetInt32("HistoryLimit", _historyLimit);
            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            string promptTextValue = null;
            if (reader.TryGetString("PromptText", ref promptTextValue))
            {
                // Each key is read only if present; TryGetString with a ref field leaves the
                // field's current value when the key is missing.
                PromptText = promptTextValue;
            }
            reader.TryGetString("OllamaURL", ref _ollamaUrl);
            reader.TryGetString("ModelName", ref _modelName);
            reader.TryGetString("LastResponse", ref _lastResponse);

            string json = null;
            if (reader.TryGetString("ChatHistoryJson", ref json))
            {
                try
                {
                    // Malformed JSON, or JSON that gives null, falls back to an empty history
                    // instead of failing the whole read.
                    _chatHistory = JsonConvert.DeserializeObject<List<Message>>(json) ?? new List<Message>();
                }
                catch
                {
                    _chatHistory = new List<Message>();
                }
            }
            // Read after the history so that an absent key keeps the current limit.
            reader.TryGetInt32("HistoryLimit", ref _historyLimit);
            return base.Read(reader);
        }

        #region UI Helper Methods

        private InputDialogForm CreateInputDialog(string title, string label, string currentValue)
        {
            return new InputDialogForm(title, label, currentValue);
        }

        /// <summary>
        /// Minimal modal text prompt. Enter triggers OK and Escape triggers Cancel through
        /// AcceptButton and CancelButton, and callers read InputText after ShowDialog returns OK.
        /// </summary>
        private class InputDialogForm : Form
        {
            private TextBox txtInput;
            public string InputText => txtInput.Text;

            public InputDialogForm(string title, string label, string currentValue)
            {
                this.Text = title;
                this.Size = new System.Drawing.Size(400, 150);
                this.StartPosition = FormStartPosition.CenterParent;
                this.FormBorderStyle = FormBorderStyle.FixedDialog;
                this.MaximizeBox = false;
                this.MinimizeBox = false;
                this.ShowInTaskbar = false;

                Label lbl = new Label() { Text = label, Location = new System.Drawing.Point(10, 20), Size = new System.Drawing.Size(360, 20) };
                txtInput = new TextBox() { Text = currentValue, Location = new System.Drawing.Point(10, 45), Size = new System.Drawing.Size(360, 20) };
                Button btnOk = new Button() { Text = "OK", DialogResult = System.Windows.Forms.DialogResult.OK, Location = new System.Drawing.Point(225, 75), Size = new System.Drawing.Size(75, 25) };
                Button btnCancel = new Button() { Text = "Cancel", DialogResult = System.Windows.Forms.DialogResult.Cancel, Location = new System.Drawing.Point(305, 75), Size = new System.Drawing.Size(75, 25) };

                this.Controls.AddRange(new Control[] { lbl, txtInput, btnOk, btnCancel });
                this.AcceptButton = btnOk;
                this.CancelButton = btnCancel;
            }
        }

        #endregion

        #region Attributes Class
        /// <summary>
        /// Draws the chat panel as a header, an editable prompt area with its own scroll bar, and a
        /// footer with the status and a Send/Stop button. Mouse input goes to grip dragging, the
        /// button or an in-place text editor.
        /// </summary>
        public class OllamaPromptAttributes : GH_ResizableAttributes<OllamaPromptParam>
        {
            private const int HEADER_HEIGHT = 20;
            private const int FOOTER_HEIGHT = 22;
            private const int BOTTOM_PADDING = 4;
            private const int SCROLLBAR_WIDTH = 10;
            private RectangleF _headerBounds, _bodyBounds, _footerBounds, _sendButtonBounds;
            private bool _isButtonPressed = false;
            private TextBox _inputBox;
            private GH_Canvas _canvas;
            /// <summary>
            /// Runs from 0 (text at the top) to 1 (end of the overflow shown); drawing maps it to
            /// both the text offset and the grip position.
            /// </summary>
            private float _scrollRatio = 0f;
            private RectangleF _scrollBarBounds, _scrollGripBounds;
            /// <summary>
            /// Height of the prompt text wrapped to the content width, measured in Layout and used
            /// by both text scrolling and grip sizing.
            /// </summary>
            private float _totalContentHeight;
            private bool _isDraggingGrip = false;
            /// <summary>
            /// Drag start point and starting ratio let each mouse move compute the ratio from the
            /// total drag distance instead of adding small steps.
            /// </summary>
            private PointF _dragStartPoint;
            private float _dragStartScrollRatio;
            public OllamaPromptAttributes(OllamaPromptParam owner) : base(owner)
            {
                // Starting size of 250 by 150; resizing is handled by the resizable base class
                // within MinimumSize.
                Bounds = new RectangleF(0, 0, 250, 150);
            }
            
            public void ResetScroll()
            {
                _scrollRatio = 0f;
            }

            protected override System.Drawing.Size MinimumSize => new System.Drawing.Size(120, 80);
            protected override Padding SizingBorders => new Padding(6);
            public override bool HasInputGrip => false;
            public override bool TooltipEnabled => false;

            /// <summary>
            /// Recomputes the header, body, footer and button rectangles from Bounds. It then
            /// measures the prompt wrapped to the content width to decide whether a scroll bar is
            /// needed.
            /// </summary>
            protected override void Layout()
            {
                base.Layout();
                RectangleF canvasBounds = GH_Convert.ToRectangle(Bounds);
                
                _headerBounds = new RectangleF(canvasBounds.X, canvasBounds.Y, canvasBounds.Width, HEADER_HEIGHT);
                // The footer sits above a bottom padding strip, and the body fills the gap between
                // header and footer. Example: at the default height of 150 the header spans 0 to
                // 20, the footer 124 to 146 and the body 20 to 124.
                _footerBounds = new RectangleF(canvasBounds.X, canvasBounds.Bottom - FOOTER_HEIGHT - BOTTOM_PADDING, canvasBounds.Width, FOOTER_HEIGHT);
                _bodyBounds = new RectangleF(canvasBounds.X, canvasBounds.Y + HEADER_HEIGHT, canvasBounds.Width, _footerBounds.Top - (canvasBounds.Y + HEADER_HEIGHT));
                // The button is 80 wide, 5 from the footer's right edge and inset 2 from its top
                // and bottom.
                _sendButtonBounds = new RectangleF(_footerBounds.Right - 85, _footerBounds.Y + 2, 80, FOOTER_HEIGHT - 4);

                // --- Scroll bar layout logic ---
                RectangleF contentArea = _bodyBounds;
                contentArea.Inflate(-3, -3);

                // A throwaway 1x1 bitmap provides a Graphics object for measuring, because Layout
                // gets no render Graphics.
                using (Bitmap bmp = new Bitmap(1, 1))
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    SizeF measuredSize = g.MeasureString(Owner.PromptText, GH_FontServer.Standard, (int)contentArea.Width);
                    _totalContentHeight = measuredSize.Height;
                }

                bool scrollBarNeeded = _totalContentHeight > contentArea.Height;
                if (scrollBarNeeded)
                {
                    _scrollBarBounds = new RectangleF(contentArea.Right - SCROLLBAR_WIDTH, contentArea.Top, SCROLLBAR_WIDTH, contentArea.Height);
                }
                else
                {
                    _scrollBarBounds = RectangleF.Empty;
                    // When the text fits, the ratio is reset so the text is drawn from the top and
                    // any later overflow starts unscrolled.
                    _scrollRatio = 0;
                }
            }

            /// <summary>
            /// Only the Objects channel gets custom drawing; other channels go to the base. The
            /// drawing order is shadow, transparent capsule for the output grip, white panel,
            /// header, prompt text, then footer.
            /// </summary>
            protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
            {
                if (channel != GH_CanvasChannel.Objects)
                {
                    base.Render(canvas, graphics, channel);
                    return;
                }

                using (var shadowBrush = new SolidBrush(Color.FromArgb(30, 0, 0, 0)))
                using (var shadowPath = CreateRoundedRectanglePath(new RectangleF(
                    Bounds.X + 2.5f,
                    Bounds.Y + 2.5f,
                    Bounds.Width,
                    Bounds.Height), 6f))
                {
                    if (Bounds.Width > 0 && Bounds.Height > 0) graphics.FillPath(shadowBrush, shadowPath);
                }

                // The transparent capsule is drawn only so the standard output grip appears on the
                // panel.
                var capsule = GH_Capsule.CreateCapsule(Bounds, GH_Palette.Transparent, 0, 0);
                capsule.AddOutputGrip(OutputGrip);
                capsule.Render(graphics, Color.Transparent);
                capsule.Dispose();

                DrawCustomCapsule(graphics);
                DrawHeader(graphics);
                // While the text box is open it covers the body, so the static prompt text is not
                // drawn underneath it.
                if (_inputBox == null)
                {
                    DrawPromptDisplay(graphics);
                }
                DrawFooter(graphics);
            }

            private void DrawCustomCapsule(Graphics graphics)
            {
                RectangleF canvasBounds = Bounds;
                canvasBounds.Inflate(-0.5f, -0.5f);

                using (var bgBrush = new SolidBrush(Color.White))
                using (var bgPath = CreateRoundedRectanglePath(canvasBounds, 4f))
                {
                    graphics.FillPath(bgBrush, bgPath);
                }

                // A blue border marks the selected state; otherwise the border is gray.
                Color borderColor = Selected ? Color.FromArgb(0, 120, 215) : Color.FromArgb(180, 180, 180);
                using (var borderPen = new Pen(borderColor, 1.0f))
                using (var borderPath = CreateRoundedRectanglePath(canvasBounds, 4f))
                {
                    graphics.DrawPath(borderPen, borderPath);
                }
            }

            private void DrawHeader(Graphics graphics)
            {
                // A nested class can read the owner's private _modelName directly.
                string headerText = Owner.NickName + " (" + Owner._modelName + ")";
                graphics.DrawString(headerText, GH_FontServer.StandardBold, Brushes.Black, _headerBounds, GH_TextRenderingConstants.CenterCenter);
            }

            private void DrawPromptDisplay(Graphics graphics)
            {
                RectangleF contentArea = _bodyBounds;
                contentArea.Inflate(-3, -3);

                using (var bgBrush = new SolidBrush(Color.LightYellow))
                {
                    graphics.FillRectangle(bgBrush, contentArea);
                }
                using (var borderPen = new Pen(Color.FromArgb(170, 170, 170), 0.5f))
                {
                    graphics.DrawRectangle(borderPen, contentArea.X, contentArea.Y, contentArea.Width, contentArea.Height);
                }

                RectangleF textArea = contentArea;
                if (!_scrollBarBounds.IsEmpty)
                {
                    // The scroll bar width is removed from the text area only when a bar exists,
                    // so the text does not run under it.
                    textArea.Width -= SCROLLBAR_WIDTH;
                }
                textArea.Inflate(-2, -2); // Apply inner padding for text

                float textOffset = 0;
                if (!_scrollBarBounds.IsEmpty)
                {
                    // Moves the text up by the overflow times the ratio. Example: 200 px of text
                    // in a 100 px area at ratio 0.5 moves up 50 px.
                    textOffset = -(_totalContentHeight - textArea.Height) * _scrollRatio;
                }

                RectangleF textLayoutRect = new RectangleF(textArea.X, textArea.Y + textOffset, textArea.Width, _totalContentHeight);

                // Saving the graphics state lets Restore remove the clip, so the scroll bar and
                // footer drawn later are not cut to the text area.
                var originalClip = graphics.Save();
                graphics.SetClip(textArea);

                // The placeholder is drawn gray, using the same prefix test as the rest of the
                // class.
                using (var textBrush = new SolidBrush(Owner.PromptText.StartsWith("Click to type") ? Color.Gray : Color.Black))
                using (var textFormat = new StringFormat()
                {
                    Alignment = StringAlignment.Near,
                    LineAlignment = StringAlignment.Near,
                    Trimming = StringTrimming.Word
                })
                {
                    graphics.DrawString(Owner.PromptText, GH_FontServer.Standard, textBrush, textLayoutRect, textFormat);
                }

                graphics.Restore(originalClip);
                // Grip sizing uses the content area height as the visible portion of the text.
                RenderScrollBar(graphics, contentArea); // Pass full contentArea so the bar code can find its rect
            }

            private void DrawFooter(Graphics graphics)
            {
                // Status Label
                RectangleF statusLabelBounds = new RectangleF(_footerBounds.X + 5, _footerBounds.Y, _footerBounds.Width - _sendButtonBounds.Width - 10, _footerBounds.Height);
                graphics.DrawString("Status: " + Owner.StatusMessage, GH_FontServer.Standard, Brushes.DimGray, statusLabelBounds, GH_TextRenderingConstants.NearCenter);

                // Send Button
                string buttonText = (Owner.StatusMessage == "Processing...") ? "Stop" : "Send";

                // Moving the pressed button down 1 px while its shadow is omitted gives a
                // pushed-in look.
                var offset = _isButtonPressed ? 1f : 0f;
                var currentButtonBounds = new RectangleF(
                    _sendButtonBounds.X,
                    _sendButtonBounds.Y + offset, // Shift by 1px if pressed
                    _sendButtonBounds.Width,
                    _sendButtonBounds.Height
                );
                using (var roundedPath = CreateRoundedRectanglePath(currentButtonBounds, 8f))
                {
                    // 1. Draw the subtle SHADOW FIRST (so it falls BEHIND the button tips facing us)
                    if (!_isButtonPressed)
                    {
                        // The shadow uses the unshifted bounds and is drawn first, so the button
                        // face covers all of it except a 1.5 px lip below.
                        RectangleF shadowBounds = _sendButtonBounds;
                        shadowBounds.Offset(0, 1.5f); // Slightly lower the Y offset
                        
                        using (var shadowBrush = new SolidBrush(Color.FromArgb(35, 0, 0, 0)))
                        using (var shadowPath = CreateRoundedRectanglePath(shadowBounds, 8f))
                        {
                            graphics.FillPath(shadowBrush, shadowPath);
                        }
                    }
                    
                    // 2. Draw the MAIN BACKGROUND on top of the shadow
                    using (var bgBrush = new LinearGradientBrush(currentButtonBounds, ControlPaint.Light(Color.White, 0.1f), ControlPaint.Dark(Color.White, 0.1f), LinearGradientMode.Vertical))
                    using (var borderPen = new Pen(ControlPaint.Dark(Color.White, 0.3f), 1f))
                    {
                        graphics.FillPath(bgBrush, roundedPath);
                        graphics.DrawPath(borderPen, roundedPath);
                    }
                }
                
                using (var textFormat = new StringFormat() { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
                {
                    graphics.DrawString(buttonText, GH_FontServer.Standard, Brushes.Black, currentButtonBounds, textFormat);
                }
            }
            /// <summary>
            /// The grip height is the visible fraction of the text times the bar height, at least
            /// 10 px, and it is positioned with the same ratio as the text. Example: 100 px visible
            /// of 400 px content on a 100 px bar gives a 25 px grip whose top sits 37.5 px down at
            /// ratio 0.5.
            /// </summary>
            private void RenderScrollBar(Graphics graphics, RectangleF textArea)
            {
                // Reset on every pass so that with no scroll bar a click cannot hit a grip
                // rectangle left from an earlier frame.
                _scrollGripBounds = Rectangle.Empty; // Reset for each render pass
                if (_scrollBarBounds.IsEmpty) return;

                // Draw the background of the scrollbar
                using (var bgBrush = new SolidBrush(Color.FromArgb(SCROLLBAR_WIDTH, Color.Black)))
                {
                    graphics.FillRectangle(bgBrush, _scrollBarBounds);
                }

                // Calculate grip size and position
                float gripHeight = (textArea.Height / _totalContentHeight) * _scrollBarBounds.Height;
                if (gripHeight < 10) gripHeight = 10; // Minimum grip height

                float gripY = _scrollBarBounds.Top + (_scrollBarBounds.Height - gripHeight) * _scrollRatio;
                _scrollGripBounds = new RectangleF(_scrollBarBounds.Left, gripY, _scrollBarBounds.Width, gripHeight);

                // Draw the grip
                using (var gripBrush = new SolidBrush(_isDraggingGrip ? Color.FromArgb(160, Color.Black) : Color.FromArgb(120, Color.Black)))
                {
                    RectangleF drawGripArea = _scrollGripBounds; // Create a copy to modify
                    drawGripArea.Inflate(-1, -1);
                    // The grip is drawn 1 px inside its hit rectangle on each side, so clicks near
                    // its edge still count.
                    graphics.FillRectangle(gripBrush, drawGripArea);
                }
            }
            /// <summary>
            /// Builds a closed path from the top-left corner clockwise, adding a quarter arc of
            /// diameter 2 x radius at each corner whose flag is true. A radius of zero or less
            /// gives a plain rectangle.
            /// </summary>
            private GraphicsPath CreateRoundedRectanglePath(RectangleF rect, float radius, bool tl = true, bool tr = true, bool bl = true, bool br = true)
            {
                GraphicsPath path = new GraphicsPath();
                if (radius <= 0)
                {
                    path.AddRectangle(rect);
                    return path;
                }
                float d = radius * 2;
                RectangleF arc = new RectangleF(rect.Location, new SizeF(d, d));

                if (tl) path.AddArc(arc, 180, 90); else path.AddLine(new PointF(rect.Left, rect.Top + radius), rect.Location);

                arc.X = rect.Right - d;
                if (tr) path.AddArc(arc, 270, 90); else path.AddLine(new PointF(rect.Right, rect.Top), new PointF(rect.Right, rect.Top + radius));

                arc.Y = rect.Bottom - d;
                if (br) path.AddArc(arc, 0, 90); else path.AddLine(new PointF(rect.Right, rect.Bottom - radius), new PointF(rect.Right, rect.Bottom));

                arc.X = rect.Left;
                if (bl) path.AddArc(arc, 90, 90); else path.AddLine(new PointF(rect.Left, rect.Bottom), new PointF(rect.Left, rect.Bottom - radius));

                path.CloseFigure();
                return path;
            }

            // --- INTERACTIVITY RESPONSES ---
            public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
            {
                // Checks run in this order: grip, button, content area. The grip must come first
                // because it lies inside the content area.
                if (e.Button == MouseButtons.Left)
                {
                    // 1. Check if the user clicked on the scroll bar grip to start dragging
                    if (!_scrollBarBounds.IsEmpty && _scrollGripBounds.Contains(e.CanvasLocation))
                    {
                        _isDraggingGrip = true;
                        _dragStartPoint = e.CanvasLocation;
                        _dragStartScrollRatio = _scrollRatio;
                        sender.Refresh(); // Refresh to show the grip in its "active" (darker) state
                        return GH_ObjectResponse.Handled;
                    }

                    // 2. Check if the user clicked on the send/stop button
                    if (_sendButtonBounds.Contains(e.CanvasLocation))
                    {
                        // Only the pressed state is set here; the send or stop action waits for
                        // mouse-up over the button.
                        _isButtonPressed = true;
                        sender.Refresh(); // Trigger a repaint to show "pressed" state
                        return GH_ObjectResponse.Handled;
                    }

                    // 3. Check if the user clicked on the input/display text area to open the editor
                    RectangleF contentArea = _bodyBounds;
                    contentArea.Inflate(-3, -3); // Use the full content area without padding for this check
                    if (contentArea.Contains(e.CanvasLocation))
                    {
                        // A click anywhere in the content area that misses the grip opens the
                        // editor, including clicks on the scroll track.
                        ShowTextInputBox(sender);
                        return GH_ObjectResponse.Capture; // Capture the mouse to allow for other interactions
                    }
                }
                return base.RespondToMouseDown(sender, e);
            }

            /// <summary>
            /// Turns vertical drag distance into a ratio change over the track length left after
            /// the grip. Example: a 90 px bar with a 30 px grip leaves 60 px, so a 15 px drag adds
            /// 0.25 to the starting ratio.
            /// </summary>
            public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
            {
                if (_isDraggingGrip)
                {
                    float deltaY = e.CanvasLocation.Y - _dragStartPoint.Y;
                    float scrollableHeight = _scrollBarBounds.Height - _scrollGripBounds.Height;

                    // A grip as tall as the bar leaves no track, so dividing by it is skipped and
                    // the ratio stays the same.
                    if (scrollableHeight <= 0) return GH_ObjectResponse.Capture;

                    float deltaRatio = deltaY / scrollableHeight;
                    _scrollRatio = _dragStartScrollRatio + deltaRatio;

                    // Clamp ratio
                    if (_scrollRatio < 0f) _scrollRatio = 0f;
                    if (_scrollRatio > 1f) _scrollRatio = 1f;

                    sender.Refresh();
                    return GH_ObjectResponse.Capture;
                }
                return base.RespondToMouseMove(sender, e);
            }

            /// <summary>
            /// A click counts only if the release is still over the button; releasing elsewhere
            /// just clears the pressed look. The action is chosen from the status at release time.
            /// </summary>
            public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
            {
                if (_isDraggingGrip)
                {
                    _isDraggingGrip = false;
                    sender.Refresh(); // Refresh to show grip in its normal state
                    return GH_ObjectResponse.Release;
                }
                if (_isButtonPressed)
                {
                    _isButtonPressed = false;
                    if (_sendButtonBounds.Contains(e.CanvasLocation))
                    {
                        sender.Refresh();

                        if (Owner.StatusMessage == "Processing...")
                        {
                            Owner.RequestCancellation();
                        }
                        else
                        {
                            Owner.TriggerOllamaQuery();
                        }
                        return GH_ObjectResponse.Capture;
                    }
                    else
                    {
                        sender.Refresh();
                        return GH_ObjectResponse.Release;
                    }
                }
                return base.RespondToMouseUp(sender, e);
            }

            public override GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e)
            {
                // Double clicks are claimed here so the base handler does not act on them.
                return GH_ObjectResponse.Capture;
            }

            #region In-Place Text Editor Methods
            /// <summary>
            /// Places a TextBox over the content area on the canvas control, and only one can exist
            /// at a time. The box follows pans and zooms through ViewportChanged, which is
            /// unsubscribed when the box is destroyed or disposed.
            /// </summary>
            public void ShowTextInputBox(GH_Canvas canvas)
            {
                if (_inputBox != null) return;
                _canvas = canvas;
                _canvas.ViewportChanged += Canvas_ViewportChanged;

                _inputBox = new TextBox()
                {
                    Text = Owner.PromptText.StartsWith("Click to type") ? "" : Owner.PromptText,
                    BorderStyle = BorderStyle.FixedSingle,
                    BackColor = Color.LightYellow,
                    Multiline = true, WordWrap = true, AcceptsReturn = true,
                    ScrollBars = ScrollBars.Vertical,
                    AutoSize = false,
                    Font = GH_FontServer.Standard
                };

                // Position and font are set before the box is added, so it first appears at the
                // right place and scale.
                UpdateTextInputBoxTransform();

                _inputBox.KeyDown += InputBox_KeyDown;
                _inputBox.LostFocus += InputBox_LostFocus;
                _inputBox.Disposed += (s, ev) => {
                    if (_canvas != null) _canvas.ViewportChanged -= Canvas_ViewportChanged;
                };

                canvas.Controls.Add(_inputBox);
                _inputBox.Focus();
                _inputBox.SelectAll();
            }

            /// <summary>
            /// Ctrl+Enter commits and sends. Plain Enter inserts a newline because AcceptsReturn is
            /// set, and Escape closes the box without storing the edit.
            /// </summary>
            private void InputBox_KeyDown(object sender, KeyEventArgs e)
            {
                if (e.KeyCode == Keys.Return && e.Control) // Ctrl+Enter sends
                {
                    CommitTextAndTriggerQuery();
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
                if (_inputBox == null) return;
                // Leaving the box stores the text, and blank text turns back into the placeholder.
                Owner.UpdatePromptText(string.IsNullOrWhiteSpace(_inputBox.Text) ? "Click to type a new prompt." : _inputBox.Text);
                DestroyInputBox();
            }

            private void CommitTextAndTriggerQuery()
            {
                if (_inputBox == null) return;
                Owner.UpdatePromptText(string.IsNullOrWhiteSpace(_inputBox.Text) ? "Click to type a new prompt." : _inputBox.Text);
                DestroyInputBox();
                // The prompt is stored before the trigger, so the query started by the next
                // solution reads the new text.
                Owner.TriggerOllamaQuery();
            }

            private void DestroyInputBox()
            {
                if (_inputBox == null) return;
                // _inputBox is set to null before the control is removed, so any LostFocus raised
                // during removal finds null and returns without committing a discarded edit.
                var boxToDispose = _inputBox;
                _inputBox = null;
                if (_canvas != null)
                {
                    _canvas.ViewportChanged -= Canvas_ViewportChanged;
                    boxToDispose.Parent?.Controls.Remove(boxToDispose);
                    _canvas = null;
                }
                boxToDispose.Dispose();
                // Redraws so the static prompt text appears again in place of the closed box.
                Owner.OnDisplayExpired(true);
            }

            private void Canvas_ViewportChanged(object sender, GH_CanvasViewportChangedEventArgs e)
            {
                UpdateTextInputBoxTransform();
            }

            /// <summary>
            /// Projects the content rectangle from canvas to control coordinates and scales the
            /// font with zoom, with a floor of 6. Example: at zoom 0.5, 8.5 x 0.5 = 4.25 is raised
            /// to 6.
            /// </summary>
            private void UpdateTextInputBoxTransform()
            {
                if (_inputBox == null || _canvas == null) return;
                RectangleF contentArea = _bodyBounds;
                contentArea.Inflate(-3, -3);
                Rectangle screenBounds = GH_Convert.ToRectangle(_canvas.Viewport.ProjectRectangle(contentArea));
                float baseFontSize = 8.5f;
                float scaledFontSize = baseFontSize * _canvas.Viewport.Zoom;
                if (scaledFontSize < 6) scaledFontSize = 6;
                _inputBox.Font = new Font(GH_FontServer.Standard.FontFamily, scaledFontSize);
                _inputBox.Bounds = screenBounds;
            }
            #endregion
        }
        #endregion
    }
}
