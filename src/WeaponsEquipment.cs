/*
 * Lists weapons in a sortable, filterable grid and exposes their table columns as bindable
 * properties. WeaponCategory hides large weapons unless the ShowLargeWeapons setting is on, and it
 * refreshes its items when that setting changes, listening only while it has an owner. On
 * initialization WeaponItem reads size, proficiency, damage, group, properties and category from
 * its element. For a double weapon it appends the secondary end's values on new lines.
 */
using System.Windows.Controls;
using System.ComponentModel;
using D20RulesEngine;
using AlviVik.XAMLUtilities;
using System.Windows.Data;
using System;
using System.Diagnostics.CodeAnalysis;

namespace RulesEngineCommon {
    public class WeaponCategory : EnchantableEquipmentCategory {
        public WeaponCategory(string name) : base(name) { }

        /// <summary>
        /// Removing with a fresh delegate works because delegates compare equal when they share the
        /// same target and method.
        /// </summary>
        protected override void OnOwnerChanged() {
            base.OnOwnerChanged();
            if (Owner != null)
                RulesEngineCommon.Properties.Settings.Default.PropertyChanged += new PropertyChangedEventHandler(Default_PropertyChanged);
            else
                RulesEngineCommon.Properties.Settings.Default.PropertyChanged -= new PropertyChangedEventHandler(Default_PropertyChanged);
        }

        void Default_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            // Refreshing re-runs Filter so the new setting takes effect at once.
            if(e.PropertyName == "ShowLargeWeapons")
                Items.Refresh();
        }

        protected override ViewBase CreateGridView() {
            return new GridView {
                Columns = {
                    GridHelpers.Style(GridHelpers.BasicColumn("Weapon", "NameDisplay"), EnchantableEquipmentItem.EquipmentNameStyle),
                    GridHelpers.BasicColumn("Category"),
                    GridHelpers.Format(GridHelpers.BasicColumn("Prof.", "Proficiency"), NumberFormat.NumberWithSign),
                    GridHelpers.BasicColumn("Damage"),
                    PriceColumn,
                    GridHelpers.BasicColumn("Group"),
                    GridHelpers.BasicColumn("Properties"),
                    WeightColumn
                }
            };
        }

        #region Sorting View
        /// <summary>
        /// Built once on first access, sorted by Name, with ObjectFilter applied to every entry.
        /// </summary>
        public override System.ComponentModel.ICollectionView BaseItemsView {
            get {
                if (baseView == null) {
                    baseView = new ObservableListView(Items);
                    baseView.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
                    baseView.Filter = ObjectFilter;
                }
                return baseView;
            }
        }

        /// <summary>
        /// The view passes plain objects, so anything that is not a LootItem is hidden.
        /// </summary>
        private bool ObjectFilter(object obj) {
            var i = obj as LootItem;
            return ((i != null) && this.Filter(i));
        }
        #endregion

        public override bool Filter(LootItem lootItem) {
            if (!base.Filter(lootItem))
                return false;
            var weapon = lootItem as WeaponItem;
            // Items that are not weapons always pass; a large weapon passes only while
            // ShowLargeWeapons is true.
            return ((weapon == null) || (!weapon.IsLarge || RulesEngineCommon.Properties.Settings.Default.ShowLargeWeapons));
        }

        private System.ComponentModel.ICollectionView baseView;
    }
    
    public class WeaponItem : EnchantableEquipmentItem {
        public unsafe WeaponItem(RulesElement* elem) : base(elem) { }

        #region Name
        protected override SetItemName NameObjectProvider() {
            return new SetItemName(DisplayName, IsSetItem, IsHouseruled, IsDouble);
        }
        #endregion

        /// <summary>
        /// Damage written without a die count gets an explicit 1, so d8 becomes 1d8, while 2d4 and
        /// empty or null values come back unchanged.
        /// </summary>
        private unsafe string GetDamage(RulesElement* elem) {
            var damage = Workspace.RulesElementBaseField(elem, "Damage");
            if (!string.IsNullOrEmpty(damage) && damage[0] == 'd') damage = "1" + damage;
            return damage;
        }
        /// <summary>
        /// Adds a plus sign to values that start with a digit, so 2 becomes +2; signed or empty
        /// values are returned as read.
        /// </summary>
        private unsafe string ProfBonus(RulesElement* elem) {
            var prof = Workspace.RulesElementBaseField(elem, "Proficiency Bonus");
            if (!string.IsNullOrEmpty(prof) && char.IsDigit(prof[0]))
                prof = "+" + prof;
            return prof;
        }
        [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "0#")]
        public override unsafe void InitializeInternal() {
            base.InitializeInternal();
            // Size counts as large only when it equals large, ignoring case.
            IsLarge = (string.Equals(Workspace.RulesElementBaseField(Element, "Size"), "large", StringComparison.InvariantCultureIgnoreCase));
            Proficiency = ProfBonus(Element);
            Damage = GetDamage(Element);
            Group = Workspace.RulesElementBaseField(Element, "Group");
            Properties = Workspace.RulesElementBaseField(Element, "Properties");
            Category = Workspace.RulesElementBaseField(Element, "Weapon Category");
            // A non-empty _Secondary End field names another element that holds the weapon's other
            // end.
            var secondaryName = Workspace.RulesElementBaseField(Element, "_Secondary End");
            IsDouble = !string.IsNullOrEmpty(secondaryName);
            // Each combined field gets the secondary's value on a new line, so a double weapon's
            // Damage could read 1d8 and 1d6 on two lines; Category is not combined.
            if (IsDouble) {
                var secondary = Workspace.FindRulesElement(secondaryName, null);
                SecondaryEnd = new WeaponItem(secondary);
                Proficiency += "\n" + ProfBonus(secondary);
                Damage += "\n" + GetDamage(secondary);
                Group += "\n" + Workspace.RulesElementBaseField(secondary, "Group");
                Properties += "\n" + Workspace.RulesElementBaseField(secondary, "Properties");
            } else {
                SecondaryEnd = null;
            }
        }

        /// <summary>
        /// Expects other to be a WeaponItem. Because false compares below true, weapons that are
        /// not large sort before large ones, and ties fall back to the base comparison.
        /// </summary>
        protected override int CompareTo(LootItem other) {
            var weapon = other as WeaponItem;
            var res = IsLarge.CompareTo(weapon.IsLarge);
            if (res != 0)
                return res;
            return base.CompareTo(other);
        }

        #region Binding Properties
        /// <summary>
        /// Each setter passes its own property name and backing field, declared at the end of the
        /// class, to UpdatePropertyValue.
        /// </summary>
        public bool IsLarge {
            get {
                return isLarge;
            }
            set {
                this.UpdatePropertyValue("IsLarge", ref isLarge, value);
            }
        }
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "double")]
        public bool IsDouble {
            get {
                return isDouble;
            }
            set {
                this.UpdatePropertyValue("IsDouble", ref isDouble, value);
            }
        }
        public WeaponItem SecondaryEnd {
            get {
                return _secondaryEnd;
            }
            set {
                this.UpdatePropertyValue("SecondaryEnd", ref _secondaryEnd, value);
            }
        }
        public string Category {
            get {
                return category;
            }
            set {
                this.UpdatePropertyValue("Category", ref category, value);
            }
        }
        public string Proficiency {
            get {
                return proficiency;
            }
            set {
                this.UpdatePropertyValue("Proficiency", ref proficiency, value);
            }
        }
        public string Damage {
            get {
                return damage;
            }
            set {
                this.UpdatePropertyValue("Damage", ref damage, value);
            }
        }
        public string Group {
            get {
                return group;
            }
            set {
                this.UpdatePropertyValue("Group", ref group, value);
            }
        }
        public string Properties {
            get {
                return properties;
            }
            set {
                this.UpdatePropertyValue("Properties", ref properties, value);
            }
        }
        #endregion

        /// <summary>
        /// This is a case-insensitive substring search, so Reach also matches any longer word
        /// containing it. For double weapons it covers the properties of both ends.
        /// </summary>
        public bool HasProperty(string property) {
            return !(this.Properties.IndexOf(property, StringComparison.InvariantCultureIgnoreCase) == -1);
        }

        private bool isLarge;
        private bool isDouble;
        private WeaponItem _secondaryEnd;
        private string category;
        private string proficiency;
        private string damage;
        private string group;
        private string properties;

        /// <summary>
        /// Weapons is also the category name MagicEquipmentCategory looks up for Magic Weapons.
        /// </summary>
        public override string CategoryName { get { return "Weapons"; } }
    }
}
