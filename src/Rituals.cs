/*
 * Lists ritual formulas and tracks which ones a character owns. On each update RitualCategory
 * rebuilds its Books and Scrolls lists from the character's loot and then refreshes its view.
 * Filter then uses the fresh Books list to show known, unknown or all rituals, according to the
 * owner's RitualFilterType.
 */
using System;
using System.Linq;
using AlviVik.XAMLUtilities;
using D20RulesEngine;
using System.Windows.Controls;
using System.Windows.Data;

namespace RulesEngineCommon {
	public class RitualCategory : LootCategory {
		ObservableList<CharacterLootItem> books;
		ObservableList<CharacterLootItem> scrolls;

		public RitualCategory(string name) : base(name) {
			Books = new ObservableList<CharacterLootItem>();
			Scrolls = new ObservableList<CharacterLootItem>();
		}

		public override bool Filter(LootItem lootItem)
		{
			if (!base.Filter(lootItem))
				return false;
			// Known means the character owns this exact item object as a book; scrolls do not
			// count. Any filter type other than Known or Unknown keeps every item.
			bool isKnown = Books.Any(i => object.ReferenceEquals(i.Item, lootItem));
			switch (Owner.RitualFilterType) {
			case "Known":
				if (!isKnown) return false;
				break;
			case "Unknown":
				if (isKnown) return false;
				break;
			}
			return true;
		}

		protected override unsafe void UpdateInternal() {
			base.UpdateInternal();
			Books.Clear();
			Scrolls.Clear();
			foreach (var i in Owner.CharacterLoot) {
				// An owned item belongs here when its Type or CategoryName equals this category's
				// name; ritual scroll elements go to Scrolls and all other elements to Books.
				if (i.Item.Type.EqualsInvariant(Name) || i.Item.CategoryName.EqualsInvariant(Name)) {
					if (Workspace.RulesElement_type(i.Item.Element) == Workspace.StockTypeRitualScroll())
						Scrolls.Add(i);
					else
						Books.Add(i);
				}
			}
			Items.Refresh();
		}

		#region Binding Properties
		public ObservableList<CharacterLootItem> Books {
			get { return books; }
			set { this.UpdatePropertyValue("Books", ref books, value); }
		}
		public ObservableList<CharacterLootItem> Scrolls {
			get {
				return scrolls;
			}
			set{
				this.UpdatePropertyValue("Scrolls", ref scrolls, value);
			}
		}
		#endregion

		protected override System.Windows.Controls.ViewBase CreateGridView() {
			return new System.Windows.Controls.GridView {
				Columns = {
					LevelColumn,
					PriceColumn,
					GridHelpers.BasicColumn("Formula", "NameDisplay"),
					GridHelpers.BasicColumn("Key Skill", "KeySkill")
				}
			};
		}
	}

	public class RitualItem : LootItem {
		public unsafe RitualItem(RulesElement* elem) : base(elem) { }

		string keySkill;
		#region Overrides
		public override unsafe void InitializeInternal() {
			base.InitializeInternal();
			KeySkill = Workspace.RulesElementField(Element, "Key Skill");
		}
		#endregion

		#region Binding Properties
		public string KeySkill {
			get {
				return keySkill;
			}
			set {
				this.UpdatePropertyValue("KeySkill", ref keySkill, value);
			}
		}
		#endregion

		#region Overrides
		public override string CategoryName {
			get {
				// Custom rituals always report Ritual; others use their Type, falling back to
				// Rituals when Type is null.
				if (IsCustom)
					return "Ritual";
				return Type ?? "Rituals";
			}
		}
		#endregion
	}
}
