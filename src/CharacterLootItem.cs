/*
 * Wraps one native CharLoot record for the gear page. UpdateInternal copies its name, base item,
 * enchantment, slots, counts, set membership and flags from the workspace into change-notifying
 * properties. Save writes the editable fields back and calls Builder.Update, and Remove lowers the
 * count the same way. The static helpers handle packages: an item whose "_RelatedElement" points
 * to another element, where at least one of the two has a lot size above 1. Their counts are
 * redistributed so the larger lot holds as many full lots as fit and the smaller holds the
 * leftover. UpdateAugments reads IsAugment from every item in Owner.CharacterLoot, so those items
 * must already be updated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using AlviVik.XAMLUtilities;
using D20RulesEngine;

namespace RulesEngineCommon
{
    public class CharacterLootItem : RulesEnginePropertyWrapperBase<GearPageData>, IRulesElementWrapper
    {
        /// <summary>
        /// Only stores the pointer, and it may be null for an entry not yet saved. Every other
        /// property is filled by UpdateInternal.
        /// </summary>
        public unsafe CharacterLootItem(CharLoot* loot)
        {
            this.Loot = loot;
        }

        protected unsafe override void UpdateInternal()
        {
            // A null Loot is a blank entry being typed in. It is flagged custom with damage shown,
            // and all other properties keep their current values.
            if (this.Loot == null)
            {
                this.ShowDamage = true;
                this.IsCustom = true;
                return;
            }

            this.CharLootID = new CharLootID(Workspace, Loot);
			
            var elem = Workspace.CharLootBase(Loot);
            // Custom elements are matched against the "Other" category's items. If none wraps this
            // element, a new CustomItem is created with the same Owner, and it is not added to
            // that category.
            if (Workspace.RulesElementCustom(elem))
            {			
                var itemCat = this.Owner.FindLootCategory("Other");
                this.Item = itemCat.Items.FirstOrDefault(i => i.Element == elem);
                if (this.Item == null)
                {
                    this.Item = new CustomItem(elem);
                    this.Item.Owner = this.Owner;
                }
                this.IsCustom = true;
            }
            else
            {
                // SingleOrDefault gives null when no item wraps the element and throws when more
                // than one does. The enchantment lookup below behaves the same way.
                this.Item = this.Owner.AllLoot.SingleOrDefault(l => l.Element == elem);
                this.IsCustom = false;
            }

            var enchant = Workspace.CharLootEnchant(Loot);
			if (enchant != null) {
                this.Enchantment = this.Owner.AllLoot.SingleOrDefault(l => l.Element == enchant);
			} else {
                this.Enchantment = null;
			}
            this.Name = Workspace.CharLootName(Loot);
            // The enchantment takes precedence over the base item.
            this.MagicItem = this.Enchantment != null ? this.Enchantment : this.Item;
            this.DisplaySlot = Workspace.CharLootSlot(Loot);

            var slot = Workspace.CharLootItemSlot(Loot);
            string[] slotArray;
            // Known slot names map to fixed hand or body slots, so "two-hands" becomes only "Main
            // hand". Any other text is split on commas and trimmed, so "Arms, Hands" becomes
            // {"Arms","Hands"}.
            if (!slotTranslations.TryGetValue(slot, out slotArray))
            {
                slotArray = slot.Split(',').Select(s => s.Trim()).ToArray();
            }
			this.Slots = slotArray;

            this.EquippedCount = Workspace.CharLootEquip(Loot);
            // Reset on every update.
            this.PlacedInSlotCount = 0;

            // For the single-unit side of a package, Quantity counts units across both elements;
            // otherwise it is the raw count. Example: loose arrows (lot 1) related to a 20-arrow
            // pack, with 5 loose and 2 packs: PackageCount gives 5*1 + 2*20 = 45.
            this.Quantity = IsPackageRelated(Workspace, Workspace.CharLootBase(Loot)) && !IsPackage(Workspace, Loot) ? PackageCount(Workspace, Loot) : Workspace.CharLootCount(Loot);
			this.IsSilver = Workspace.CharLootSilver(Loot);
            this.ShowItemCard = Workspace.CharLootShowPowerCard(Loot);
            this.Weight = Workspace.CharLootWeight(Loot);
            this.Damage = Workspace.CharLootDamage(Loot);
            this.Notes = Workspace.CharLootNote(Loot);

            // Set membership is read from the enchantment when there is one, otherwise from the
            // base element.
            var itemSetElem = enchant != null ? enchant : elem;

            var SetID = Workspace.RulesElementField(itemSetElem, "_Item_Set_ID");
            this.IsSetItem = !String.IsNullOrEmpty(SetID);
            // SetInfo is built even when SetID is empty, so it is never null after an update.
            this.SetInfo = new ItemSet(Workspace, SetID);

            this.IsUsable = Workspace.IsProficient(elem, enchant);

            // Damage is shown for weapons, and also for any item flagged illegal.
            this.ShowDamage = this.Item is WeaponItem || (this.Item != null && this.Item.IsIllegal);

            this.IsHouseruled = Workspace.CharLootHouserule(Loot);
            this.IsHouseruleEquipped = Workspace.CharLootHouseruleEquipped(Loot);

            this.IsAugment = Workspace.CharLootIsAugment(Loot);
            this.ShowAugment = Workspace.IsMagicWeapon(Loot);

            var displayName = this.Name;
            // The count in brackets is quantity times lot size. Example: Quantity 3 of a lot-20
            // item gives "Arrows (60)". A single item with lot size 1 keeps its plain name.
            if (this.Quantity > 1 || (this.Item != null && this.Item.LotSize > 1))
            {
                displayName = String.Format("{0} ({1})", displayName, Quantity * (this.Item != null ? this.Item.LotSize : 1));
            }
            this.DisplayName = displayName;
        }

        /// <summary>
        /// Rebuilds Augments from scratch, but only for items that can take an augment. The list
        /// holds every loot entry flagged IsAugment. BoundAugment is set to the one whose native
        /// pointer equals this item's bound augment, and stays null if none matches.
        /// </summary>
        public unsafe void UpdateAugments()
        {
            BoundAugment = null;
			this._augments.Clear();
            if (ShowAugment == true)
            {
                var boundLoot = Workspace.CharLootAugment(Loot);
                foreach (var loot in Owner.CharacterLoot)
                {
                    if (loot.IsAugment == true)
                    {
                        this._augments.Add(loot);
                        if (loot.Loot == boundLoot)
                        {
                            BoundAugment = loot;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A blank name saves nothing.
        /// </summary>
        public unsafe void Save()
        {
            if (String.IsNullOrEmpty(Name))
            {
                return;
            }
            // With no item behind the entry, a new custom loot record named after Name replaces
            // Loot before any field is written.
            if (this.Item == null)
            {
                this.Loot = Workspace.CustomLoot(this.Name, null, 1, 0);
            }
			if (this.IsCustom)
			{
                var customElem = Workspace.CharLootBase(this.Loot);
	        	// When a custom item's slot changes, every equipped copy is unequipped first
	        	// (equip delta of minus the equipped count) before the slot field is rewritten. If
	        	// DisplaySlot is null, copies are still unequipped but the field is left as it
	        	// was.
	        	if (Workspace.RulesElementField(customElem, "Item Slot") != this.DisplaySlot)
	        	{
	        		var count = Workspace.CharLootEquip(Loot);
	                if (count != 0)
	                {
	        	        Workspace.AddLoot(new CharLootID(Workspace, Loot), 0, -count, false);
	                }
		        	if (this.DisplaySlot != null)
		        	{
		        		Workspace.RulesElementSetField(customElem, "Item Slot", this.DisplaySlot);
		        	}
	        	}
	        }
			Workspace.SetCharLootName(Loot, this.Name);
			Workspace.SetCharLootSilver(Loot, this.IsSilver);
            Workspace.SetCharLootShowPowerCard(Loot, this.ShowItemCard);
            Workspace.SetCharLootWeight(Loot, this.Weight);
            Workspace.SetCharLootDamage(Loot, this.Damage);
            Workspace.SetCharLootNote(Loot, this.Notes);
            // A null BoundAugment clears the binding in the workspace.
            Workspace.SetCharLootAugment(Loot, this.BoundAugment == null ? null : this.BoundAugment.Loot);

            // Rebuilds the character after all fields are written.
            this.Builder.Update();
        }

        unsafe CharLoot* loot;
        public unsafe CharLoot* Loot
        {
            get { return loot; }
            // The pointer is boxed in an IntPtr so the generic change helper can compare and
            // notify. The raw field is assigned only when the helper reports a change.
            set { var current = new IntPtr(loot); if (this.UpdatePropertyValue("Loot", ref current, new IntPtr(value))) { loot = (CharLoot*)current.ToPointer(); } }
        }
        CharLootID charLootID;
        public CharLootID CharLootID
        {
            get { return charLootID; }
            set { this.UpdatePropertyValue("CharLootID", ref charLootID, value); }
        }
        LootItem item;
        public LootItem Item
        {
            get { return item; }
            set { this.UpdatePropertyValue("Item", ref item, value); }
        }
        LootItem magicitem;
        public LootItem MagicItem
        {
            get { return magicitem; }
            set { this.UpdatePropertyValue("MagicItem", ref magicitem, value); }
        }
		bool isUsable;
		public bool IsUsable
		{
			get { return isUsable; }
			set { this.UpdatePropertyValue("IsUsable", ref isUsable, value); }
		}
		LootItem enchantment;
		public LootItem Enchantment
		{
			get { return enchantment; }
			set { this.UpdatePropertyValue("Enchantment", ref enchantment, value); }
		}
		string displayName;
        public string DisplayName
        {
            get { return displayName; }
            set { this.UpdatePropertyValue("DisplayName", ref displayName, value); }
        }
        int quantity;
        public int Quantity
        {
            get { return quantity; }
            set { this.UpdatePropertyValue("Quantity", ref quantity, value); }
        }
        string name;
		public string Name
		{
			get { return name; }
			set { this.UpdatePropertyValue("Name", ref name, value); }
		}
		string displaySlot;
		public string DisplaySlot
		{
			get { return displaySlot; }
			set { this.UpdatePropertyValue("DisplaySlot", ref displaySlot, value); }
		}
		string[] slots;
		public string[] Slots
		{
			get { return slots; }
			set { this.UpdatePropertyValue("Slots", ref slots, value); }
		}
		bool isSilver;
		public bool IsSilver
		{
			get { return isSilver; }
			set { this.UpdatePropertyValue("IsSilver", ref isSilver, value); }
		}

        /// <summary>
        /// Keys are matched ignoring case. Example: "Off-Hand" finds the off-hand entry, which
        /// lists both hand slots.
        /// </summary>
        private static Dictionary<string, string[]> slotTranslations = new Dictionary<string, string[]>(StringComparer.InvariantCultureIgnoreCase)
        {
            { "off-hand", new string[] { "Main hand", "Off hand" } },
            { "one-hand", new string[] { "Main hand" } },
            { "two-hands", new string[] { "Main hand" } },
            { "head and neck", new string[] { "Head", "Neck" } },
        };

        bool isSetItem;
        public bool IsSetItem
        {
            get { return isSetItem; }
            set { this.UpdatePropertyValue("IsSetItem", ref isSetItem, value); }
        }

        ItemSet _setInfo;
        public ItemSet SetInfo
        {
            get { return _setInfo; }
            set { this.UpdatePropertyValue("SetInfo", ref _setInfo, value); }
        }

        bool _showItemCard;
        public bool ShowItemCard
        {
            get { return _showItemCard; }
            set { this.UpdatePropertyValue("ShowItemCard", ref _showItemCard, value); }
        }

        double weight;
        public double Weight
        {
            get { return weight; }
            set { this.UpdatePropertyValue("Weight", ref weight, value); }
        }

        string damage;
        public string Damage
        {
            get { return damage; }
            set { this.UpdatePropertyValue("Damage", ref damage, value); }
        }

        string notes;
        public string Notes
        {
            get { return notes; }
            set { this.UpdatePropertyValue("Notes", ref notes, value); }
        }

        bool showDamage;
        public bool ShowDamage
        {
            get { return showDamage; }
            set { this.UpdatePropertyValue("ShowDamage", ref showDamage, value); }
        }

		private ObservableList<CharacterLootItem> _augments = new ObservableList<CharacterLootItem>();
		public ObservableList<CharacterLootItem> Augments
		{
			get { return _augments; }
		}
            
		bool showAugment;
        public bool ShowAugment
        {
            get { return showAugment; }
            set { this.UpdatePropertyValue("ShowAugment", ref showAugment, value); }
        }

		bool _isaugment;
		public bool IsAugment
		{
			get { return _isaugment; }
			set { this.UpdatePropertyValue("IsAugment", ref _isaugment, value); }
		}

        CharacterLootItem _boundAugment;
        public CharacterLootItem BoundAugment
        {
            get { return _boundAugment; }
            set { this.UpdatePropertyValue("BoundAugment", ref _boundAugment, value); }
        }

		int equippedCount;
		[CallOnChangedMethod]
        public int EquippedCount
		{
			get { return equippedCount; }
			set { this.UpdatePropertyValue("EquippedCount", ref equippedCount, value); }
		}

        /// <summary>
        /// Pairs with EquippedCount, which carries CallOnChangedMethod. It keeps IsEquipped equal
        /// to EquippedCount &gt; 0.
        /// </summary>
        private void OnEquippedCountChanged()
        {
            this.IsEquipped = this.EquippedCount > 0;
        }

        int placedInSlotCount;
		public int PlacedInSlotCount
		{
			get { return placedInSlotCount; }
			set { this.UpdatePropertyValue("PlacedInSlotCount", ref placedInSlotCount, value); }
		}

        bool isEquipped;
        public bool IsEquipped
        {
            get { return isEquipped; }
            set { this.UpdatePropertyValue("IsEquipped", ref isEquipped, value); }
        }
		bool _ishouseruled;
		public bool IsHouseruled
		{
			get { return _ishouseruled; }
			set { this.UpdatePropertyValue("IsHouseruled", ref _ishouseruled, value); }
		}
		bool _ishouseruleEquipped;
		public bool IsHouseruleEquipped
		{
			get { return _ishouseruleEquipped; }
			set { this.UpdatePropertyValue("IsHouseruleEquipped", ref _ishouseruleEquipped, value); }
		}
		bool _iscustom;
		public bool IsCustom
		{
			get { return _iscustom; }
			set { this.UpdatePropertyValue("IsCustom", ref _iscustom, value); }
		}

		/// <summary>
		/// Null when there is no item, as for a blank or not yet resolved entry.
		/// </summary>
		public unsafe RulesElement* Element { get { return this.Item == null ? null : this.Item.Element; } }

        /// <summary>
        /// Reads the element's "count" field as its lot size. An empty or unparseable value yields
        /// 1, so "20" gives 20 and "abc" gives 1.
        /// </summary>
        private static unsafe int GetLotSize(D20Workspace ws, RulesElement* elem)
        {
            var lotSize = ws.RulesElementField(elem, "count");
            if (String.IsNullOrEmpty(lotSize))
            {
                return 1;
            }
            int ret;
            if (!Int32.TryParse(lotSize, out ret))
            {
                ret = 1;
            }
            return ret;
        }

        private static unsafe int GetLotSize(D20Workspace ws, CharLootID lootID)
        {
            return GetLotSize(ws, lootID.GetBase(ws));
        }

        /// <summary>
        /// Sets the count to an absolute target by adding the difference. Example: a current count
        /// of 3 and a target of 1 calls AddLoot with -2.
        /// </summary>
        private static unsafe void AdjustLootTo(D20Workspace ws, CharLootID lootID, int num)
        {
            ws.AddLoot(lootID, num - GetCount(ws, lootID), 0, false);
        }

        /// <summary>
        /// An entry the character does not hold counts as 0.
        /// </summary>
        static unsafe int GetCount(D20Workspace ws, CharLootID id)
        {
			var charLoot = ws.FindLoot(id);
			if (charLoot == null)
			{
				return 0;
			}
            return ws.CharLootCount(charLoot);
        }

        /// <summary>
        /// True only when the related element exists and at least one of the two lot sizes is above
        /// 1. Two related single-unit elements are treated as unrelated.
        /// </summary>
        public static unsafe bool IsPackageRelated(D20Workspace ws, RulesElement* elem)
        {
            var related = ws.RulesElementField(elem, "_RelatedElement");
            if (String.IsNullOrEmpty(related))
            {
                return false;
            }
            var relElem = ws.FindRulesElement(related);
            if (relElem == null)
            {
                return false;
            }
            if (GetLotSize(ws, relElem) == 1 && GetLotSize(ws, elem) == 1)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// True only for the multi-unit side of a package, such as the 20-arrow pack, not the loose
        /// arrows.
        /// </summary>
        public static unsafe bool IsPackage(D20Workspace ws, CharLoot* loot)
        {
            return GetLotSize(ws, new CharLootID(ws, loot)) > 1 && IsPackageRelated(ws, ws.CharLootBase(loot));
        }

        /// <summary>
        /// Returns the total unit count held across both sides, or 0 if the related element cannot
        /// be found.
        /// </summary>
        public static unsafe int PackageCount(D20Workspace ws, CharLoot* loot)
        {
            var id = new CharLootID(ws, loot);
            var elem = id.GetBase(ws);

            var related = ws.RulesElementField(elem, "_RelatedElement");
            var relElem = ws.FindRulesElement(related);
            if (relElem == null)
            {
                return 0;
            }
            var relID = new CharLootID(ws, relElem);
            
			var ret = 0;

            var lotIDSize = GetLotSize(ws, id);
            ret += GetCount(ws, id) * lotIDSize;
            var lotRelSize = GetLotSize(ws, relID);
            ret += GetCount(ws, relID) * lotRelSize;
            
            return ret;
        }

        /// <summary>
        /// numToAdd is given in lots of id and converted to units. It is added to the units already
        /// held on both sides, and the total is then redistributed. Example: pack 20, loose 1,
        /// holding 2 packs and 5 loose (45 units), and removing 10 loose: 35 units gives 35/20 = 1
        /// pack and 35%20 = 15 loose.
        /// </summary>
        public static unsafe void PackageManipulation(D20Workspace ws, CharLootID id, int numToAdd)
        {
            var addID = id;
            var elem = id.GetBase(ws);

            var related = ws.RulesElementField(elem, "_RelatedElement");
            var relElem = ws.FindRulesElement(related);
            if (relElem == null)
            {
                return;
            }
            var relID = new CharLootID(ws, relElem);
            
            var total = 0;

            var lotIDSize = GetLotSize(ws, addID);
            numToAdd *= lotIDSize;
            total += GetCount(ws, addID) * lotIDSize;
            var lotRelSize = GetLotSize(ws, relID);
            total += GetCount(ws, relID) * lotRelSize;

            // Swaps so relID is always the side with the larger lot size, which receives the whole
            // lots.
            if (lotIDSize > lotRelSize)
            {
                var tempID = addID;
                addID = relID;
                relID = tempID;
                var tempSize = lotIDSize;
                lotIDSize = lotRelSize;
                lotRelSize = tempSize;
            }

            total += numToAdd;

            // Sets the larger side's count first, then sets the smaller side's count to the
            // leftover units.
            AdjustLootTo(ws, relID, total / lotRelSize);
            AdjustLootTo(ws, addID, total % lotRelSize);
        }

        /// <summary>
        /// Unequips only as many copies as no longer fit. Example: count 5, equipped 4, removing 3
        /// leaves 2, so 2 copies are unequipped.
        /// </summary>
        public unsafe void Remove(int number)
        {
            var equipped = this.Workspace.CharLootEquip(this.Loot);
            var targetEquiped = this.Workspace.CharLootCount(this.Loot) - number;
            var toRemove = 0;
            if (equipped > targetEquiped)
            {	
                toRemove = equipped - targetEquiped;
            }
            if (toRemove > equipped)
	        {
                toRemove = equipped;
            }

			// For package items the count change is done by PackageManipulation. number is then
			// zeroed so the AddLoot below only adjusts the equipped count.
			if (IsPackageRelated(this.Workspace, this.Workspace.CharLootBase(this.Loot)))
			{
				var charLootID = new CharLootID(this.Workspace, this.Loot);
				PackageManipulation(this.Workspace, charLootID, -number);
                number = 0;
			}
			
            this.Workspace.AddLoot(new CharLootID(this.Workspace, this.Loot), -number, -toRemove, false);
            this.Builder.Update();
        }
        
        /// <summary>
        /// The enchantment's element, or null when the item is not enchanted.
        /// </summary>
        unsafe RulesElement* IRulesElementWrapper.ExtraInfoElement { get { return Enchantment != null ? Enchantment.Element : null; } }
    }
}
