/*
 * Classifies gear rules elements for loot display. The element's Category field picks the
 * top-level heading, and further category memberships come from that field and from the item's
 * name.
 */
using System.Windows;
using AlviVik.XAMLUtilities;
using System;

using D20RulesEngine;

namespace RulesEngineCommon
{
	public class GearItem : LootItem
	{
        public unsafe GearItem(D20RulesEngine.RulesElement* elem) : base (elem)
        {
        }

        public override unsafe string CategoryName
        {
            get
            {
                // The comparison is lower-cased, so "Mount" or "MOUNT" both map to MOUNTS, and any
                // other category falls under ADVENTURING GEAR.
                String category = Workspace.RulesElementBaseField( Element, "Category");
                if (category.ToLower() == "mount")
                {
                    return "MOUNTS";
                }
                if (category.ToLower() == "ammunition")
                {
                    return "AMMUNITION";
                }
                return "ADVENTURING GEAR";
            }
        }

        protected override unsafe void InitializeCategoryMembership()
        {
            base.InitializeCategoryMembership();
            // Ammunition is also listed under adventuring gear, in addition to its AMMUNITION
            // heading.
            if(Workspace.RulesElementBaseField( Element, "Category").EqualsInvariant("AMMUNITION"))
            {
                this.AddToCategory("ADVENTURING GEAR");
            }
            // Only one name rule applies. For example, "Orb Implement" loses its ten-character "
            // Implement" suffix and joins "Orbs", and the spellbook and ritual book both join
            // "Tomes".
            if (Name.EndsWith(" Implement"))
                AddToCategory(Name.Substring(0, Name.Length - " Implement".Length) + "s");
            else if (Name.EqualsInvariant("Totem"))
                AddToCategory("Totems");
            else if (Name.EqualsInvariant("Holy Symbol"))
                AddToCategory("Holy Symbols");
            else if (Name.EqualsInvariant("Spellbook") || Name.EqualsInvariant("Ritual Book"))
                AddToCategory("Tomes");
        }
	}
}
