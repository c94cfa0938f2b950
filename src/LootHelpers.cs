/*
 * Turns a rules element into the matching loot wrapper by comparing its type with the workspace's
 * stock types. Elements that should not appear as loot, and unrecognised types, yield null.
 */
using D20RulesEngine;
using System;
using System.Linq;
using AlviVik.XAMLUtilities;

namespace RulesEngineCommon
{
    public static class LootHelpers
    {
        public unsafe static LootItem CreateLootItem(this ICharacterBuilderState builder, RulesElement *loot)
		{
			var workspace = builder.Workspace;
			var type = workspace.RulesElement_type(loot);

			if (type == workspace.StockTypeArmor())
				return new ArmorItem(loot);
			else if (type == workspace.StockTypeWeapon())
            {
                // Improvised weapons are dropped unless either InternalOnly or _IncludeImprovised
                // has a value.
                if (workspace.RulesElementBaseField(loot, "Weapon Category").ToLower().IndexOf("improvised") != -1)
                {
                    String internalOnly = workspace.RulesElementBaseField(loot,"InternalOnly");
                    String includeImprovised = workspace.RulesElementBaseField(loot, "_IncludeImprovised");
                    if (internalOnly == "" && includeImprovised == "")
                    {
                        return null;
                    }
                }
				return new WeaponItem(loot);
            }
			else if (type == workspace.StockTypeGear())
            {
                string category = workspace.RulesElementBaseField(loot, "Category");

                // Lodging yields no item, and this comparison is case-sensitive, unlike the
                // lower-cased checks elsewhere.
                if (category == "Lodging")
                    return null;

				return new GearItem(loot);
            }
			else if (type == workspace.StockTypeMagicItem())
			{
				var magicItemType = workspace.RulesElementBaseField(loot, "Magic Item Type").ToLower();
				// Arms-slot magic items whose name contains "shield" count as armor. Like armor
				// and weapon enchantments and implements, they become EnchantmentItem, and all
				// other magic items become MagicItem.
				if ((workspace.RulesElementBaseField(loot, "Item Slot") == "Arms") && (workspace.RulesElementName(loot).ToLower().Contains("shield")))
				{
					magicItemType = "armor";
				}
				if (magicItemType == "armor" || magicItemType == "weapon")
					return new EnchantmentItem(loot);
                else if (workspace.IsImplement(loot)) 
                    return new EnchantmentItem(loot);
                else
					return new MagicItem(loot);
			}
			else if (type == workspace.StockTypeRitual())
			{
                return new RitualItem(loot);
			}
			else if (type == workspace.StockTypeRitualScroll())
				return new MagicItem(loot);
			else if (type == workspace.StockTypeSuperiorImplement())
				return new ImplementItem(loot);

            // Any other type yields null, so callers must handle a missing item.
            return null;
        }

    }
}
