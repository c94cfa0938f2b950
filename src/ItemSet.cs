/*
 * Groups items into named item sets. AllItemSetsCategory holds one ItemSetCategory per set and
 * shows them in a view grouped by tier. It finds an element's set by reading the element's
 * _Item_Set_ID field and matching the referenced element's name against each set's name, which
 * ItemSetCategory takes from its own element.
 */
using System;
using System.Collections.Generic;
using AlviVik.XAMLUtilities;
using D20RulesEngine;
using System.Windows.Controls;

namespace RulesEngineCommon {
	public class AllItemSetsCategory : LootCategory {
		public List<ItemSetCategory> Sets;

		/// <summary>
		/// Returns null when the element has no set ID, when the ID names no rules element, or when
		/// no set carries that element's name.
		/// </summary>
		public unsafe ItemSetCategory Find(D20Workspace ws, RulesElement* elem)
		{
			string name = ws.RulesElementField(elem, "_Item_Set_ID");
			if (string.IsNullOrEmpty(name))
				return null;
			var  el = ws.FindRulesElement(name, null);
			if (el == null)
				return null;
			foreach (var i in Sets) {
				if (i.Name == ws.RulesElementName(el))
					return i;
			}
			return null;
		}
		protected override ViewBase CreateGridView() {
			return new GridView {
				Columns = {
					LevelColumn,
					GridHelpers.BasicColumn("Name", "Name"),
					PriceColumn,
					GridHelpers.BasicColumn("Item Slot", "Slot")
				}
			};
		}

		public ItemSetCategory Current { get; set; }

		private System.ComponentModel.ICollectionView baseView;
		#region Sorting View
		public System.ComponentModel.ICollectionView BaseItemsView {
			get {
				if(baseView == null) {
					// Built once on first access and grouped by each set's Tier, which
					// ItemSetCategory reads from its element's Tier field.
					baseView = new ObservableListView(Sets);
					baseView.GroupDescriptions.Add(new System.Windows.Data.PropertyGroupDescription("Tier"));
				}
				return baseView;
			}
		}
		#endregion

		public unsafe AllItemSetsCategory(string name) : base(name) {
			Sets = new List<ItemSetCategory>();
			Items.Add(new GearItem(null));
			Current = null;
		}
	}

	public class ItemSetCategory : LootCategory, IRulesElementWrapper {
		IntPtr _element;
		public unsafe RulesElement* Element {
			get { return (RulesElement*)_element.ToPointer(); }
			// The pointer is kept as an IntPtr so it can pass through UpdatePropertyValue like any
			// other value.
			set { this.UpdatePropertyValue("Element", ref _element, new IntPtr(value)); }
		}
		unsafe RulesElement* IRulesElementWrapper.ExtraInfoElement { get { return null; } }

		string _tier;
		public string Tier {
			get {
				return _tier;
			}
			set {
				this.UpdatePropertyValue("Tier", ref _tier, value);
			}
		}

		public unsafe ItemSetCategory(D20Workspace ws, RulesElement* _elem) : base(ws.RulesElementName(_elem)) {
			Tier = ws.RulesElementField(_elem, "Tier");
			Element = _elem;
		}
	}

	public class SetIcon : System.Windows.Controls.UserControl {
		public SetIcon()
		{
		}
	}
}
