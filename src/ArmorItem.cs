/*
 * Wraps a rules element that describes armor and exposes its stats as change-notifying properties
 * for binding. InitializeInternal runs the base initialization first, then reads enhancement,
 * armor bonus, check, speed and category from the workspace once. Sorting ranks armor by those
 * stats and falls back to the base comparison on a tie.
 */
using System;
using System.Linq;
using System.ComponentModel;
using AlviVik.XAMLUtilities;
using D20RulesEngine;

namespace RulesEngineCommon
{
    public class ArmorItem : EnchantableEquipmentItem
    {
        public unsafe ArmorItem(RulesElement* elem)
            : base(elem)
        {
        }

        public unsafe override void InitializeInternal()
        {
            base.InitializeInternal();
            // MinEnh, Bonus, Check and Speed come from the base element's fields. IsMasterWork
            // instead reads the element's own field.
            this.MinEnh = Workspace.RulesElementBaseField(this.Element, "Minimum Enhancement Bonus").TryParseInt32Invariant();
            this.Bonus = Workspace.RulesElementBaseField(this.Element, "Armor Bonus").TryParseInt32Invariant();
            this.Check = Workspace.RulesElementBaseField(this.Element, "Check").TryParseInt32Invariant();
            this.Speed = Workspace.RulesElementBaseField(this.Element, "Speed").TryParseInt32Invariant();
            // Any non-empty value marks the armor as masterwork, including "0".
            this.IsMasterWork = Workspace.RulesElementField(this.Element, "Minimum Enhancement Bonus") != "";
            this.BaseArmorName = Workspace.RulesElementBaseField(this.Element, "Armor Category");
            // The test ignores case and matches anywhere in the category, so "Heavy Shield" or
            // "light shield" both become "Shields".
            if (this.BaseArmorName.IndexOf("Shield", StringComparison.InvariantCultureIgnoreCase) != -1)
            {
                this.BaseArmorName = "Shields";
            }
        }

        string baseArmorName;
        public string BaseArmorName
        {
            get { return baseArmorName; }
            set { this.UpdatePropertyValue("BaseArmorName", ref baseArmorName, value); }
        }

        bool isMasterWork;
        public bool IsMasterWork
        {
            get { return isMasterWork; }
            set { this.UpdatePropertyValue("IsMasterWork", ref isMasterWork, value); }
        }

        int minEnh;
        public int MinEnh
        {
            get { return minEnh; }
            set { this.UpdatePropertyValue("MinEnh", ref minEnh, value); }
        }

        int bonus;
        public int Bonus
        {
            get { return bonus; }
            set { this.UpdatePropertyValue("Bonus", ref bonus, value); }
        }

        int check;
        public int Check
        {
            get { return check; }
            set { this.UpdatePropertyValue("Check", ref check, value); }
        }

        int speed;
        public int Speed
        {
            get { return speed; }
            set { this.UpdatePropertyValue("Speed", ref speed, value); }
        }

        /// <summary>
        /// Expects other to be an ArmorItem, since its fields are read without a type check.
        /// </summary>
        protected override int CompareTo(LootItem other)
        {
            var armor = other as ArmorItem;
            int ret;

            // Ties are broken in a fixed order: higher armor bonus first, then minimum
            // enhancement, then masterwork (false sorts before true), then the base comparison.
            ret = this.Bonus.CompareTo(armor.Bonus);
            if (ret != 0) return ret;

            ret = this.MinEnh.CompareTo(armor.MinEnh);
            if (ret != 0) return ret;

            ret = this.IsMasterWork.CompareTo(armor.IsMasterWork);
            if (ret != 0) return ret;

            return base.CompareTo(armor);
        }

        /// <summary>
        /// Any name containing "barding", in any case, is put in the Barding category. Every other
        /// armor goes in Armor.
        /// </summary>
        public override string CategoryName { get { if (this.Name.ToLowerInvariant().Contains("barding")) return "Barding"; return "Armor"; } }
    }
}
