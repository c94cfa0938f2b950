/*
 * Models the choices offered for one equipment slot: each pairs a display text with a
 * CharacterLootItem, and the unequip option has no item. Equip and Unequip apply a choice by
 * changing the item's equipped count by one in the workspace. Equality depends on both the runtime
 * type and EquippedItem, so two variants for the same item stay distinct. The two-handed variants
 * append "(used two-handed)" and fix IsTwoHanded after the base update.
 */
using System;
using System.ComponentModel;
using D20RulesEngine;
using AlviVik.XAMLUtilities;

namespace RulesEngineCommon
{
    public abstract class EquipDescriptionBase : RulesEnginePropertyWrapperBase
    {
        string description;
        public string Description
        {
            get { return description; }
            set { this.UpdatePropertyValue("Description", ref description, value); }
        }
		CharacterLootItem equippedItem;
		public CharacterLootItem EquippedItem
		{
			get { return equippedItem; }
			set { this.UpdatePropertyValue("EquippedItem", ref equippedItem, value); }
		}
		bool _houserule;
		public bool IsHouserule
		{
			get { return _houserule; }
			set { this.UpdatePropertyValue("IsHouserule", ref _houserule, value); }
		}
        /// <summary>
        /// oldValue is the slot's previous selection. UnequipDescription uses it to undo that
        /// selection, while EquipDescription ignores it.
        /// </summary>
        public abstract void Equip(EquippedLootSlot slot, EquipDescriptionBase oldValue);
        public abstract void Unequip(EquippedLootSlot slot);

        public override bool Equals(object obj)
        {
        	// The exact type check keeps, for example, a plain and a versatile two-handed
        	// description of the same item unequal.
        	if (obj == null || obj.GetType() != this.GetType())
        	{
        		return false;
        	}
        	return this.Equals(obj as EquipDescriptionBase);
        }

        /// <summary>
        /// Hashes only the item, matching equality. Every unequip option hashes to 0.
        /// </summary>
        public override int GetHashCode()
        {
            if (this.EquippedItem != null)
            {
			    return this.EquippedItem.GetHashCode();
			}
			return 0;
        }

        /// <summary>
        /// Two descriptions with a null item, such as two unequip options, compare equal.
        /// </summary>
        protected virtual bool Equals(EquipDescriptionBase other)
        {
            return this.EquippedItem == other.EquippedItem;
        }
    }

    public class UnequipDescription : EquipDescriptionBase
    {
        public UnequipDescription()
        {
            this.Description = "(unequip this slot)";
            this.IsHouserule = false;
        }

        /// <summary>
        /// Choosing "unequip" does nothing of its own; it undoes the previous selection, if there
        /// was one.
        /// </summary>
        public override void Equip(EquippedLootSlot slot, EquipDescriptionBase oldValue)
        {
            if (oldValue != null)
            {
                oldValue.Unequip(slot);
            }
        }

        public override void Unequip(EquippedLootSlot slot)
        {
        }
    }

    public class EquipDescription : EquipDescriptionBase
    {
        public EquipDescription(CharacterLootItem item)
        {
            this.EquippedItem = item;
            this.Description = item.Name;
            this.IsHouserule = item.IsHouseruleEquipped;
        }

        /// <summary>
        /// Two-handed means the item's DisplaySlot is "two-hands", ignoring culture. Only
        /// non-versatile weapons get the suffix, and it is rebuilt from Name so repeated updates do
        /// not stack it.
        /// </summary>
        protected override void UpdateInternal()
        {
            base.UpdateInternal();
            this.IsTwoHanded = this.EquippedItem.DisplaySlot.EqualsInvariant("two-hands");
            var weapon = this.EquippedItem.Item as WeaponItem;
            if (weapon == null)
            {
                return;
            }
            if (this.IsTwoHanded && !weapon.HasProperty("versatile"))
            {
                this.Description = this.EquippedItem.Name + " (used two-handed)";
            }
        }

		bool isTwoHanded;
		public bool IsTwoHanded
		{
			get { return isTwoHanded; }
			set { this.UpdatePropertyValue("IsTwoHanded", ref isTwoHanded, value); }
		}

		public unsafe override void Equip(EquippedLootSlot slot, EquipDescriptionBase oldValue)
		{
			// Hand slots record in the workspace whether the versatile two-handed variant is in
			// use, as "1" or "0".
			if (slot is EquippedHandSlot)
			{
				var usedTwoHanded = this is VersatileTwoHandEquipDescription;
				Workspace.SetTextString("_INTERNAL_VersatileUsedTwoHanded", usedTwoHanded ? "1" : "0");
			}

            var altSlot = Workspace.RulesElementField(this.EquippedItem.Item.Element, "_AlternateSlot");

			var isAlt = false;
			// The copy goes into the alternate slot when the slot's name contains the item's
			// "_AlternateSlot" value, ignoring case. An empty value means never.
			if (String.IsNullOrEmpty(altSlot) == false)
            {
                isAlt = (slot.Name.IndexOf(altSlot, StringComparison.InvariantCultureIgnoreCase) != -1);
            }
            Workspace.AddLoot(this.EquippedItem.CharLootID, 0, 1, isAlt);
		}
        /// <summary>
        /// Removes one equipped copy, and does nothing when there is no item.
        /// </summary>
        public override void Unequip(EquippedLootSlot slot)
        {
            if (this.EquippedItem != null)
            {
                Workspace.AddLoot(this.EquippedItem.CharLootID, 0, -1, false);
            }
        }
	}

    public class VersatileTwoHandEquipDescription : EquipDescription
    {
        public VersatileTwoHandEquipDescription(CharacterLootItem item)
            : base(item)
        {
            this.Description += " (used two-handed)";
        }

        protected override void UpdateInternal()
        {
            base.UpdateInternal();
            this.IsTwoHanded = true;
        }

        public override void Unequip(EquippedLootSlot slot)
        {
            var dependent = slot as DependentEquippedLootSlot;
            // The first slot of a dependent pair only clears the two-handed flag. Every other slot
            // unequips one copy as usual.
            if (dependent != null && dependent.IsFirst)
            {
                Workspace.SetTextString("_INTERNAL_VersatileUsedTwoHanded", "0");
            }
            else
            {
                base.Unequip(slot);
            }
        }
    }

    public class StaffAsWeaponEquipDescription : EquipDescription
    {
        public StaffAsWeaponEquipDescription(CharacterLootItem item)
            : base(item)
        {
            this.Description += " (used two-handed)";
        }

        protected override void UpdateInternal()
        {
            base.UpdateInternal();
            this.IsTwoHanded = true;
        }
    }

    public class StaffAsImplEquipDescription : EquipDescription
    {
        public StaffAsImplEquipDescription(CharacterLootItem item)
            : base(item)
        {
        }
        protected override void UpdateInternal()
        {
            base.UpdateInternal();
            // Always one-handed, whatever the item's slot says.
            this.IsTwoHanded = false;
        }
    }
}
