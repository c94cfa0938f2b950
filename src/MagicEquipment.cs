/*
 * Sorts magic items and enchantments into loot categories. MagicItem derives an uppercase category
 * name from the element's boon flag, its ritual-scroll type or its Magic Item Type field.
 * EnchantmentItem sends armor and weapon enchantments to their own categories, and implement
 * enchantments to MAGIC IMPLEMENTS as well. Each MagicEquipmentCategory pairs with a base
 * equipment category by name and lets through enchantments plus whatever that base category
 * accepts as enchantable.
 */
using System;
using AlviVik.XAMLUtilities;
using D20RulesEngine;
using System.Windows.Controls;
using System.Windows;

namespace RulesEngineCommon {
	public class MagicEquipmentCategory : LootCategory {
		EnchantableEquipmentCategory baseCategory;

		public MagicEquipmentCategory(string name) : base(name) {
		}

		public override void InitializeInternal() {
			base.InitializeInternal();
			// Only these three names get a base category, and InitializeInternal must run before
			// Filter, which reads BaseCategory.
			switch (Name) {
				case "Magic Weapons":	BaseCategory = Owner.FindLootCategory("Weapons") as EnchantableEquipmentCategory; break;
				case "Magic Armor":		BaseCategory = Owner.FindLootCategory("Armor") as EnchantableEquipmentCategory; break;
				case "Magic Implements":BaseCategory = Owner.FindLootCategory("Superior Implements") as EnchantableEquipmentCategory; break;
				default:				BaseCategory = null; break;
			}
		}

		public override bool Filter(LootItem lootItem) {
			if (!base.Filter(lootItem))
				return false;
			if (lootItem is EnchantmentItem)
				return true;
			return BaseCategory.FilterEnchantableItem(lootItem);
		}

		protected override ViewBase CreateGridView() {
			return new GridView {
				Columns = {
					LevelColumn,
					GridHelpers.BasicColumn("Enchantment", "NameDisplay"),
					PriceColumn
				}
			};
		}

		#region Properties
		public EnchantableEquipmentCategory BaseCategory {
			get {
				return baseCategory;
			}
			set {
				this.UpdatePropertyValue("BaseCategory", ref baseCategory, value);
			}
		}
		#endregion
	}

	public class MagicItem : LootItem {
		public unsafe MagicItem(RulesElement* elem) : base(elem) { }

		public override unsafe string CategoryName {
			get {
				// Checks run in order: boons, then ritual scrolls, then the Magic Item Type field,
				// so a boon never reaches the type lookup.
				if (Workspace.RulesElementIsBoon(Element)) return "BOONS";
				if (Workspace.RulesElement_type(Element) == Workspace.StockTypeRitualScroll())
					return "SCROLLS";
				var t = Workspace.RulesElementBaseField(Element, "Magic Item Type");
				if (t == "") return "OTHER";
				t = t.ToUpper();
				switch (t) {
				case "ELIXIR":
				case "OTHER CONSUMABLE":
					return "CONSUMABLES";
				case "ALCHEMICAL":
					return "ALCHEMICAL ITEMS";
				}
				// Other types are made plural by appending S: Ring gives RINGS and Ki Focus gives
				// KI FOCUSES, while Ammunition and any type already ending in S stay as they are.
				if (t == "KI FOCUS")
					t = "KI FOCUSES";
				else if (!t.EndsWith("S") && t != "AMMUNITION")
					t += "S";
				// Wondrous items whose slot is Tattoo, compared ignoring case, go to TATTOOS
				// instead.
				if (t == "WONDROUS ITEMS") {
					var slot = Workspace.RulesElementBaseField(Element, "Item Slot");
					if (string.Equals(slot, "Tattoo", StringComparison.CurrentCultureIgnoreCase)) {
						return "TATTOOS";
					}
					return t;
				}
				return t;
			} 
		}
	}

	public class EnchantmentItem : MagicItem {
		public unsafe EnchantmentItem(RulesElement* elem) : base(elem) { }
		public override unsafe string CategoryName {
			get {
				var type = Workspace.RulesElementBaseField(Element, "Magic Item Type");
				if(type.EqualsInvariant("armor") || type.EqualsInvariant("Arms Slot Item"))
					return "MAGIC ARMOR";
				if (type.EqualsInvariant("weapon"))
					return "MAGIC WEAPONS";
				return base.CategoryName;
			}
		}
		protected override unsafe void InitializeCategoryMembership() {
			base.InitializeCategoryMembership();
			var staff = Workspace.FindRulesElement("Accurate Staff", Workspace.StockTypeSuperiorImplement());
			var dagger = Workspace.FindRulesElement("Accurate Dagger", Workspace.StockTypeSuperiorImplement());
			// Besides its own category, an enchantment also joins MAGIC IMPLEMENTS when its
			// element is an implement or is valid loot on the Accurate Staff or Accurate Dagger
			// superior implement.
			if (Workspace.IsImplement(Element) || Workspace.IsValidLoot(staff, Element) ||
				Workspace.IsValidLoot(dagger, Element))
				AddToCategory("MAGIC IMPLEMENTS");
		}
	}

	public class MagicItemCategory : LootCategory {
		public MagicItemCategory(string name) : base(name) {
		}

		protected override ViewBase CreateGridView() {
			return new GridView {
				Columns = {
					LevelColumn,
					GridHelpers.BasicColumn("Magic Item", "NameDisplay"),
					PriceColumn
				}
			};
		}
	}
}
