/*
 * Persists two lists in Grasshopper's settings store: a history of recent commands and the user's
 * named custom prompts. Each list is flattened into one newline-separated string under its own
 * key. Every read parses the stored string again and every write replaces it whole, so saving
 * means passing back the complete list. PromptProcessor reads the custom prompts on each prompt it
 * runs and adds each executed built-in command to the history.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.Kernel;

namespace NorriNex
{
    public static class PromptHistoryManager
    {
        private const string HistorySettingsKey = "NorriNex.PromptHistory";
        private const int MaxHistorySize = 25;
        private const char HistorySeparator = '\n';

        public static List<string> GetHistory()
        {
            string historyString = Grasshopper.Instances.Settings.GetValue(HistorySettingsKey, string.Empty);
            if (string.IsNullOrEmpty(historyString))
            {
                return new List<string>();
            }
            return historyString.Split(new[] { HistorySeparator }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        public static void AddToHistory(string prompt)
        {
            if (string.IsNullOrWhiteSpace(prompt)) return;

            List<string> history = GetHistory();
            // Duplicates are matched ignoring case, so running "Range(0,5)" after "range(0,5)"
            // moves that entry to the top with the newer spelling instead of adding a second one.
            history.RemoveAll(p => p.Equals(prompt, StringComparison.OrdinalIgnoreCase));
            history.Insert(0, prompt);
            if (history.Count > MaxHistorySize)
            {
                // Newest entries are at the front, so Take keeps the 25 most recent and drops the
                // oldest.
                history = history.Take(MaxHistorySize).ToList();
            }

            string newHistoryString = string.Join(HistorySeparator.ToString(), history);
            Grasshopper.Instances.Settings.SetValue(HistorySettingsKey, newHistoryString);
        }
    }

    public static class CustomPromptManager
    {
        private const string CustomPromptsSettingsKey = "NorriNex.CustomPrompts";
        private const char PromptSeparator = '\n';
        private const char NameValueSeparator = '|';

        public static List<CustomPrompt> GetCustomPrompts()
        {
            var prompts = new List<CustomPrompt>();
            string storedData = Grasshopper.Instances.Settings.GetValue(CustomPromptsSettingsKey, string.Empty);

            if (string.IsNullOrEmpty(storedData))
            {
                return prompts;
            }

            var pairs = storedData.Split(new[] { PromptSeparator }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var pair in pairs)
            {
                // Splitting into at most two parts breaks only at the first '|', so a value may
                // itself contain '|'. Lines without any '|' are skipped.
                var parts = pair.Split(new[] { NameValueSeparator }, 2);
                if (parts.Length == 2)
                {
                    prompts.Add(new CustomPrompt(parts[0], parts[1]));
                }
            }
            // Sorted by name with the default string comparison, so callers never see the stored
            // order.
            return prompts.OrderBy(p => p.Name).ToList();
        }

        public static void SaveCustomPrompts(List<CustomPrompt> prompts)
        {
            var sb = new System.Text.StringBuilder();
            foreach (var p in prompts)
            {
                if (!string.IsNullOrWhiteSpace(p.Name))
                {
                    // Names lose '|' and newline characters, which become spaces, so they can't
                    // break the name|value line format. Values lose only newlines, since reading
                    // splits on the first '|' alone. Entries with blank names are not written.
                    string cleanName = p.Name.Replace(NameValueSeparator, ' ').Replace(PromptSeparator, ' ').Trim();
                    string cleanValue = p.Value.Replace(PromptSeparator, ' ').Trim();
                    sb.Append(cleanName).Append(NameValueSeparator).Append(cleanValue).Append(PromptSeparator);
                }
            }
            Grasshopper.Instances.Settings.SetValue(CustomPromptsSettingsKey, sb.ToString());
        }
    }
}
