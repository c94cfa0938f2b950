/*
 * Lets a character equip one holy symbol and lists superior implements. The slot tracks the
 * equipped item only by name, in the workspace text string _INTERNAL_EquippedSymbol, which
 * EquipHolySymbol sets on equip and clears on unequip. Implement items also join a category named
 * after their weapon group.
 */
using D20RulesEngine;

namespace RulesEngineCommon {
	public class HolySymbolLootSlot : EquippedLootSlot {
		public HolySymbolLootSlot(string name) : base(name) {
		}

		public override unsafe bool IsItemCandidate(CharacterLootItem i) {
			// Accepts elements the workspace marks as holy symbols, and also implements whose
			// _ImplementEquiv field equals Holy Symbol.
			var equiv = Workspace.RulesElementField(i.Item.Element, "_ImplementEquiv");
			return (Workspace.IsHolySymbol(i.Item.Element) || AlviVik.XAMLUtilities.StringHelpers.EqualsInvariant(equiv, "Holy Symbol"));
		}

		protected override bool IsItemEquippedInThisSlot(CharacterLootItem item) {
			// Matching is by name, so two items sharing the stored name both read as equipped.
			return AlviVik.XAMLUtilities.StringHelpers.EqualsInvariant(item.Name, Workspace.GetTextString("_INTERNAL_EquippedSymbol"));
		}

		public override EquipDescriptionBase CreateEquipDescription(CharacterLootItem item) {
			return new EquipHolySymbol(item) { Owner = Owner };
		}

	}

	public class EquipHolySymbol : EquipDescription {
		public EquipHolySymbol(CharacterLootItem item) : base(item) {
		}

		public override void Equip(EquippedLootSlot slot, EquipDescriptionBase oldValue) {
			// Overwrites the stored name, so only one symbol is ever recorded; oldValue is not
			// consulted.
			Workspace.SetTextString("_INTERNAL_EquippedSymbol", EquippedItem.Name);
		}

		public override void Unequip(EquippedLootSlot slot) {
			Workspace.SetTextString("_INTERNAL_EquippedSymbol", "");
		}

	}

	public class SuperiorImplementCategory : EnchantableEquipmentCategory {
		public SuperiorImplementCategory(string name) : base(name) {
		}

		protected override System.Windows.Controls.ViewBase CreateGridView() {
			return new System.Windows.Controls.GridView {
				Columns = {
					AlviVik.XAMLUtilities.GridHelpers.Style(AlviVik.XAMLUtilities.GridHelpers.BasicColumn("Implement", "NameDisplay"), EnchantableEquipmentItem.EquipmentNameStyle),
					LootCategory.PriceColumn
				}
			};
		}

		System.ComponentModel.ICollectionView baseView;
		#region Sorting View
		public override System.ComponentModel.ICollectionView BaseItemsView {
			get {
				if(baseView == null) {
					baseView = new AlviVik.XAMLUtilities.ObservableListView(Items);
					// The sort names no property, so items are ordered by themselves; the view is
					// built on first access and reused.
					baseView.SortDescriptions.Add(new System.ComponentModel.SortDescription(null, System.ComponentModel.ListSortDirection.Ascending));
				}
				return baseView;
			}
		}
		#endregion

		public override bool Filter(LootItem lootItem) {
			if (!base.Filter(lootItem))
				return false;
			return true;
		}

		/// <summary>
		/// MagicEquipmentCategory calls this to decide which non-enchantment items appear under
		/// Magic Implements.
		/// </summary>
		public override bool FilterEnchantableItem(LootItem item) {
			return base.Filter(item);
		}
	}

	public class ImplementItem : EnchantableEquipmentItem {
		/// <summary>
		/// Construct an ImplementItem out of a rules element.
		/// </summary>
		/// <param name="elem">Rules element.</param>
		public unsafe ImplementItem(RulesElement* elem) : base(elem) {
		}

		public override string CategoryName { get { return "Superior Implements"; } }

		protected unsafe override void InitializeCategoryMembership() {
			base.InitializeCategoryMembership();
			// A Group of Staff looks up Staffs; the item joins it unless the category found is
			// named Other.
			var groupsCategory = Workspace.RulesElementBaseField(Element, "Group") + "s";
			if (Owner.FindLootCategory(groupsCategory).Name != "Other")
				AddToCategory(groupsCategory);
		}
	}
}
