/*
 * Grasshopper component that reads a set of numeric ranges from whatever feeds its single input
 * and samples each range at a per-range number of evenly spaced values. It outputs every
 * combination of those samples, one tree branch per combination. SolveInstance picks the ranges,
 * rebuilds Items while carrying step counts over by name, and then feeds the sampled arrays to
 * GetCartesianProductDouble. Items is the shared state: the custom attributes, the CSV export
 * menu, and Write/Read all use it. Read restores only names and step counts, and the next solution
 * reapplies them.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GH_IO.Serialization;

namespace NorriNex
{
    public class CombinationGeneratorComponent : GH_Component
    {
        /// <summary>
        /// One entry per range from the last solution, in source order. It supplies the CSV header
        /// names, and its Steps values survive a re-solve whenever a range name repeats.
        /// </summary>
        public List<CombinationGeneratorItem> Items { get; private set; } = new List<CombinationGeneratorItem>();

        public CombinationGeneratorComponent()
          : base("Combination Generator", "ComboGen",
              "Generates combinations from a Multi-Slider, Configurator, or DataTree.",
              "Wizard", "C | Controls")
        {
        }

        public override Guid ComponentGuid => new Guid("050A0A48-FBD0-4994-9687-5E83CCBBCB17");
        public override GH_Exposure Exposure => GH_Exposure.primary;
        protected override Bitmap Icon => Properties.Resources.wcomb;

        public override void CreateAttributes()
        {
            m_attributes = new CombinationGeneratorAttributes(this);
        }

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            Menu_AppendSeparator(menu);
            Menu_AppendItem(menu, "Save Combinations to CSV...", Menu_SaveToCsv_Clicked);
        }

        private void Menu_SaveToCsv_Clicked(object sender, EventArgs e)
        {
            // Exports the output of the last solution rather than recomputing anything. If nothing
            // has been computed, a warning is shown and no dialog opens.
            var outputParam = Params.Output[0];
            if (outputParam == null || outputParam.VolatileData.IsEmpty)
            {
                MessageBox.Show("There is no data to save. Please ensure the component has run successfully.", "No Data", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            using (var sfd = new SaveFileDialog())
            {
                sfd.Filter = "CSV File (*.csv)|*.csv|All files (*.*)|*.*";
                sfd.FileName = "combinations.csv";
                sfd.Title = "Save Combinations as CSV";

                if (sfd.ShowDialog() == DialogResult.OK)
                {
                    try
                    {
                        var csvContent = new System.Text.StringBuilder();

                        // CSV quoting wraps a value in double quotes and doubles any embedded
                        // quote, so a name a"b becomes "a""b".
                        System.Func<string, string> quote = s => "\"" + s.Replace("\"", "\"\"") + "\"";

                        // The header row comes from Items, so its column order matches the value
                        // order inside each branch, which SolveInstance writes in Items order.
                        var headers = Items.Select(item => quote(item.Name));
                        csvContent.AppendLine(string.Join(",", headers));

                        var tree = outputParam.VolatileData;
                        // Each branch is one combination and becomes one CSV row, in tree path
                        // order.
                        foreach (var path in tree.Paths)
                        {
                            var branch = tree.get_Branch(path);
                            var values = branch.Cast<IGH_Goo>().Select(goo => goo.ToString());
                            csvContent.AppendLine(string.Join(",", values));
                        }

                        File.WriteAllText(sfd.FileName, csvContent.ToString());
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show($"Error saving file: {ex.Message}", "CSV Export Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Source", "Source", "Connect a Multi-Slider, Configurator component, or a valid Config DataTree.", GH_ParamAccess.tree);
            // Optional, so the component can run with nothing connected; SolveInstance handles
            // that case with a warning.
            pManager[0].Optional = true;
            pManager[0].MutableNickName = false;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Combinations", "Combinations", "DataTree containing all possible value combinations", GH_ParamAccess.tree);
            pManager[0].MutableNickName = false;
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var sources = new List<(string Name, double Min, double Max)>();
            var sourceParam = Params.Input[0];
            // Set once a detection strategy has filled sources; each later strategy runs only
            // while this is still false.
            bool sourceProcessed = false;

            if (sourceParam.SourceCount > 0)
            {
                var firstSource = sourceParam.Sources[0];
                var sourceAttr = firstSource.Attributes;
                if (sourceAttr != null)
                {
                    // Sources[0] is a parameter, and its top-level attributes belong to the
                    // component that owns it, which is how a multi-slider or configurator output
                    // is recognised. Only the first source is inspected here.
                    var topObj = sourceAttr.GetTopLevel.DocObject;

                    if (topObj is MultiSliderComponent multiSlider)
                    {
                        sources.AddRange(multiSlider.Sliders.Select(s => (s.NickName, s.MinValue, s.MaxValue)));
                        sourceProcessed = true;
                    }
                    else if (topObj is ConfiguratorComponent configurator)
                    {
                        // Configurator items get positional names, so a step count saved under
                        // "Slider 2" follows the position, not the item.
                        sources.AddRange(configurator.Items.Select((item, index) => ($"Slider {index + 1}", item.MinValue, item.MaxValue)));
                        sourceProcessed = true;
                    }
                }

                if (!sourceProcessed)
                {
                    var sliders = new List<GH_NumberSlider>();
                    foreach (var source in sourceParam.Sources)
                    {
                        if (source is GH_NumberSlider slider)
                        {
                            sliders.Add(slider);
                        }
                    }

                    // Used only if every connected source is a number slider. A mix of sliders and
                    // other sources falls through to reading the tree.
                    if (sliders.Count > 0 && sliders.Count == sourceParam.SourceCount)
                    {
                        foreach (var slider in sliders)
                        {
                            // Blank nicknames all become "Slider", and the GroupBy below then
                            // gives them one shared saved step count.
                            string nickname = string.IsNullOrWhiteSpace(slider.NickName) ? "Slider" : slider.NickName;
                            sources.Add((nickname, (double)slider.Slider.Minimum, (double)slider.Slider.Maximum));
                        }
                        sourceProcessed = true;
                    }
                }
            }

            if (!sourceProcessed)
            {
                GH_Structure<IGH_Goo> tree;
                if (DA.GetDataTree(0, out tree) && tree.PathCount > 0)
                {
                    // Only the first branch is tested for domains. If every item there converts to
                    // an interval, each interval becomes one range.
                    var dataList = tree.Branches[0];
                    var intervals = new List<Interval>();
                    foreach (var goo in dataList)
                    {
                        Interval val = Interval.Unset;
                        if (GH_Convert.ToInterval(goo, ref val, GH_Conversion.Primary))
                            intervals.Add(val);
                    }

                    if (intervals.Count > 0 && intervals.Count == dataList.Count)
                    {
                        for (int i = 0; i < intervals.Count; i++)
                        {
                            sources.Add(($"Domain {i + 1}", intervals[i].T0, intervals[i].T1));
                        }
                    }
                    else
                    {
                        // Fallback: each branch is one range, with its first item as the minimum
                        // and its second as the maximum, defaulting to 0 and 1 when the branch is
                        // shorter. E.g. a branch {2, 8, 5} gives the range 2 to 8, and the 5 is
                        // ignored.
                        for (int b = 0; b < tree.PathCount; b++)
                        {
                            var branchList = tree.Branches[b];
                            double min = 0, max = 1;
                            if (branchList.Count > 0) GH_Convert.ToDouble(branchList[0], out min, GH_Conversion.Both);
                            if (branchList.Count > 1) GH_Convert.ToDouble(branchList[1], out max, GH_Conversion.Both);
                            sources.Add(($"Tree Branch {b}", min, max));
                        }
                    }
                }
            }

            // No range found: clear stale Items and expire the display so the attributes stop
            // showing old ranges, then warn and leave the output empty.
            if (!sources.Any())
            {
                if (Items.Any())
                {
                    Items.Clear();
                    OnDisplayExpired(true);
                }
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Connect a valid Source.");
                return;
            }

            // Snapshot step counts by name before rebuilding; duplicate names keep the first
            // item's count. A range whose name was not present before starts at 4 steps.
            var savedSteps = Items.GroupBy(item => item.Name).Select(group => group.First()).ToDictionary(item => item.Name, item => item.Steps);

            Items.Clear();

            foreach (var src in sources)
            {
                Items.Add(new CombinationGeneratorItem
                {
                    Name = src.Name,
                    MinValue = src.Min,
                    MaxValue = src.Max,
                    Steps = savedSteps.ContainsKey(src.Name) ? savedSteps[src.Name] : 4
                });
            }

            // One sampled array per item, in Items order, which fixes the column order of every
            // combination.
            var sequences = Items.Select(item => GenerateSliderValues(item.MinValue, item.MaxValue, item.Steps)).ToList();
            var arrays = sequences.Select(list => list.ToArray()).ToArray();

            var combinations = GetCartesianProductDouble(arrays);

            var resultTree = new GH_Structure<GH_Number>();
            int branchIndex = 0;

            foreach (var combination in combinations)
            {
                // Each combination gets its own branch {0}, {1}, ..., numbered in the order
                // GetCartesianProductDouble yields them.
                var path = new GH_Path(branchIndex++);
                foreach (var value in combination)
                {
                    resultTree.Append(new GH_Number(value), path);
                }
            }

            DA.SetDataTree(0, resultTree);
        }

        /// <summary>
        /// Evenly spaced samples that include both ends. E.g. min 0, max 10, steps 3 gives stepSize
        /// 5 and the values 0, 5, 10. Steps 1 gives just min, and zero or negative steps give an
        /// empty list, which makes the product empty so the output has no branches. A min above max
        /// yields a descending sequence.
        /// </summary>
        private List<double> GenerateSliderValues(double min, double max, int steps)
        {
            var values = new List<double>();
            if (steps <= 0) return values;
            if (steps == 1)
            {
                values.Add(min);
                return values;
            }

            double stepSize = (max - min) / (steps - 1);
            for (int i = 0; i < steps; i++)
            {
                values.Add(min + (i * stepSize));
            }
            return values;
        }

        /// <summary>
        /// Builds the product by extending prefixes: starting from one empty prefix, each sequence
        /// replaces the prefix list with every prefix followed by each of its items, so the last
        /// sequence varies fastest. No sequences yields a single empty combination.
        /// </summary>
        private IEnumerable<IEnumerable<T>> GetCartesianProductOptimized<T>(IEnumerable<IEnumerable<T>> sequences)
        {
            var sequenceList = sequences.ToList();

            if (!sequenceList.Any())
            {
                yield return Enumerable.Empty<T>();
                yield break;
            }

            int totalCombinations = sequenceList.Aggregate(1, (acc, seq) => acc * seq.Count());
            // Capacity is the final combination count, computed up front as the product of all
            // sequence lengths.
            var results = new List<List<T>>(totalCombinations) { new List<T>() };

            foreach (var sequence in sequenceList)
            {
                var sequenceArray = sequence.ToArray();
                var nextResults = new List<List<T>>(results.Count * sequenceArray.Length);

                foreach (var result in results)
                {
                    foreach (var item in sequenceArray)
                    {
                        var newResult = new List<T>(result.Count + 1);
                        newResult.AddRange(result);
                        newResult.Add(item);
                        nextResults.Add(newResult);
                    }
                }
                results = nextResults;
            }

            foreach (var result in results)
            {
                yield return result;
            }
        }

        /// <summary>
        /// Same prefix-extension scheme as GetCartesianProductOptimized, but growing arrays with
        /// Array.Copy instead of lists. All combinations are materialised before the first one is
        /// yielded.
        /// </summary>
        private IEnumerable<T[]> GetCartesianProductArray<T>(IEnumerable<IEnumerable<T>> sequences)
        {
            T[][] sequenceArrays = sequences.Select(s => s.ToArray()).ToArray();

            if (sequenceArrays.Length == 0)
            {
                yield return Array.Empty<T>();
                yield break;
            }

            int totalCombinations = sequenceArrays.Aggregate(1, (acc, arr) => acc * arr.Length);
            var results = new List<T[]>(totalCombinations) { Array.Empty<T>() };

            foreach (var sequence in sequenceArrays)
            {
                var nextResults = new List<T[]>(results.Count * sequence.Length);

                foreach (var result in results)
                {
                    foreach (var item in sequence)
                    {
                        var newResult = new T[result.Length + 1];
                        Array.Copy(result, newResult, result.Length);
                        newResult[result.Length] = item;
                        nextResults.Add(newResult);
                    }
                }
                results = nextResults;
            }

            foreach (var result in results)
            {
                yield return result;
            }
        }

        /// <summary>
        /// Decodes each combination index as a mixed-radix number whose digits index into the
        /// sequences, with the last sequence as the lowest digit. No intermediate lists are kept.
        /// </summary>
        private IEnumerable<T[]> GetCartesianProductIndexed<T>(T[][] sequences)
        {
            if (sequences.Length == 0)
            {
                yield return Array.Empty<T>();
                yield break;
            }

            int[] lengths = sequences.Select(s => s.Length).ToArray();
            int totalCombinations = lengths.Aggregate(1, (acc, len) => acc * len);

            for (int combination = 0; combination < totalCombinations; combination++)
            {
                var result = new T[sequences.Length];
                int temp = combination;

                // E.g. lengths [2, 3] and combination 4: i=1 takes 4 % 3 = 1 and leaves 4 / 3 = 1,
                // then i=0 takes 1 % 2 = 1, giving {seq0[1], seq1[1]}.
                for (int i = sequences.Length - 1; i >= 0; i--)
                {
                    result[i] = sequences[i][temp % lengths[i]];
                    temp /= lengths[i];
                }
                yield return result;
            }
        }

        /// <summary>
        /// Double-typed form of the indexed decoding, used by SolveInstance. Results are produced
        /// lazily, one new array per combination; three sequences of 4 values yield 64 arrays. Any
        /// empty sequence makes the total 0, so nothing is yielded.
        /// </summary>
        private IEnumerable<double[]> GetCartesianProductDouble(double[][] sequences)
        {
            if (sequences.Length == 0)
            {
                yield return Array.Empty<double>();
                yield break;
            }

            int[] lengths = new int[sequences.Length];
            int totalCombinations = 1;

            for (int i = 0; i < sequences.Length; i++)
            {
                lengths[i] = sequences[i].Length;
                totalCombinations *= lengths[i];
            }

            // Index 0 picks the first value of every sequence, and index totalCombinations - 1
            // picks the last value of every sequence.
            for (int combination = 0; combination < totalCombinations; combination++)
            {
                var result = new double[sequences.Length];
                int temp = combination;

                // Same digit extraction as GetCartesianProductIndexed: remainder selects the
                // value, and division moves on to the next, slower-varying sequence.
                for (int i = sequences.Length - 1; i >= 0; i--)
                {
                    result[i] = sequences[i][temp % lengths[i]];
                    temp /= lengths[i];
                }
                yield return result;
            }
        }

        /// <summary>
        /// Persists only names and step counts, keyed by position. Ranges are re-read from the
        /// source on every solve, so they are not stored.
        /// </summary>
        public override bool Write(GH_IWriter writer)
        {
            writer.SetInt32("ItemCount", Items.Count);
            for (int i = 0; i < Items.Count; i++)
            {
                writer.SetString($"Item_{i}_Name", Items[i].Name);
                writer.SetInt32($"Item_{i}_Steps", Items[i].Steps);
            }
            return base.Write(writer);
        }

        public override bool Read(GH_IReader reader)
        {
            int count = 0;
            reader.TryGetInt32("ItemCount", ref count);

            var savedSteps = new Dictionary<string, int>();
            for (int i = 0; i < count; i++)
            {
                string name = string.Empty;
                // The fallback of 10 applies when a name is stored without a step count.
                int steps = 10;
                if (reader.TryGetString($"Item_{i}_Name", ref name))
                {
                    reader.TryGetInt32($"Item_{i}_Steps", ref steps);
                    if (!string.IsNullOrEmpty(name))
                    {
                        // A repeated name keeps the last stored count.
                        savedSteps[name] = steps;
                    }
                }
            }

            if (savedSteps.Any())
            {
                Items.Clear();
                // Restored items carry only Name and Steps, so SolveInstance's lookup by name can
                // carry the counts into the rebuilt list.
                Items.AddRange(savedSteps.Select(kv => new CombinationGeneratorItem { Name = kv.Key, Steps = kv.Value }));
                // Runs before the next solution: it reapplies the saved counts to whatever Items
                // holds by then, and expires this component so it recomputes with them.
                GH_Document.GH_ScheduleDelegate del = doc =>
                {
                    foreach (var item in Items)
                    {
                        if (savedSteps.ContainsKey(item.Name))
                        {
                            item.Steps = savedSteps[item.Name];
                        }
                    }
                    ExpireSolution(true);
                };
                // Without a document nothing is scheduled, and the counts rely only on the Items
                // set just above.
                OnPingDocument()?.ScheduleSolution(1, del);
            }

            return base.Read(reader);
        }
    }
}
