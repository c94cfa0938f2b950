/*
 * Models loot categories and loot items for the gear page. A LootCategory owns an observable item
 * list, a view over that list that applies the virtual Filter, and a GridView built on first use
 * whose sorting is tied to that view. Subclasses override CreateGridView and Filter; ArmorCategory
 * adds armor columns, a grouped view without the filter, and a condition for masterwork armor. A
 * LootItem reads its fields from its rules element in InitializeInternal and then adds itself to
 * the owner's category by name. UpdateInternal refreshes its houserule flag. Items order by level
 * and then name, and are equal when they have the same runtime type and the same element.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using D20RulesEngine;
using AlviVik.XAMLUtilities;

namespace RulesEngineCommon
{
    public class LootCategory : RulesEnginePropertyWrapperBase<GearPageData>
    {
        public LootCategory(string name)
        {
            Name = name;
            // The item list starts empty and is filled as items add themselves through
            // LootItem.AddToCategory.
            Items = new ObservableList<LootItem>();
        }

        private string _name;
        public string Name
        {
            get
            {
                return this._name;
            }
            private set
            {
                this.UpdatePropertyValue("Name", ref this._name, value);
            }
        }

        /// <summary>
        /// Weight column with rolled up lb. suffix.
        /// </summary>
        protected static GridViewColumn WeightColumn
        {
            get
            {
                // A new column is built on each access. It binds Weight and formats it with
                // WeightFormat, whose empty middle section makes the first section cover negatives
                // too. So 1500 shows "1,500 lb.", -3 shows "-3 lb." and 0 shows "---".
                return GridHelpers.RightAlign(GridHelpers.Format(GridHelpers.BasicColumn("Weight", "Weight"), WeightFormat));
            }
        }

        /// <summary>
        /// What format the weight column is displayed in.
        /// </summary>
        public static string WeightFormat = ",# lb.;;---";

        /// <summary>
        /// Price column's style.
        /// </summary>
        protected static GridViewColumn PriceColumn
        {
            get
            {
                return GridHelpers.RightAlign(GridHelpers.BasicColumn("Price"));
            }
        }

        /// <summary>
        /// Level column used for sorting items by level.
        /// </summary>
        protected static GridViewColumn LevelColumn
        {
            get
            {
                // The three-section format shows positives as plain digits and negatives with a
                // minus sign, and zero as "*". A level-0 item shows "*" and a level-12 item shows
                // "12".
                return GridHelpers.Format(GridHelpers.RightAlign(GridHelpers.BasicColumn("Lvl", "Level")), "##;-##;*");
            }
        }

        /// <summary>
        /// Get the default view a loot item. This houses the general loot information.
        /// </summary>
        public static GridView DefaultView
        {
            get
            {
                // A new GridView with its own column instances is returned on each access, so no
                // column is shared between two views.
                return new GridView()
                {
                    Columns =
                    {
                        GridHelpers.BasicColumn("Item", "NameDisplay"),
                        PriceColumn,
                        WeightColumn,
                    }
                };
            }
        }

        private ViewBase view;
        /// <summary>
        /// Get the view associated with this category of loot item.
        /// </summary>
        public ViewBase View
        {
            get
            {
                // The view is built once and cached. ItemsView is read before sort setup so the
                // grid's sorting can attach to the filtered items view. The GetIsSortInitialized
                // check keeps a GridView from being initialized twice.
                if (this.view == null)
                {
                    this.view = this.CreateGridView();
                    var itemsView = ItemsView;
                    var gv = this.view as GridView;
                    if (gv != null && !SortableListViewResources.GetIsSortInitialized(gv))
                    {
                        SortableListViewResources.InitializeView(gv, itemsView);
                    }
                }
                return this.view;
            }
        }

        /// <summary>
        /// Override this function in order to create a gridview from this loot type.
        /// </summary>
        protected virtual ViewBase CreateGridView()
        {
            // Subclasses that do not override this get the generic Item, Price and Weight layout.
            return DefaultView;
        }

        private ObservableList<LootItem> _items;
        public ObservableList<LootItem> Items
        {
            get
            {
                return this._items;
            }
            set
            {
                this.UpdatePropertyValue("Items", ref this._items, value);
            }
        }

        /// <summary>
        /// The metadata object handles reads and writes of ItemsView for this type. The getter goes
        /// through it rather than returning the field directly.
        /// </summary>
        public static PropertyUpdatePropertyData ItemsViewProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(LootCategory), "ItemsView");

        private ObservableListView _ItemsView;
        [LazyAttribute]
        public ObservableListView ItemsView
        {
            get
            {
                return ItemsViewProperty.GetPropertyValue(this, ref this._ItemsView);
            }
            set
            {
                ItemsViewProperty.UpdatePropertyValue(this, ref this._ItemsView, value);
            }
        }

        protected ObservableListView CreateItemsView()
        {
            // The predicate calls the virtual Filter, so a subclass override such as
            // ArmorCategory's decides what this view shows.
            return new ObservableListView(Items) { Filter = i => Filter((LootItem)i) };
        }

        public virtual bool Filter(LootItem lootItem)
        {
            // The base rule hides items whose InternalOnly field parsed to a nonzero value.
            return !lootItem.IsInternal;
        }
    }

    public abstract class EnchantableEquipmentCategory
        : LootCategory
    {
        public EnchantableEquipmentCategory(string name)
            : base(name)
        {

        }

        public abstract ICollectionView BaseItemsView { get; }
        /// <summary>
        /// By default, enchantable-item lists use the same rule as the category's own view.
        /// </summary>
        public virtual bool FilterEnchantableItem(LootItem item)
        {
            return Filter(item);
        }
    }

    public class ArmorCategory : EnchantableEquipmentCategory
    {
        public ArmorCategory(string name)
            : base(name)
        {

        }

        private ICollectionView baseView;
        private int[] NecessaryLevel = { 1, 6, 11, 16, 21, 26 };

        protected override ViewBase CreateGridView()
        {
            return new GridView()
            {
                Columns =
                {
                    GridHelpers.Style(GridHelpers.BasicColumn("Armor", "NameDisplay"), EnchantableEquipmentItem.EquipmentNameStyle),
                    GridHelpers.Format(GridHelpers.BasicColumn("Armor Bonus", "Bonus"), NumberFormat.NumberWithSign),
                    GridHelpers.Format(GridHelpers.BasicColumn("Check", "Check"), NumberFormat.NumberWithSign),
                    GridHelpers.Format(GridHelpers.BasicColumn("Speed", "Speed"), NumberFormat.NumberWithSign),
                    PriceColumn,
                    WeightColumn,
                }
            };
        }

        public override ICollectionView BaseItemsView
        {
            get
            {
                // This view is built once over the same Items list and grouped by BaseArmorName.
                // No Filter is set on it, unlike ItemsView.
                if (this.baseView == null)
                {
                    this.baseView = new ObservableListView(Items);
                    this.baseView.SortDescriptions.Add(new SortDescription(null, ListSortDirection.Ascending));
                    this.baseView.GroupDescriptions.Add(new PropertyGroupDescription("BaseArmorName"));
                }
                return this.baseView;
            }
        }

        public override unsafe bool Filter(LootItem lootItem)
        {
            // Internal items are rejected before the armor-specific checks.
            if (!base.Filter(lootItem))
            {
                return false;
            }

            var armorItem = lootItem as ArmorItem;
            if (armorItem != null)
            {
                if (armorItem.IsMasterWork)
                {
                    // Masterwork armor passes only when the workspace has the element returned by
                    // InherentBonuses. Other armor passes, and loot that is not an ArmorItem is
                    // rejected.
                    return this.Workspace.HasRulesElement(this.Workspace.InherentBonuses());
                }

                return true;
            }

            return false;
        }

        public override bool FilterEnchantableItem(LootItem item)
        {
            // Because EnchantableEquipmentCategory does not override Filter, this calls
            // LootCategory.Filter directly. Enchantable lists therefore drop only internal items
            // and skip the armor-type and masterwork checks.
            return base.Filter(item);
        }
    }

    public abstract class LootItem
        : RulesEnginePropertyWrapperBase<GearPageData>,
        IRulesElementWrapper,
        IComparable
    {
        /// <summary>
        /// Only the element is stored here, and the names start as empty strings rather than null.
        /// Every other field is loaded later in InitializeInternal, which reads through the
        /// Workspace.
        /// </summary>
        public unsafe LootItem(RulesElement* elem)
        {
            this.Element = elem;
            this.Name = "";
            this.DisplayName = "";
        }

        public override unsafe void InitializeInternal()
        {
            base.InitializeInternal();
            // Without an element every field keeps its default, and the item joins no category.
            if (this.Element == null)
            {
                // Skip the remaining construction if there is no element.
                return;
            }
            this.Name = this.Workspace.RulesElementName(Element).Trim();
            this.Weight = NumberHelpers.TryParseInt32Invariant(this.Workspace.RulesElementBaseField(Element, "Weight"));
            this.Price = this.CalculateCost();
            this.Type = this.Workspace.RulesElementField(Element, "type");
            this.Slot = this.Workspace.RulesElementField(Element, "Item Slot");
            this.IsCustom = this.Workspace.RulesElementCustom(Element);
            this.IsInternal = NumberHelpers.TryParseInt32Invariant(this.Workspace.RulesElementField(Element, "InternalOnly")) != 0;
            this.Level = NumberHelpers.TryParseInt32Invariant(this.Workspace.RulesElementField(Element, "Level"));
            // Unlike the other numeric fields, count is parsed with 1 passed as the second
            // argument.
            this.LotSize = NumberHelpers.TryParseInt32Invariant(this.Workspace.RulesElementField(Element, "count"), 1);
            // An item is buyable when its _CannotBeBought field is null or empty. Under Essentials
            // rules, a non-empty rarity other than "Common" also makes it unbuyable, compared
            // case-insensitively in the current culture. So "uncommon" blocks buying, while an
            // empty rarity leaves the item buyable.
            this.IsBuyable = string.IsNullOrEmpty(this.Workspace.RulesElementField(Element, "_CannotBeBought"));
            if (this.IsBuyable && this.Workspace.UseEssentialsRules())
            {
                var rarity = this.Workspace.RulesElementField(Element, "_Rarity");
                if (!string.IsNullOrEmpty(rarity) && !string.Equals(rarity, "Common", StringComparison.CurrentCultureIgnoreCase))
                {
                    this.IsBuyable = false;
                }
            }
            this.DisplayName = Name;
            this.IsSetItem = !string.IsNullOrEmpty(this.Workspace.RulesElementField(Element, "_Item_Set_ID"));
            // The lot size is appended only above one. For example, Name "Arrows" with LotSize 30
            // gives DisplayName "Arrows (30)".
            if (LotSize > 1)
            {
                this.DisplayName = DisplayName + " (" + LotSize + ")";
            }
            // Category membership runs last because it reads IsCustom and CategoryName, which must
            // already be set.
            InitializeCategoryMembership();
        }

        private string displayName;
        public string DisplayName
        {
            get { return this.displayName; }
            set { this.UpdatePropertyValue("DisplayName", ref this.displayName, value); }
        }

        protected virtual SetItemName NameObjectProvider()
        {
            // The name object takes a snapshot of DisplayName, IsSetItem and IsHouseruled.
            return new SetItemName(DisplayName, IsSetItem, IsHouseruled);
        }

        private SetItemName _nameDisplay;
        public object NameDisplay
        {
            get
            {
                // The name object is built on first read and cached. Later changes to DisplayName
                // or IsSetItem are not reflected; only the houserule flag is pushed in by
                // UpdateInternal.
                if (_nameDisplay == null)
                {
                    _nameDisplay = NameObjectProvider();
                }
                return _nameDisplay;
            }
        }

        public abstract string CategoryName { get; }

        private int lotSize;
        public int LotSize
        {
            get { return this.lotSize; }
            set { this.UpdatePropertyValue("LotSize", ref this.lotSize, value); }
        }

        private int level;
        public int Level
        {
            get
            {
                return this.level;
            }
            set
            {
                this.UpdatePropertyValue<EnchantmentItem, int>("Level", ref this.level, value);
            }
        }

        protected virtual void InitializeCategoryMembership()
        {
            // Rituals and non-custom items go to the category named by CategoryName, and are
            // skipped when that name is null. Any other custom item goes to "Other".
            if (this is RitualItem || !IsCustom)
            {
                var category = CategoryName;
                if (category != null)
                {
                    AddToCategory(CategoryName);
                }
            }
            else
            {
                AddToCategory("Other");
            }
        }

        protected virtual unsafe D20Currency CalculateCost()
        {
            D20Currency cost = new D20Currency();
            // LootCost writes the cost into the currency object passed in, and that same object is
            // returned.
            this.Workspace.LootCost(Element, null, cost);
            return cost;
        }

        protected void AddToCategory(string categoryName)
        {
            // The item is appended to the named category's Items, which its views read from.
            var category = this.Owner.FindLootCategory(categoryName);
            category.Items.Add(this);
        }

        protected override unsafe void UpdateInternal()
        {
            base.UpdateInternal();
            if (this.Element != null)
            {
                // The houserule flag is reread on each update and copied into the cached name
                // object, so the displayed marker follows rule changes.
                this.IsHouseruled = this.Workspace.RulesElementHouserule(Element);
                if (_nameDisplay != null)
                {
                    _nameDisplay.IsHouserule = IsHouseruled;
                }
            }
        }

        private IntPtr _element;
        public unsafe RulesElement *Element
        {
            get { return (RulesElement*)_element; }
            // The pointer is held as an IntPtr so it can pass through the generic
            // UpdatePropertyValue. The getter casts it back.
            set { this.UpdatePropertyValue("Element", ref this._element, new IntPtr(value)); }
        }

        private string type;
        public string Type
        {
            get { return this.type; }
            set { this.UpdatePropertyValue("Type", ref this.type, value); }
        }

        private string slot;
        public string Slot
        {
            get { return this.slot; }
            set { this.UpdatePropertyValue("Slot", ref this.slot, value); }
        }

        private bool isInternal;
        public bool IsInternal
        {
            get { return this.isInternal; }
            set { this.UpdatePropertyValue("IsInternal", ref this.isInternal, value); }
        }

        private bool isSetItem;
        public bool IsSetItem
        {
            get { return this.isSetItem; }
            set { this.UpdatePropertyValue("IsSetItem", ref this.isSetItem, value); }
        }

        private string name;
        public string Name
        {
            get { return this.name; }
            protected set { this.UpdatePropertyValue("Name", ref this.name, value); }
        }

        private D20Currency price;
        public D20Currency Price
        {
            get { return this.price; }
            set { this.UpdatePropertyValue("Price", ref this.price, value); }
        }

        private int weight;
        public int Weight
        {
            get { return this.weight; }
            set { this.UpdatePropertyValue("Weight", ref this.weight, value); }
        }

        private bool isBuyable;
        public bool IsBuyable
        {
            get { return this.isBuyable; }
            set { this.UpdatePropertyValue("IsBuyable", ref this.isBuyable, value); }
        }

        private bool isHouseruled;
        [DependentProperty("IsIllegal")]
        public bool IsHouseruled
        {
            get { return this.isHouseruled; }
            set { this.UpdatePropertyValue("IsHouseruled", ref this.isHouseruled, value); }
        }

        private bool isCustom;
        [DependentProperty("IsIllegal")]
        public bool IsCustom
        {
            get { return this.isCustom; }
            set { this.UpdatePropertyValue("IsCustom", ref this.isCustom, value); }
        }

        private bool isIllegal;
        [CallUpdateMethod]
        public bool IsIllegal
        {
            get { return this.isIllegal; }
            set { this.UpdatePropertyValue("IsIllegal", ref this.isIllegal, value); }
        }

        protected void UpdateIsIllegal()
        {
            // An item is illegal when it is custom, houseruled or both. For example, IsCustom
            // false with IsHouseruled true gives true.
            IsIllegal = IsCustom || IsHouseruled;
        }

        unsafe RulesElement* IRulesElementWrapper.ExtraInfoElement
        {
            // Returning null means the info viewer shows only the main element for loot items,
            // because ConcatViewer is skipped.
            get { return null; }
        }

        public override unsafe bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            // The runtime types must match exactly, so two different LootItem subclasses wrapping
            // the same element are not equal.
            if (this.GetType() != obj.GetType())
            {
                return false;
            }
            var other = obj as LootItem;
            return Element == other.Element;
        }

        int IComparable.CompareTo(object obj)
        {
            return CompareTo(obj as LootItem);
        }

        protected virtual int CompareTo(LootItem other)
        {
            // Level decides first, so a level-5 item sorts before a level-10 one. Items of equal
            // level fall back to a culture-sensitive comparison of Name.
            int result = this.Level.CompareTo(other.Level);
            if (result != 0)
            {
                return result;
            }
            return this.Name.CompareTo(other.Name);
        }
    }

    public abstract class EnchantableEquipmentItem
        : LootItem
    {
        public unsafe EnchantableEquipmentItem(RulesElement *element)
            : base(element)
        {
        }

        protected override unsafe void UpdateInternal()
        {
            base.UpdateInternal();
            // Usability is recomputed from the workspace's proficiency check on every update,
            // after the base update has refreshed the houserule flag.
            IsUsable = this.Workspace.IsProficient(Element, null);
        }

        private bool isUsable;
        public bool IsUsable
        {
            get
            {
                return this.isUsable;
            }
            set
            {
                this.UpdatePropertyValue("IsUsable", ref this.isUsable, value);
            }
        }

        /// <summary>
        /// Enchantable equipment classes (weapons, armors, shields) have a visible marker
        /// when they are not usable by the character.
        /// </summary>
        public static Style EquipmentNameStyle =
            new Style
            {
                Triggers = 
                {
                    new DataTrigger
                    {
                        // While IsUsable is false, the trigger turns the item's name text crimson.
                        // ArmorCategory applies this style to its name column.
                        Binding = new Binding("IsUsable"),
                        Value = false,
                        Setters =
                        {
                            new Setter(TextElement.ForegroundProperty, Brushes.Crimson),
                        }
                    }
                }
            };
    }
}
