using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using GH_IO.Serialization;

namespace NorriNex
{
	/// <summary>
	/// A component that displays a value list with single or multi-select options.
	/// </summary>
	public class ValueListComponent : GH_Component
	{
		/// <summary>
		/// Gets or sets the user-defined width override.
		/// </summary>
		public float? UserDefinedWidth
		{
			get;
			set;
		} = null;

		/// <summary>
		/// Stores the current input items.
		/// </summary>
		public List<IGH_Goo> InputItems { get; private set; } = new List<IGH_Goo>();


		/// <summary>
		/// Stores the current selection state of the displayed items.
		/// </summary>
		public List<bool> ItemSelectionStates { get; private set; } = new List<bool>();

		/// <summary>
		/// Gets a value indicating whether the list is currently in an expanded state.
		/// </summary>
		public bool IsExpanded { get; private set; } = true;

		/// <summary>
		/// Gets a value indicating whether the list is in multi-select mode.
		/// </summary>
		public bool IsMultiSelect { get; set; } = true;


		/// <summary>
		/// Initializes a new instance of the <see cref="ValueListComponent"/> class.
		/// </summary>
		public ValueListComponent()
			: base("Wizard Value List", "WValueList", "Displays a selectable list of values with single or multi-select options.", "Wizard", "C | Controls")
		{
		}

		/// <summary>
		/// Grasshopper matches saved components to this class by this GUID, so changing it stops
		/// existing files from loading this component.
		/// </summary>
		public override Guid ComponentGuid => new Guid("57DBFD45-896E-4EE0-8E7C-0BB6C68EBA0D");
		public override GH_Exposure Exposure => GH_Exposure.secondary;

		protected override System.Drawing.Bitmap Icon => Properties.Resources.vals;

		public override TimeSpan ProcessorTime => TimeSpan.Zero;

		/// <summary>
		/// Creates the custom attributes for the component.
		/// </summary>
		public override void CreateAttributes()
		{
			m_attributes = new ValueListComponentAttributes(this);
		}

		/// <summary>
		/// Toggles the expanded state of the component attributes.
		/// </summary>
		public void ToggleExpandedState()
		{
			// This toggle records no undo event, unlike the selection-mode toggle.
			IsExpanded = !IsExpanded;
			this.Attributes.ExpireLayout();
			this.ExpireSolution(true);
		}

		/// <summary>
		/// Toggles the selection mode between single and multi-select.
		/// </summary>
		public void ToggleSelectionMode()
		{
			// The undo event is recorded before the flag flips so that undo restores the earlier
			// mode and selection.
			RecordUndoEvent("Toggle Selection Mode");
			IsMultiSelect = !IsMultiSelect;

			// If switching back to single select, ensure only one item is selected
			if (!IsMultiSelect)
			{
				// Find the first selected item (if any)
				int firstSelected = -1;
				// When switching to single select, the lowest selected index wins. For example,
				// [false, true, true] becomes [false, true, false].
				for (int i = 0; i < ItemSelectionStates.Count; i++)
				{
					if (ItemSelectionStates[i])
					{
						firstSelected = i;
						break;
					}
				}

				// Clear all selections
				for (int i = 0; i < ItemSelectionStates.Count; i++)
				{
					ItemSelectionStates[i] = false;
				}

				// Select only the first selected item (or none if there was none)
				if (firstSelected != -1)
				{
					ItemSelectionStates[firstSelected] = true;
				}
			}

			// Expire the solution so the output reflects the reduced selection.
			ExpireSolution(true);
		}

		/// <summary>
		/// Writes the component's state to the archive.
		/// </summary>
		/// <param name="writer">The archive writer.</param>
		/// <returns>True on success, false on failure.</returns>
		public override bool Write(GH_IO.Serialization.GH_IWriter writer)
		{
			// Write component state
			writer.SetBoolean("IsExpanded", IsExpanded);
			// The width is written only when set, and Read ignores it unless it is positive.
			writer.SetBoolean("IsMultiSelect", IsMultiSelect);

			// Write width override
			if (UserDefinedWidth.HasValue) writer.SetSingle("UserDefinedWidth", UserDefinedWidth.Value);


			// Write selection states
			writer.SetInt32("SelectionStateCount", ItemSelectionStates.Count);
			// Read depends on the count key and the "ItemState_" + index key names matching here
			// exactly.
			for (int i = 0; i < ItemSelectionStates.Count; i++)
			{
				writer.SetBoolean("ItemState_" + i, ItemSelectionStates[i]);
			}

			return base.Write(writer);
		}

		/// <summary>
		/// Reads the component's state from the archive.
		/// </summary>
		/// <param name="reader">The archive reader.</param>
		/// <returns>True on success, false on failure.</returns>
		public override bool Read(GH_IO.Serialization.GH_IReader reader)
		{
			// Read component state
			this.IsExpanded = reader.GetBoolean("IsExpanded");

			// Files without this key keep multi-select on.
			bool multi = true;
			if (reader.TryGetBoolean("IsMultiSelect", ref multi))
				this.IsMultiSelect = multi;

			// A missing or non-positive width leaves UserDefinedWidth at its current value rather
			// than resetting it to null.
			float widthValue = 0;
			if (reader.TryGetSingle("UserDefinedWidth", ref widthValue) && widthValue > 0)
				this.UserDefinedWidth = widthValue;

			// Read selection states
			this.ItemSelectionStates.Clear();
			int stateCount = 0;
			// A missing count leaves no states. A missing individual entry becomes false, so the
			// list length always equals the stored count.
			if (reader.TryGetInt32("SelectionStateCount", ref stateCount))
			{
				for (int i = 0; i < stateCount; i++)
				{
					bool state = false;
					if (reader.TryGetBoolean("ItemState_" + i, ref state))
					{
						ItemSelectionStates.Add(state);
					}
					else
					{
						ItemSelectionStates.Add(false);
					}
				}
			}
			// InputItems are not stored. The next solve sees a count change from zero and
			// reapplies these states by index.
			return base.Read(reader);
		}

		/// <summary>
		/// Registers all the input parameters for this component.
		/// </summary>
		protected override void RegisterInputParams(GH_InputParamManager pManager)
		{
			pManager.AddGenericParameter("Items", "Items", "List of items to display", GH_ParamAccess.list);
			// Optional lets the component solve with nothing connected. The disconnected branch in
			// SolveInstance handles that case.
			pManager[0].Optional = true;
			pManager[0].MutableNickName = false;
		}

		/// <summary>
		/// Registers all the output parameters for this component.
		/// </summary>
		protected override void RegisterOutputParams(GH_OutputParamManager pManager)
		{
			pManager.AddGenericParameter("Selected Items", "Selected Items", "The items that are currently selected", GH_ParamAccess.list);
			pManager[0].MutableNickName = false;

			pManager.HideParameter(1);
		}

		/// <summary>
		/// This is the method that actually does the work.
		/// </summary>
		/// <param name="DA">The DA object can be used to retrieve data from input parameters and 
		/// to store data in output parameters.</param>
		protected override void SolveInstance(IGH_DataAccess DA)
		{
			// Receive new input items
			List<IGH_Goo> incomingItems = new List<IGH_Goo>();
			// A false result is treated below as a disconnected input.
			bool inputConnected = DA.GetDataList(0, incomingItems);

			// If we received a new list, update our internal state.
			if (inputConnected)
			{
				// Check if the incoming list is actually different (to prevent unnecessary resets)
				bool listIsDifferent = false;
				if (InputItems.Count != incomingItems.Count)
				{
					// Lists are different lengths
					listIsDifferent = true;
				}
				else
				{
					// Lists are same length, check for content difference
					IEnumerable<string> currentSigs = InputItems.Select(i => i?.ToString());
					// Items are compared by their ToString text. Two different items with
					// identical text count as unchanged, and that keeps the selection as it is.
					IEnumerable<string> newSigs = incomingItems.Select(i => i?.ToString());

					listIsDifferent = !currentSigs.SequenceEqual(newSigs);
				}

				// Only update if the list content has changed
				if (listIsDifferent)
				{
					// Store the new input items
					InputItems = new List<IGH_Goo>(incomingItems);

					// Preserve selections where possible
					List<bool> oldSelections = new List<bool>(ItemSelectionStates);
					// The new states start all false and are sized to the new items. Old states
					// are copied by position, not by value. For example, with 5 old states and 3
					// new items, states 0 to 2 are kept.
					ItemSelectionStates = new List<bool>(new bool[InputItems.Count]);

					// Restore selections 
					for (int i = 0; i < Math.Min(oldSelections.Count, ItemSelectionStates.Count); i++)
					{
						ItemSelectionStates[i] = oldSelections[i];
					}

					// For single-select, make sure we only have one selected
					if (!IsMultiSelect)
					{
						// Only the first true entry survives in single-select mode. Later ones are
						// cleared.
						bool foundSelected = false;
						for (int i = 0; i < ItemSelectionStates.Count; i++)
						{
							if (ItemSelectionStates[i])
							{
								if (foundSelected)
									ItemSelectionStates[i] = false;
								foundSelected = true;
							}
						}
					}


					// Only expire layout, not the entire solution
					Attributes.ExpireLayout();
				}
				else
				{
					// Just ensure selection array is the right size without resetting
					while (ItemSelectionStates.Count < InputItems.Count)
					{
						// The item list is unchanged, but the state count can still differ, for
						// example after Read. The states are padded with false or trimmed from the
						// end to match.
						ItemSelectionStates.Add(false);
					}

					while (ItemSelectionStates.Count > InputItems.Count)
					{
						ItemSelectionStates.RemoveAt(ItemSelectionStates.Count - 1);
					}
				}
			}
			else
			{
				// Input is disconnected - clear if not already empty
				if (InputItems.Any())
				{
					// Selection states are kept on disconnect, so reconnecting items restores the
					// same selected positions.
					InputItems.Clear();
					Attributes.ExpireLayout();
				}
			}

			// Output the selected items
			List<IGH_Goo> selectedOutput = new List<IGH_Goo>();

			// Make sure we don't overrun either array
			for (int i = 0; i < InputItems.Count; i++)
			{
				// This bounds check keeps the loop from reading past the end of the states list.
				if (i < ItemSelectionStates.Count && ItemSelectionStates[i])
				{
					selectedOutput.Add(InputItems[i]);
				}
			}

			DA.SetDataList(0, selectedOutput);
		}
	}
}
