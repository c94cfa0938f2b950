/*
 * Models the character's equipment slots and the helpers that locate them. The extension methods
 * flatten an owner's slots, descending into MultiEquippedLootSlot groups, and find slots by name,
 * by item or by holy-symbol type. On each update, an EquippedLootSlot rebuilds its candidate list
 * and current item from the gear page's loot. Setting CurrentEquipment equips the item and
 * triggers a builder update unless dirtying is suspended. DependentEquippedLootSlot pairs two
 * slots, such as the two hands, so that equipping one also settles what its partner holds, and
 * EquippedHandSlot adds two-handed, versatile and staff choices.
 */
using D20RulesEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using AlviVik.XAMLUtilities;

namespace RulesEngineCommon
{
	public static class EquippedLootHelpers
	{
		/// <summary>
		/// Lazily walks EquippedLoot in order and expands nested groups depth-first; entries that
		/// are neither a slot nor a MultiEquippedLootSlot are skipped.
		/// </summary>
		public static IEnumerable<EquippedLootSlot> GetLootSlots(this IEquippedLootSlotOwner owner)
		{
			foreach (var i in owner.EquippedLoot)
			{
				var mEquip = i as EquippedLootSlot;

				if (mEquip != null)
					yield return mEquip;
				else
				{
					var otherOwner = i as MultiEquippedLootSlot;

					if (otherOwner != null)
						foreach (var _slot in otherOwner.GetLootSlots())
							yield return _slot;
				}
			}
		}

		/// <summary>
		/// Keeps the flattened slots whose Name matches any given name via EqualsInvariant; with no
		/// names, nothing is yielded.
		/// </summary>
		public static IEnumerable<EquippedLootSlot> GetLootSlots(this IEquippedLootSlotOwner owner, params string[] names)
		{
			foreach (var slot in owner.GetLootSlots())
				if (names.Any(n => n.EqualsInvariant(slot.Name)))
					yield return slot;
		}

		public static EquippedLootSlot FindLootSlot(this IEquippedLootSlotOwner owner, params string[] names)
		{
			// Takes the first match in traversal order, or null when none matches.
			return owner.GetLootSlots(names).FirstOrDefault();
		}

		/// <summary>
		/// A slot already holding this exact item is returned at once. Otherwise, among slots named
		/// in loot.Slots, the last empty one wins, then the last matching one, and the result is
		/// null if none match. For example, if Left Hand is occupied and Right Hand is empty and
		/// both are listed, Right Hand is returned.
		/// </summary>
		public static EquippedLootSlot FindLootSlot(this IEquippedLootSlotOwner owner, CharacterLootItem loot)
		{
			EquippedLootSlot equipSlot = null;
			EquippedLootSlot emptySlot = null;

			foreach (var slot in owner.GetLootSlots())
			{
				if (slot.CurrentEquipment != null && slot.CurrentEquipment.EquippedItem == loot)
					return slot;

				var slots = loot.Slots;

				if (slots.Any(n => n.EqualsInvariant(slot.Name)))
				{
					if (slot.CurrentEquipment == null)
						emptySlot = slot;

					equipSlot = slot;
				}
			}

			return emptySlot ?? equipSlot;
		}

		public static EquippedLootSlot HolySymbolSlot(this IEquippedLootSlotOwner owner)
		{
			// The match is on runtime type, so the first HolySymbolLootSlot found is returned, or
			// null if there is none.
			foreach (EquippedLootSlot slot in owner.GetLootSlots())
				if (slot is HolySymbolLootSlot)
					return slot;

			return null;
		}

	}

	/// <summary>
	/// A single named slot whose candidates and current equipment are derived again from the
	/// character's loot on each update.
	/// </summary>
	public class EquippedLootSlot : RulesEnginePropertyWrapperBase
    {
        string name;

		public EquippedLootSlot(String name)
        {
            CandidateItems = new ObservableList<EquipDescriptionBase>();
			Name = name;
        }

        protected override void UpdateInternal()
        {
			CandidateItems.Clear();

			// Each item judged equipped here becomes CurrentEquipment and increments
			// PlacedInSlotCount. That counter stops one item from being claimed by more slots than
			// its EquippedCount allows.
			foreach (CharacterLootItem i in this.GetOwner<GearPageData>().CharacterLoot)
			{
				if (IsItemEquippedInThisSlot(i))
				{
					CurrentEquipment = CreateCurrentEquippedDescription(i);
					i.PlacedInSlotCount++;
				}

				// Because && binds tighter than ||, the currently equipped item is listed even
				// when IsItemCandidate rejects it.
				if (CurrentEquipment != null && CurrentEquipment.EquippedItem == i || IsItemCandidate(i))
					AddCandidate(i);
			}

			// The unequip entry is placed first only when something is equipped, and selection is
			// disabled when the list is empty.
			if (CurrentEquipment != null)
				CandidateItems.Insert(0, this.GetOwner<GearPageData>().UnequipItem);

			EnableSelection = CandidateItems.Count > 0;
        
        }
	    
		/// <summary>
		/// A hook that lets a subclass describe the equipped item differently from a plain
		/// candidate, as EquippedHandSlot does for versatile two-handed use.
		/// </summary>
		protected virtual EquipDescriptionBase CreateCurrentEquippedDescription(CharacterLootItem item)
        {
            return CreateEquipDescription(item);
        }

        protected virtual void AddCandidate(CharacterLootItem item)
        {
            CandidateItems.Add(CreateEquipDescription(item));
        }

        public virtual unsafe EquipDescriptionBase CreateEquipDescription(CharacterLootItem item)
        {
            // Staff loot gets a staff-as-implement description, and everything else gets a plain
            // EquipDescription; both are bound to this slot's Owner.
            if (Workspace.IsStaff(item.Loot))
                return new StaffAsImplEquipDescription(item) {Owner = Owner };
            else
                return new EquipDescription(item) {Owner = Owner };
        }

        protected virtual bool IsItemEquippedInThisSlot(CharacterLootItem item)
        {
            // A claim is considered only while the slot is empty. The item also needs unplaced
            // equipped copies, unless its DisplaySlot joins several slots with " and ", in which
            // case each named slot may claim it. For example, DisplaySlot "Arms and Hands" matches
            // Name "Hands" without checking the counter.
            if ((CurrentEquipment == null || CurrentEquipment.EquippedItem == null))
            {
                if (item.PlacedInSlotCount < item.EquippedCount || item.DisplaySlot.IndexOf(" and ") != -1)
                    return item.IsEquipped && item.DisplaySlot.IndexOf(Name, StringComparison.InvariantCultureIgnoreCase) != -1;
            }
            return false;


        }

        public virtual bool IsItemCandidate(CharacterLootItem i)
		{
			// The item's Slots list must contain this Name, ignoring case.
			return i.Slots.Contains(Name, StringComparer.InvariantCultureIgnoreCase);
		}

        public string Name
        {
            get { return this.name; }
            set { this.UpdatePropertyValue("Name", ref this.name, value); }
        }

		EquipDescriptionBase currentEquipment;
		public EquipDescriptionBase CurrentEquipment
		{
			get { return currentEquipment; }
			set
			{
				// Equip runs before the new value is stored, so overrides can still read the
				// previous CurrentEquipment, and the builder update follows the store. While
				// SuspendDirty is set, only the stored value and its notification change.
				var changed = !SuspendDirty && CurrentEquipment != value;

				if (changed)
					Equip(value);

				this.UpdatePropertyValue("CurrentEquipment", ref this.currentEquipment, value);

				if (changed)
					Builder.Update();
			}
		}

		protected virtual void Equip(EquipDescriptionBase equip)
		{
			// Hands the new description this slot together with the item it replaces.
			equip.Equip(this, CurrentEquipment);
		}

		ObservableList<EquipDescriptionBase> candidateItems;
		public ObservableList<EquipDescriptionBase> CandidateItems
		{
			get { return this.candidateItems; }
			set { this.UpdatePropertyValue("CandidateItems", ref this.candidateItems, value); }
		}

		bool enableSelection;
		public bool EnableSelection
		{
			get { return this.enableSelection; }
			set { this.UpdatePropertyValue("EnableSelection", ref this.enableSelection, value); }
		}
	}

	/// <summary>
	/// A slot paired with a partner found by name. Equipping here may move or drop what the partner
	/// holds, and IsFirst decides which slot of the pair performs the equipping.
	/// </summary>
	public class DependentEquippedLootSlot : EquippedLootSlot
	{
		string otherSlotName;
		DependentEquippedLootSlot otherSlot;
		bool isFirst;

		public DependentEquippedLootSlot(string name, string otherName, bool first)
			: base(name)
		{
			OtherSlotName = otherName;
			IsFirst = first;
		}

		public override void InitializeInternal()
		{
			base.InitializeInternal();
			// The partner is resolved after base initialization. The slot excludes itself in case
			// both share a name, and OtherSlot stays null if the match is not a
			// DependentEquippedLootSlot.
			var slots = Owner.Builder.CharacterData.GearPageData.GetLootSlots(OtherSlotName);
			OtherSlot = slots.Except(new[] { this }).FirstOrDefault() as DependentEquippedLootSlot;
		}

		public string OtherSlotName
		{
			get { return this.otherSlotName; }
			set { this.UpdatePropertyValue("OtherSlotName", ref this.otherSlotName, value); }
		}

		public DependentEquippedLootSlot OtherSlot
		{
			get { return this.otherSlot; }
			set { this.UpdatePropertyValue("OtherSlot", ref this.otherSlot, value); }
		}

		public bool IsFirst
		{
			get { return this.isFirst; }
			set { this.UpdatePropertyValue("IsFirst", ref this.isFirst, value); }
		}

		protected void DoEquip(EquipDescriptionBase first, EquipDescriptionBase second)
		{
			// Equips both items through this slot with no previous item passed, skipping nulls,
			// and the first argument is equipped first.
			if (first != null)
				first.Equip(this, null);

			if (second != null)
				second.Equip(this, null);
		}

		protected override void Equip(EquipDescriptionBase equip)
		{
			// Unequip entries, and any change made while the owner suspends dirtying, fall back to
			// the plain equip.
			if (!(equip is UnequipDescription) && !Owner.SuspendDirty)
			{
                EquipDescription currentEquipment = this.CurrentEquipment as EquipDescription;
                EquipDescriptionBase otherCurrentEquipment = OtherSlot.CurrentEquipment;

                // A two-handed current item occupies both slots, so a single unequip clears both
                // and the partner's item is forgotten.
                if (currentEquipment != null && currentEquipment.IsTwoHanded)
                {
                    // If we are two handing, then we need to unequip the entire thing
                    // Then set other current equipment to null obviously. 
                    currentEquipment.Unequip(this);
                    otherCurrentEquipment = null;
                    Workspace.TallyLoot();
                } 
                else
                {
                    // Each item is unequipped separately, and loot is tallied again after each
                    // removal.
                    if (otherCurrentEquipment != null)
                    {
                        otherCurrentEquipment.Unequip(this);
                        Workspace.TallyLoot();
                    }

                    if (currentEquipment != null)
                    {
                        currentEquipment.Unequip(this);
                        Workspace.TallyLoot();
                    }

                    // If the partner ends up empty and can accept this slot's old item, that item
                    // moves across instead of being dropped.
                    if (otherCurrentEquipment == null && OtherSlot.CandidateItems.Contains(currentEquipment))
                        otherCurrentEquipment = currentEquipment;
                }

                var equipment = equip as EquipDescription;

                // A new two-handed item clears the partner. The same item in both slots is kept
                // only when at least two are owned.
                if (equipment.IsTwoHanded)
                {
                    otherCurrentEquipment = null;
                } else
                if (Object.Equals(otherCurrentEquipment, equipment))
                {
                    if (equipment.EquippedItem.Quantity < 2)
                        otherCurrentEquipment = null;

                }

				// Both items are always equipped through the first slot of the pair, with that
				// slot's own item going first.
				if (IsFirst)
					DoEquip(equip, otherCurrentEquipment);
				else
					OtherSlot.DoEquip(otherCurrentEquipment, equip);
			}
			else
				base.Equip(equip);
		}
	}

	/// <summary>
	/// A hand slot that offers versatile two-handed and staff-as-weapon choices and treats
	/// two-handed items as held in both hands.
	/// </summary>
	public class EquippedHandSlot : DependentEquippedLootSlot
	{
		public EquippedHandSlot(string name, string otherName, bool first)
			: base(name, otherName, first)
		{ }

		protected override unsafe void AddCandidate(CharacterLootItem item)
		{
			// Besides the normal entry, a versatile weapon adds a two-handed entry and a staff
			// adds a staff-as-weapon entry, so one item can appear several times.
			base.AddCandidate(item);

			var weapon = item.Item as WeaponItem;

			if (weapon != null && weapon.HasProperty("versatile"))
				CandidateItems.Add(new VersatileTwoHandEquipDescription(item) {Owner = Owner });

			if (Workspace.IsStaff(item.Loot))
				CandidateItems.Add(new StaffAsWeaponEquipDescription(item) { Owner = Owner });

		}

		protected override EquipDescriptionBase CreateCurrentEquippedDescription(CharacterLootItem item)
		{
			// When this internal text value equals "1", the equipped versatile weapon is described
			// as held two-handed.
			if (Workspace.GetTextString("_INTERNAL_VersatileUsedTwoHanded") == "1")
				return new VersatileTwoHandEquipDescription(item) { Owner = Owner };

			return base.CreateCurrentEquippedDescription(item);
		}

        public override bool IsItemCandidate(CharacterLootItem i)
        {
			var weapon = i.Item as WeaponItem;

			// An equipped non-versatile weapon shown as "two-hands" is a candidate for each hand,
			// even if its Slots do not name this hand.
			if (weapon != null && i.DisplaySlot.EqualsInvariant("two-hands") && !weapon.HasProperty("versatile") && i.IsEquipped)
				return true;

			return base.IsItemCandidate(i);
        }

		protected override bool IsItemEquippedInThisSlot(CharacterLootItem item)
		{
			// Two-hands items skip the empty-slot and count checks, so both hand slots claim them
			// whenever they are equipped.
			if (item.DisplaySlot.EqualsInvariant("two-hands"))
				return item.IsEquipped;

			return base.IsItemEquippedInThisSlot(item);
		}
	}

    /// <summary>
    /// Groups several slots under one name and is itself a slot owner, which is how GetLootSlots
    /// recurses into it.
    /// </summary>
    public class MultiEquippedLootSlot : RulesEnginePropertyWrapperBase, IEquippedLootSlotOwner
    {
        EquippedLootSlot[] tempSlots;

        public MultiEquippedLootSlot(string name, params EquippedLootSlot[] slots)
        {
            Name = name;
            tempSlots = slots;
        }

        public override void InitializeInternal()
        {
            base.InitializeInternal();
            // Slots given to the constructor are held until initialization, then moved into the
            // owned list, and the temporary array is released.
            EquippedLoot = new ObservableList<IRulesEnginePropertyWrapper>(tempSlots);
            tempSlots = null;
        }


        protected override void UpdateInternal()
        {
            // Updating the group only updates each child in list order.
            foreach (var slot in EquippedLoot)
            {
                slot.Update();
            }
        }

        string name;
        public string Name
        {
            get { return this.name; }
            set { this.UpdatePropertyValue("Name", ref this.name, value); }
        }

        ObservableList<IRulesEnginePropertyWrapper> equippedLoot;
        [OwnedList]
        public ObservableList<IRulesEnginePropertyWrapper> EquippedLoot
        {
            get { return this.equippedLoot; }
            set { this.UpdatePropertyValue("EquippedLoot", ref this.equippedLoot, value); }
        }
    }    
}
