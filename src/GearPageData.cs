/*
 * Holds the state behind the gear page. At initialization it builds the loot categories from the
 * static list, adds three separately held ritual-style categories, reads every item set and loot
 * element from the workspace, and puts view filters on the character's loot lists. UpdateInternal
 * runs after the workspace changes and rebuilds the character's loot and equipment, the equipped
 * slots, money, encumbrance and load from workspace state. Buying takes the selected loot's cost
 * from carried money, draws any shortfall from banked money, then adds the loot to the workspace
 * and calls Builder.Update. The private Update methods set the selection-dependent cost and
 * can-add/can-buy flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using AlviVik.XAMLUtilities;

namespace RulesEngineCommon
{
	/// <summary>
	/// Serves as the data context for the gear workflow page.
	/// </summary>
	public class GearPageData : RulesEnginePropertyWrapperBase<CharacterBuilderData>, IEquippedLootSlotOwner
	{
		#region .: Static :.

		/// <summary>
		/// Gets an array of all loot categories available for use.
		/// </summary>
		public static LootCategory[] categories
		{
			get
			{
				// A new array and new category objects are built on every read, so each
				// initialization gets its own instances. The first entry becomes the initial
				// SelectedCategory. "Item Sets" must stay an AllItemSetsCategory because
				// InitializeInternal casts to that type. "Other" is the fallback used by
				// FindLootCategory.
				return new LootCategory[]
				{
					new LootCategory("Adventuring Gear"),
					new ArmorCategory("Armor"),
					new MagicEquipmentCategory("Magic Armor"),
					new WeaponCategory("Weapons"),
					new MagicEquipmentCategory("Magic Weapons"),
					new MagicItemCategory("Ki Focuses"),
					new MagicItemCategory("Dragonshard Augments"),
					new LootCategory("Ammunition"),
					new SuperiorImplementCategory("Superior Implements"),
					new MagicEquipmentCategory("Magic Implements"),
					new MagicItemCategory("Orbs"),
					new MagicItemCategory("Rods"),
					new MagicItemCategory("Staffs"),
					new MagicItemCategory("Wands"),
					new MagicItemCategory("Tomes"),
					new MagicItemCategory("Holy Symbols"),
					new MagicItemCategory("Totems"),
					new MagicItemCategory("Reagents"),
					new MagicItemCategory("Arms Slot Items"),
					new MagicItemCategory("Feet Slot Items"),
					new MagicItemCategory("Hands Slot Items"),
					new MagicItemCategory("Head Slot Items"),
					new MagicItemCategory("Neck Slot Items"),
					new MagicItemCategory("Rings"),
					new MagicItemCategory("Waist Slot Items"),
					new MagicItemCategory("Wondrous Items"),
					new MagicItemCategory("Tattoos"),
					new MagicItemCategory("Potions"),
					new MagicItemCategory("Whetstones"),
					new MagicItemCategory("Consumables"),
					new MagicItemCategory("Soulfangs"),
					new MagicItemCategory("Alchemical Items"),
					new MagicItemCategory("Scrolls"),
					new MagicItemCategory("Artifacts"),
					new MagicItemCategory("Intelligent Items"),
					new MagicItemCategory("Boons"),
					new AllItemSetsCategory("Item Sets"),
					new LootCategory("Mounts"),
					new MagicItemCategory("Mount Slot Items"),
					new ArmorCategory("Barding"),
					new MagicItemCategory("Companion Slot Items"),
					new MagicItemCategory("Familiar Slot Items"),
					new LootCategory("Other")
				};
			}
		}

		#endregion

		#region .: Instance :.

		#region .: Fields :.

		/// <summary>
		/// The number of rituals that overrides level requirements.
		/// </summary>
		private string _freeRituals;
		/// <summary>
		/// Selection state for the purchase panel; the can-add, can-buy and cost fields below are
		/// derived from these.
		/// </summary>
		private LootCategory selectedCategory;
		private ObservableList<LootCategory> lootCategories;
		private LootCategory ritualCategory;
		private LootCategory alchemicalCategory;
		private LootCategory _martialPracticeCategory;
		private ObservableList<LootItem> allLoot;
		private ObservableList<LootItem> setLoot;
		private ObservableList<CharacterLootItem> characterLoot;
		private ObservableList<CharacterLootItem> characterEquipment;
		private UnequipDescription unequipItem;
		private double totalEncumbrance;
		private D20RulesEngine.D20Currency carriedMoney;
		private double carriedMoneyWeight;
		private LootItem selectedLoot;
		private CharacterLootItem selectedCharacterLoot;
		private bool canDeleteCharacterLoot;
		private LootItem selectedBaseEquipment;
		/// <summary>
		/// Starts at 1, and AddLoot resets it to 1 after every add.
		/// </summary>
		private int quantityToAdd = 1;
		private bool canBuySelectedLoot;
		private bool canAddSelectedBook;
		private bool canBuySelectedBook;
		private bool canAddSelectedLoot;
		private D20RulesEngine.D20Currency costOfSelectedLoot;
		private D20RulesEngine.D20Currency bankedMoney;
		private D20RulesEngine.D20Currency totalMoney;
		private ObservableList<IRulesEnginePropertyWrapper> equippedLoot;
		private LootCategory selectedRitualCategory;
		private string ritualFilterType = "All";
		private EncumbranceLoadDescription load;
		/// <summary>
		/// Held as object rather than double, so a binding can set any value it accepts.
		/// </summary>
		private object equipmentListHeight = 265.0;

		private double _WeightDiscount;
		private double _EncumbranceLimit;

		#endregion

        #region .: Initialization :.

        /// <summary>
        /// Determines if the magical equipment has a single item.
        /// </summary>
        /// <param name="ws">The workspace.</param>
        /// <param name="loot">The loot.</param>
        /// <returns>True if the equipment has a single item.</returns>
        unsafe bool HasSingleItem(D20RulesEngine.D20Workspace ws, D20RulesEngine.CharLoot* loot)
        {
            // The base element of the character's loot entry is read for its "_RelatedElement"
            // field, the name of another rules element.
            var equipment = ws.CharLootBase(loot);
            var name = ws.RulesElementField(equipment, "_RelatedElement");

            if (String.IsNullOrEmpty(name))
                return false;

            var element = ws.FindRulesElement(name);

            // True only when that name resolves to an element and the element has its own loot
            // entry. UpdateInternal uses this to skip a package that stands for one item.
            return element != null && ws.FindLoot(element) != null;
        }

        /// <summary>
		/// Performs the initialization for this data model.
		/// </summary>
        public override unsafe void InitializeInternal()
		{
			// Both lists must exist before SetUpCharacterLootFilter, which attaches to their
			// default collection views.
			CharacterLoot = new ObservableList<CharacterLootItem>();
			CharacterEquipment = new ObservableList<CharacterLootItem>();

			SetUpCharacterLootFilter(this.CharacterLoot);
			SetUpCharacterLootFilter(this.CharacterEquipment);

			// These three categories are kept out of LootCategories and reached through their own
			// properties and AllLootCategories. They are created first so that category lookups
			// can find them.
			this.RitualCategory = CreateLootCategory("Ritual");
			this.AlchemicalCategory = CreateLootCategory("Alchemical Formula");
			this.MartialPracticeCategory = CreateLootCategory("Martial Practice");
			LootCategories = new ObservableList<LootCategory>(categories);
			AllLoot = new ObservableList<LootItem>();
			SetLoot = new ObservableList<LootItem>();

            // The same cursor drives both loops. The first loop ends only when the iterator
            // returns null, so the second loop also starts from null and walks all loot from the
            // beginning.
            D20RulesEngine.RulesElement* i = null;
			AllItemSetsCategory allSets = FindLootCategory("Item Sets") as AllItemSetsCategory;

            while ((i = Workspace.IterateRulesElements(i, Workspace.StockTypeItemSet())) != null)
			{
				// Each item-set element becomes an empty ItemSetCategory, which the loot loop
				// below fills.
				allSets.Sets.Add(new ItemSetCategory(Workspace, i));
			}

            while ((i = Workspace.IterateAllLoot(i)) != null)
			{
				// CreateLootItem may return null for an element that yields no list entry; such
				// elements are skipped.
				LootItem loot = LootHelpers.CreateLootItem(Builder, i);

				if (loot != null)
				{
					AllLoot.Add(loot);

					if (loot.IsSetItem)
					{                        
                        // A set item whose set cannot be found is still kept in AllLoot but is
                        // listed under no set.
                        ItemSetCategory set = allSets.Find(Workspace, i);

						if (set != null)
							set.Items.Add(loot);
					}
				}
			}

			this.SelectedCategory = this.LootCategories.First();
			this.UnequipItem = new UnequipDescription();

			// The base initialization runs last, after all lists and categories are in place.
			base.InitializeInternal();
		}

		private unsafe void SetUpCharacterLootFilter(ObservableList<CharacterLootItem> list)
		{
			// The filter works on the default view, so every binding to the list sees the filtered
			// items. The list itself keeps all entries.
			CollectionViewSource.GetDefaultView(list).Filter = i =>
			{
				CharacterLootItem item = i as CharacterLootItem;

				// A non-internal item is always shown. An internal item is shown only when it is
				// the monk unarmed strike and carries an enchantment. Every other internal item
				// stays hidden.
				if (!item.Item.IsInternal)
					return true;

                var baseEquip = Workspace.CharLootBase(item.Loot);
                var baseName = Workspace.RulesElementID(baseEquip);

				// Only monk's unarmed strike is listed here
				if (baseName == "ID_INTERNAL_WEAPON_MONK_UNARMED_STRIKE")
				{
					// Make visible only when enchanted
					var enchant = Workspace.CharLootEnchant(item.Loot);
					return enchant != null;
				}

				return false;
			};
		}

		#endregion

		#region .: Properties :.

		#region . Presentation Serialization .

		#region . FreeRituals .

		public string FreeRituals
		{
			get { return _freeRituals; }  
			// UpdatePropertyValue stores the value through the base class's change-tracking path.
			set { this.UpdatePropertyValue("FreeRituals", ref _freeRituals, value); }
		}
		#endregion
		#endregion

		#endregion

		#region .: Display formatting :.

		#region . Text Serialization .

		public void Freebees()
		{
			// Reads the stacked "Free Rituals" text from the workspace, with entries joined by a
			// space.
			FreeRituals = Workspace.GetStackedTextString("Free Rituals", " ");
		}
		#endregion		

		#endregion

		#region . Update .

		/// <summary>
		/// Performs post-import updates for this data model.
		/// </summary>		
		protected override unsafe void UpdateInternal()
		{
			// Each loot item refreshes itself first, because the category updates and the
			// custom-item pass below read from these items.
			foreach (LootItem i in this.AllLoot)
			{
				i.Update();
			}

			// Items not imported in the "Other" category can potentially disappear, or if they are imported
			// resurface from a different category. Account for all custom loot within our data so that any
			// specifically imported "Other" items remain present
			UpdateHouseruledItems();

			// The selection is remembered because the lists are refilled with new wrapper objects.
			// It is matched again after the rebuild.
			CharacterLootItem currentCharacterLoot = this.SelectedCharacterLoot;
			this.CharacterLoot.Clear();
			this.CharacterEquipment.Clear();

            D20RulesEngine.CharLoot* l = null;

            // Walks every character loot entry in the workspace and creates a new
            // CharacterLootItem for each one.
            while ((l = Workspace.IterateCharLoot(l)) != null)
			{
                // A package whose related element has its own loot is skipped, so only the entry
                // for that single item is listed.
                if (CharacterLootItem.IsPackage(Workspace, l) && HasSingleItem(Workspace, l))
                {
                    continue;
                }

                CharacterLootItem item = new CharacterLootItem(l);
				this.CharacterLoot.Add(item);

				// Entries with a quantity below 1, such as 0, are left out of both lists.
				if (item.Quantity < 1)
				{
                    this.CharacterLoot.Remove(item);
					continue;
				}

				// CharacterEquipment holds everything except the ritual, alchemical formula and
				// martial practice entries, which appear only in CharacterLoot.
				if (!(StringHelpers.EqualsInvariant(item.Item.CategoryName, this.RitualCategory.Name)) && !(StringHelpers.EqualsInvariant(item.Item.CategoryName, this.AlchemicalCategory.Name)) && !(StringHelpers.EqualsInvariant(item.Item.CategoryName, this.MartialPracticeCategory.Name)))
				{
					this.CharacterEquipment.Add(item);
				}				
			}

			if (currentCharacterLoot != null)
			{
				// Matching is by item and enchantment rather than by reference, because the old
				// wrapper no longer exists in the list. If nothing matches, the selection becomes
				// null.
				this.SelectedCharacterLoot = this.CharacterLoot.FirstOrDefault(loot => loot.Enchantment == currentCharacterLoot.Enchantment && loot.Item == currentCharacterLoot.Item);
			}

			// Update augments now
			foreach (CharacterLootItem cli in this.CharacterLoot)
			{
				cli.UpdateAugments();
			}

            // AllLootCategories also covers the ritual, alchemical and martial practice
            // categories.
            foreach (LootCategory c in this.AllLootCategories)
			{
				c.Update();
			}

			// Update equipped loot
			this.EquippedLoot = new ObservableList<IRulesEnginePropertyWrapper>
			{				
				new EquippedLootSlot("Body"),
				new EquippedHandSlot("Main Hand", "Off Hand",false),
				new EquippedHandSlot("Off Hand", "Main Hand", true),
				new MultiEquippedLootSlot("Head/Neck", new EquippedLootSlot("Head"), new EquippedLootSlot("Neck")),
				new EquippedLootSlot("Arms"),
				new EquippedLootSlot("Hands"),
				new MultiEquippedLootSlot("Rings",new DependentEquippedLootSlot("Ring","Ring", true), new DependentEquippedLootSlot("Ring", "Ring", false)),
				new EquippedLootSlot("Waist"),
				new EquippedLootSlot("Feet"),
				new MultiEquippedLootSlot("Symbol/Ki", new HolySymbolLootSlot("Symbol"), new EquippedLootSlot("Ki Focus")),
				new EquippedLootSlot("Tattoo")				
			};

			// Money is parsed from the per-level strings, and a new currency object is used for
			// each, so CarriedMoney and BankedMoney never share an instance.
			D20RulesEngine.D20Currency money = new D20RulesEngine.D20Currency();
            money.FromString(Workspace.GetPerLevelString("Carried Money"));
			this.CarriedMoney = money;

			money = new D20RulesEngine.D20Currency();
            money.FromString(Workspace.GetPerLevelString("Stored Money"));
			this.BankedMoney = money;

			// Order matters here. Total encumbrance must be set before UpdateLoad compares it with
			// the strength thresholds.
			this.UpdateTotalEncumbrance();
			this.UpdateLoad();
			this.UpdateEncumbranceLimit();

			Freebees();
			UpdateCanAddSelectedBook();

            // WeightDiscount is read after UpdateEncumbranceLimit has already used the previous
            // value.
            WeightDiscount = Workspace.GetCharStat("Weight Discount");
		}

		private unsafe void UpdateHouseruledItems()
		{
            // Both dictionaries are keyed by the custom items' element pointers. ToDictionary
            // throws if two custom items in one category share an element.
            LootCategory other = FindLootCategory("Other");
            var dict = other.Items.Where(i => i.IsCustom).Select((item, i) => new { Item = item, Index = i }).ToDictionary(p => new IntPtr(p.Item.Element));
            var ritualDict = this.RitualCategory.Items.Where(i => i.IsCustom).Select((item, i) => new { Item = item, Index = i }).ToDictionary(p => new IntPtr(p.Item.Element));
            D20RulesEngine.RulesElement* loot = null;

			// Walks all custom loot in the workspace. An element found in either dictionary is
			// removed from it, so at the end the dictionaries hold only the category items whose
			// elements the workspace no longer reports.
			while ((loot = this.Workspace.IterateAllLoot(loot)) != null)
			{
                if (!this.Workspace.RulesElementCustom(loot))
                    continue;

				// We already imported from the "Other" category, skip it
				if (dict.ContainsKey(new IntPtr(loot)))
				{
					dict.Remove(new IntPtr(loot));
					continue;
				}

				// A custom ritual already held by the ritual category is marked as still present.
				if (ritualDict.ContainsKey(new IntPtr(loot)))
				{
					ritualDict.Remove(new IntPtr(loot));
				}
				else
				{
					// Ye olde import
					var item = LootHelpers.CreateLootItem(this.Builder, loot);
					if (item != null)
						item.Owner = this;
				}
			}

			// Remove the rest from the "Other" category
			foreach (var r in dict.Reverse())
			{
				// Entries still in the dictionary have no matching workspace element, so their
				// items are removed from the category.
				other.Items.Remove(r.Value.Item);
			}

			foreach (var r in ritualDict.Reverse())
			{
				this.RitualCategory.Items.Remove(r.Value.Item);
			}

			// Refreshes the category list so bindings pick up the changed item lists.
			LootCategories.Refresh();
		}

		#endregion

		#region . Creation .

		static LootCategory CreateLootCategory(string name)
		{
			// Picks the category subclass by exact name and falls back to a plain LootCategory for
			// any other name.
			if (StringHelpers.EqualsInvariant(name, "Weapons"))
			{
				return new WeaponCategory(name);
			}

			if (StringHelpers.EqualsInvariant(name, "Magic Weapons") || StringHelpers.EqualsInvariant(name, "Magic Armor"))
			{
				return new MagicEquipmentCategory(name);
			}

			if (StringHelpers.EqualsInvariant(name, "Armor"))
			{
				return new ArmorCategory(name);
			}

			// The three ritual-style names used by InitializeInternal all map to RitualCategory.
			if (StringHelpers.EqualsInvariant(name, "Ritual") || StringHelpers.EqualsInvariant(name, "Alchemical Formula") || StringHelpers.EqualsInvariant(name, "Martial Practice"))
			{
				return new RitualCategory(name);
			}

			return new LootCategory(name);
		}

		#endregion

		#endregion

		#region .: Buying :.

		/// <summary>
		/// Worked example: with 10 gp carried and a cost of 15 gp, the carried copy goes to minus 5
		/// gp. That negative amount is added to a copy of banked money, and carried money is reset
		/// to an empty currency.
		/// </summary>
		public void PayForSelectedLoot()
		{
			// The code works on copies and assigns them back, so change notification fires on
			// assignment.
			D20RulesEngine.D20Currency carried = new D20RulesEngine.D20Currency(CarriedMoney);
			D20RulesEngine.D20Currency stored = null;

			// CostOfSelectedLoot reflects the current selection and quantity, whatever item is
			// passed to BuyLoot.
			carried.Subtract(CostOfSelectedLoot);

			if (carried.IsLess(D20RulesEngine.D20Currency.Zero))
			{
				stored = new D20RulesEngine.D20Currency(BankedMoney);
				stored.Add(carried);

				// No negative-valued money
				carried = new D20RulesEngine.D20Currency();
			}

			// Cash in any leftover currency - this might just be us getting change
			carried.CashIn();

			this.CarriedMoney = carried;

			// Banked money is reassigned only when it was drawn on.
			if (stored != null)
			{
				stored.CashIn();
				this.BankedMoney = stored;
			}
		}

		public void BuySelectedLoot(bool equip)
		{
			BuyLoot(this.SelectedLoot, equip);
		}

		public void AddSelectedLoot(bool equip)
		{
			AddLoot(this.SelectedLoot, equip);
		}

		public void BuyLoot(LootItem item, bool equip)
		{
			// Payment happens before the add, and both use the current selection's cost and
			// QuantityToAdd.
			PayForSelectedLoot();
			AddLoot(item, equip);
		}

		public unsafe void AddLoot(LootItem item, bool equip)
		{
            D20RulesEngine.CharLootID charLootId = null;

            // The selected item goes through GetSelectedCharLootID so that its base equipment and
            // enchantment are combined. Any other item is added as its bare element with no
            // enchantment.
            if (item == SelectedLoot)
            {
                charLootId = GetSelectedCharLootID();
            }
            else
            {
                if (item == null || item.Element == null)
                    return;

                charLootId = new D20RulesEngine.CharLootID(Workspace, item.Element, null);
            }

			// A package-related base is handled by PackageManipulation with the current quantity,
			// instead of by the normal add calls.
			if (CharacterLootItem.IsPackageRelated(Workspace, charLootId.GetBase(Workspace)))
			{
				CharacterLootItem.PackageManipulation(Workspace, charLootId, QuantityToAdd);
			}
			else
			{
				// An equipped holy symbol is recorded as the character's symbol
                if (Workspace.IsHolySymbol(item.Element))
				{
					// Equipping a holy symbol only stores its name in a text string. The symbol
					// itself is then added as unequipped loot.
					if (equip)
					{
                        Workspace.SetTextString("_INTERNAL_EquippedSymbol", item.Name);
						equip = false;
					}
				}


				if (equip)
					Workspace.AddEquippedLoot(charLootId, QuantityToAdd);
				else
					Workspace.AddLoot(charLootId, QuantityToAdd);
			}

			this.QuantityToAdd = 1;
			// The builder update rebuilds the workspace state that UpdateInternal reads back.
			this.Builder.Update();
		}

		private unsafe D20RulesEngine.CharLootID GetSelectedCharLootID()
		{
            D20RulesEngine.RulesElement* element = null;
            D20RulesEngine.RulesElement* enchant = null;

            // In a magic equipment category the selected loot is the enchantment and
            // SelectedBaseEquipment is the item it goes on. Elsewhere the selected loot is the
            // item and has no enchantment.
            if (SelectedCategory is MagicEquipmentCategory)
            {
                element = SelectedBaseEquipment.Element;
                enchant = SelectedLoot.Element;
            }
            else
                element = SelectedLoot.Element;
            
            return new D20RulesEngine.CharLootID(Workspace, element, enchant);
		}

		#endregion

		#region .: Inventory :.

		#region . Categories .

		public LootCategory SelectedCategory
		{
			get { return selectedCategory; }
			set { this.UpdatePropertyValue("SelectedCategory", ref selectedCategory, value); }
		}

		[OwnedList]
		public ObservableList<LootCategory> LootCategories
		{
			get { return lootCategories; }
			private set { this.UpdatePropertyValue("LootCategories", ref lootCategories, value); }
		}

		/// <summary>
		/// Gets all loot categories including the ritual, alchemical formula and martial practice categories.
		/// </summary>
		public IEnumerable<LootCategory> AllLootCategories
		{
			get
			{
				// Yields the visible categories first, then the three ritual-style ones, so
				// FindLootCategory can search all of them.
				foreach (LootCategory category in this.LootCategories)
				{
					yield return category;
				}

				yield return this.RitualCategory;
				yield return this.AlchemicalCategory;
				yield return this.MartialPracticeCategory;
			}
		}

		[OwnedObject]
		public LootCategory RitualCategory
		{
			get { return ritualCategory; }
			set { this.UpdatePropertyValue("RitualCategory", ref ritualCategory, value); }
		}

		
		[OwnedObject]
		public LootCategory AlchemicalCategory
		{
			get { return alchemicalCategory;}
			set { this.UpdatePropertyValue("AlchemicalCategory", ref alchemicalCategory, value); }
		}

		[OwnedObject]
		public LootCategory MartialPracticeCategory
		{
			get { return _martialPracticeCategory; }
			set { this.UpdatePropertyValue("MartialPracticeCategory", ref _martialPracticeCategory, value); }
		}

		[OwnedList]
		public ObservableList<LootItem> AllLoot
		{
			get { return this.allLoot; }
			private set { this.UpdatePropertyValue("AllLoot", ref allLoot, value); }
		}

		[OwnedList]
		public ObservableList<LootItem> SetLoot
		{
			get { return setLoot; }
			private set { this.UpdatePropertyValue("SetLoot", ref setLoot, value); }
		}

		#endregion

		#region . Carried items .

		/// <summary>
		/// The carried items.
		/// </summary>
		[OwnedList]
		public ObservableList<CharacterLootItem> CharacterLoot
		{
			get { return characterLoot; }
			set { this.UpdatePropertyValue("CharacterLoot", ref characterLoot, value); }
		}

		public ObservableList<CharacterLootItem> CharacterEquipment
		{
			get { return characterEquipment; }
			set { this.UpdatePropertyValue("CharacterEquipment", ref characterEquipment, value); }
		}

		[OwnedObject]
		public UnequipDescription UnequipItem
		{
			get { return this.unequipItem; }
			set { this.UpdatePropertyValue("UnequipItem", ref unequipItem, value); }
		}

		/// <summary>
		/// The total burden from all carried inventory.
		/// </summary>
		[CallUpdateMethod]
		[DependentProperty("Load")]
		public double TotalEncumbrance
		{
			get { return totalEncumbrance; }
			set { this.UpdatePropertyValue("TotalEncumbrance", ref totalEncumbrance, value); }
		}

		private void UpdateTotalEncumbrance()
		{
            // A negative weight stat is clamped to 0 before coin weight is added.
            double weight = Workspace.StockStatWeight();

			if (weight < 0)
				weight = 0;

			weight += CarriedMoneyWeight;

			TotalEncumbrance = weight;
		}

		#endregion

		#region . Money .

		/// <summary>
		/// Changes to carried money also feed the coin weight and TotalMoney.
		/// </summary>
		[InvalidateOnPropertyChange]
		[DependentProperty("CarriedMoneyWeight")]
		[PerLevelStringPropertyStorage(Name = "Carried Money")]
		[DependentProperty("TotalMoney")]
		public D20RulesEngine.D20Currency CarriedMoney
		{
			get { return carriedMoney; }
			set { this.UpdatePropertyValue("CarriedMoney", ref carriedMoney, value); }
		}

		private void UpdateCarriedMoneyWeight()
		{
			// Weight due to carried money, rounded down
			double weight = CarriedMoney.Copper + CarriedMoney.Silver + CarriedMoney.Gold + CarriedMoney.Platinum + CarriedMoney.Astral / 10.0;
			CarriedMoneyWeight = Math.Floor(weight / 50.0);
		}

		
		[CallUpdateMethod]
		[DependentProperty("TotalEncumbrance")]
		public double CarriedMoneyWeight
		{
			get { return carriedMoneyWeight; }
			set { this.UpdatePropertyValue("CarriedMoneyWeight", ref carriedMoneyWeight, value); }
		}

		#endregion

		#region . Purchase .

		[DependentProperty("CanAddSelectedLoot")]
		[DependentProperty("CostOfSelectedLoot")]
		public LootItem SelectedLoot
		{
			get { return selectedLoot; }
			set { this.UpdatePropertyValue("SelectedLoot", ref selectedLoot, value); }
		}

		public LootItem SelectedScroll
		{
			get
			{
				// Looks for "Scroll of " followed by the selected loot's name, first in AllLoot
				// and then among custom items in "Other". A non-null SelectedLoot is required, and
				// the result is null if neither search finds a match.
				return this.AllLoot.FirstOrDefault(i => StringHelpers.EqualsInvariant(i.Name, "Scroll of " + this.SelectedLoot.Name))
					   ?? this.FindLootCategory("Other").Items.FirstOrDefault(i => i.IsCustom && StringHelpers.EqualsInvariant(i.Name, "Scroll of " + this.SelectedLoot.Name));
			}
		}


		[DependentProperty("CanDeleteCharacterLoot")]
		public CharacterLootItem SelectedCharacterLoot
		{
			get { return selectedCharacterLoot; }
			set { this.UpdatePropertyValue("SelectedCharacterLoot", ref selectedCharacterLoot, value); }
		}

		
		[CallUpdateMethod]
		public bool CanDeleteCharacterLoot
		{
			get { return canDeleteCharacterLoot; }
			set { this.UpdatePropertyValue("CanDeleteCharacterLoot", ref canDeleteCharacterLoot, value); }
		}

		private void UpdateCanDeleteCharacterLoot()
		{
            // Deleting is allowed whenever any character loot is selected.
            this.CanDeleteCharacterLoot = SelectedCharacterLoot != null;
		}


		[DependentProperty("CostOfSelectedLoot")]
		[DependentProperty("CanAddSelectedLoot")]
		public LootItem SelectedBaseEquipment
		{
			get { return selectedBaseEquipment; }
			set { this.UpdatePropertyValue("SelectedBaseEquipment", ref selectedBaseEquipment, value); }
		}

		/// <summary>
		/// The quantity to add when purchasing loot.
		/// </summary>
		[DependentProperty("CostOfSelectedLoot")]
		public int QuantityToAdd
		{
			get { return quantityToAdd; }
			set { this.UpdatePropertyValue("QuantityToAdd", ref quantityToAdd, value); }
		}

		#region . Can Add Selected Loot .

		private void UpdateCanAddSelectedLoot()
		{
			// Assigns the result of ValidateSelectedLoot to CanAddSelectedLoot.
			this.CanAddSelectedLoot = this.ValidateSelectedLoot();
		}

        private unsafe bool ValidateSelectedLoot()
        {
            // In a magic equipment category, adding needs both an enchantment and a base item, and
            // the workspace must accept that pair. Elsewhere any selected loot that is not an
            // enchantment qualifies.
            if (this.SelectedCategory is MagicEquipmentCategory)
                return this.SelectedLoot != null && this.SelectedBaseEquipment != null && Workspace.IsValidLoot(this.SelectedBaseEquipment.Element, this.SelectedLoot.Element);
            else
                return this.SelectedLoot != null && !Workspace.IsEnchantment(this.SelectedLoot.Element);
        }

		#endregion

		#region . Can Buy Selected Loot .

		private void UpdateCanBuySelectedLoot()
		{
			// Buying needs, in order: the loot can be added, something is selected and it is
			// buyable. In a magic category the chosen base must also be buyable. Only then is the
			// price compared with total money.
			if (!this.CanAddSelectedLoot || this.SelectedLoot == null || !this.SelectedLoot.IsBuyable)
			{
				this.CanBuySelectedLoot = false;
				return;
			}
            else if (this.SelectedCategory is MagicEquipmentCategory && this.SelectedBaseEquipment != null && !this.SelectedBaseEquipment.IsBuyable)
            {
                this.CanBuySelectedLoot = false;
                return;
            }


			// CompareTo(...) >= 0 means total money, carried plus banked, covers the cost exactly
			// or with room to spare.
			this.CanBuySelectedLoot = this.CanAddSelectedLoot && this.TotalMoney.CompareTo(CostOfSelectedLoot) >= 0;
		}

		#endregion

		#region . Cost of Selected Loot .

        private unsafe void UpdateCostOfSelectedLoot()
        {
            if (SelectedLoot == null)
            {
                // No selection gives a null cost rather than a zero one.
                CostOfSelectedLoot = null;
                return;
            }

            D20RulesEngine.D20Currency cost = new D20RulesEngine.D20Currency();
            D20RulesEngine.RulesElement* enchant = null;
            D20RulesEngine.RulesElement* item = SelectedLoot.Element;

            if (SelectedCategory is MagicEquipmentCategory)
            {
                enchant = item;

                // An enchantment with no base item yet gets an empty currency, so the cost shows
                // as zero instead of null.
                if (SelectedBaseEquipment == null)
                {
                    CostOfSelectedLoot = cost;
                    return;
                }
                else
                    item = SelectedBaseEquipment.Element;
                 
            }

            // The workspace fills in the unit cost, which is then scaled. For example, a 2 gp item
            // with QuantityToAdd 3 costs 6 gp.
            Workspace.LootCost(item, enchant, cost);
            cost.Multiply(this.QuantityToAdd);
            CostOfSelectedLoot = cost;
        }


		#region . Can Buy Selected Loot .

		[DependentProperty("CanBuySelectedBook")]
		[CallUpdateMethod]
		public bool CanBuySelectedLoot
		{
			get { return canBuySelectedLoot; }
			set { this.UpdatePropertyValue("CanBuySelectedLoot", ref canBuySelectedLoot, value); }
		}
		#endregion

		#region . Can Add Selected Book .

		[CallUpdateMethod]
		[DependentProperty("CanBuySelectedBook")]
		public bool CanAddSelectedBook
		{
			get { return canAddSelectedBook; }
			set { this.UpdatePropertyValue("CanAddSelectedBook", ref canAddSelectedBook, value); }
		}

		private unsafe void UpdateCanAddSelectedBook()
		{
			// A book can be added only when general adding is allowed and the character holds no
			// loot with the same element, so at most one copy is held.
			this.CanAddSelectedBook = this.CanAddSelectedLoot && !this.CharacterLoot.Any(i => i.Item.Element == this.SelectedLoot.Element);
		}

		#endregion

		#region . Can Buy Selected Book .

		[CallUpdateMethod]
		public bool CanBuySelectedBook
		{
			get { return canBuySelectedBook; }
			set { this.UpdatePropertyValue("CanBuySelectedBook", ref canBuySelectedBook, value); }
		}

		private void UpdateCanBuySelectedBook()
		{
			// Assigns true only when the selected loot can be both bought and added as a book.
			this.CanBuySelectedBook = this.CanBuySelectedLoot && this.CanAddSelectedBook;
		}

		#endregion

		#region . Can Add Selected Loot .

		[CallUpdateMethod]
		[DependentProperty("CanAddSelectedBook")]
		[DependentProperty("CanBuySelectedLoot")]
		public bool CanAddSelectedLoot
		{
			get { return canAddSelectedLoot; }
			set { this.UpdatePropertyValue("CanAddSelectedLoot", ref canAddSelectedLoot, value); }
		}

		#endregion

		#region . Cost of Selected Loot .

		[CallUpdateMethod]
		[DependentProperty("CanBuySelectedLoot")]
		public D20RulesEngine.D20Currency CostOfSelectedLoot
		{
			get { return costOfSelectedLoot; }
			set { this.UpdatePropertyValue("CostOfSelectedLoot", ref costOfSelectedLoot, value); }
		}

		#endregion

		#endregion

		#endregion

		#region . Money .


		[DependentProperty("TotalMoney")]
		[InvalidateOnPropertyChange]
		[PerLevelStringPropertyStorage(Name = "Stored Money")]
		public D20RulesEngine.D20Currency BankedMoney
		{
			get { return bankedMoney; }
			set { this.UpdatePropertyValue("BankedMoney", ref bankedMoney, value); }
		}

		private void UpdateTotalMoney()
		{
			// Either balance may be null. The sum starts from a copy of carried money or an empty
			// currency, then adds banked money if present.
			D20RulesEngine.D20Currency money = this.CarriedMoney == null ? new D20RulesEngine.D20Currency() : new D20RulesEngine.D20Currency(CarriedMoney);

			if (this.BankedMoney != null)
				money.Add(this.BankedMoney);

			TotalMoney = money;
		}

		[CallUpdateMethod]
		[DependentProperty("CanBuySelectedLoot")]
		public D20RulesEngine.D20Currency TotalMoney
		{
			get { return totalMoney; }
			private set { this.UpdatePropertyValue("TotalMoney", ref totalMoney, value); }
		}

		#endregion

		#region . Equipment .

		[OwnedList]
		public ObservableList<IRulesEnginePropertyWrapper> EquippedLoot
		{
			get { return equippedLoot; }
			set { this.UpdatePropertyValue("EquippedLoot", ref equippedLoot, value); }
		}

		#endregion

		#region . Rituals .

		[CallOnChangedMethod]
		public string RitualFilterType
		{
			get { return this.ritualFilterType; }
			set { this.UpdatePropertyValue("RitualFilterType", ref ritualFilterType, value); }
		}

		public LootCategory SelectedRitualCategory
		{
			get { return this.selectedRitualCategory; }
			set { this.UpdatePropertyValue("SelectedRitualCategory", ref selectedRitualCategory, value); }
		}

		private void OnRitualFilterTypeChanged()
		{
			// Refreshes the selected ritual category's item view so its filter runs again against
			// the new filter type. SelectedRitualCategory must be set before RitualFilterType
			// changes.
			this.SelectedRitualCategory.Items.Refresh();
		}

		#endregion

		#region . Load .
		/// <summary>
		/// Gets the carrying downtime effects at this burden level.
		/// </summary>
		[CallUpdateMethod]
		public EncumbranceLoadDescription Load
		{
			get { return load; }
			set { this.UpdatePropertyValue("Load", ref load, value); }
		}

		private void UpdateLoad()
		{
			// The strength score plus its load adjustment sets three thresholds. Example: a score
			// of 14 gives Normal up to 140, Heavy up to 280, Drag up to 700, and Overloaded above
			// 700.
			int strScore = Workspace.StockStatSTR();
			strScore += Workspace.StockStatStrLoadAdjust();

			if (this.TotalEncumbrance <= strScore * 10)
				Load = EncumbranceLoadDescription.Normal;
			else if (this.TotalEncumbrance <= strScore * 20)
				Load = EncumbranceLoadDescription.Heavy;
			else if (this.TotalEncumbrance <= strScore * 50)
				Load = EncumbranceLoadDescription.Drag;
			else
				Load = EncumbranceLoadDescription.Overloaded;
		}
		/// <summary>
		/// Any weight discount from magical effects.
		/// </summary>
		[DependentProperty("EncumbranceLimit")]
		public double WeightDiscount
		{
			// Goes through the static property data instead of UpdatePropertyValue with a name
			// string.
			get { return WeightDiscountProperty.GetPropertyValue(this, ref this._WeightDiscount); }
			set { WeightDiscountProperty.UpdatePropertyValue(this, ref this._WeightDiscount, value); }
		}
		/// <summary>
		/// Gets the weight load limit of this character at its current load.
		/// </summary>
		[CallUpdateMethod]
		public double EncumbranceLimit
		{
			get { return EncumbranceLimitProperty.GetPropertyValue(this, ref this._EncumbranceLimit); }
			set { EncumbranceLimitProperty.UpdatePropertyValue(this, ref this._EncumbranceLimit, value); }
		}

		protected void UpdateEncumbranceLimit()
		{
			int strScore = Workspace.StockStatSTR() + Workspace.StockStatStrLoadAdjust();
			// The limit is the Normal-load threshold plus the discount. A score of 14 with a
			// discount of 5 gives 145.
			EncumbranceLimit = (strScore * 10) + WeightDiscount;
		}
		#endregion

		public object EquipmentListHeight
		{
			get { return this.equipmentListHeight; }
			set { this.UpdatePropertyValue("EquipmentListHeight", ref equipmentListHeight, value); }
		}

		/// <summary>
		/// Finds a loot category by name.
		/// </summary>
		public LootCategory FindLootCategory(string name)
		{
            // Matching is on the category's name through StringHelpers.EqualsInvariant, and it
            // includes the ritual-style categories. When no name matches, the search falls back to
            // the "Other" category.
            return  
                this.AllLootCategories.SingleOrDefault(c => StringHelpers.EqualsInvariant(c.Name, name))
                ??
                FindLootCategory("Other");
		}

		int deleteCount = 0;

		public int DeleteCount
		{
			get { return this.deleteCount; }
			set { this.UpdatePropertyValue("DeleteCount", ref deleteCount, value); }
		}
		#endregion
		/// <summary>
		/// Looked up by type and property name, so the string must match the property it backs.
		/// </summary>
		public static PropertyUpdatePropertyData WeightDiscountProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(GearPageData), "WeightDiscount");
		public static PropertyUpdatePropertyData EncumbranceLimitProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(GearPageData), "EncumbranceLimit");
	}
}
