/*
 * Wraps one skill element for the character and reads its numbers from character stats named after
 * the skill. UpdateInternal takes the key-ability id from the element's field. It then reads the
 * trained bonus, misc bonus and total from stats named "<Name> trained", "<Name> misc" and
 * "<Name>". The armor penalty stat is read only when the skill's ability says the penalty applies.
 * Each number is read and written through a per-property update-data object. Ability finds the
 * matching entry in the owner's ability list by AbilityID.
 */
using System;
using D20RulesEngine;
using Elements = D20RulesEngine.D20Strings.NewEquipmentRuleElements;
using System.Windows;
using AlviVik.XAMLUtilities;

namespace RulesEngineCommon
{
	public class SkillInfo : RulesElementWrapperBase<D20Char>
	{
		public SkillInfo (string id)
			: base (id)
		{
		}

		public SkillInfo (string id, string name)
			: this (id)
		{
			// The name set here is the prefix used to build the stat names that UpdateInternal
			// reads.
			Name = name;
		}

		/// <summary>
		/// The stock skill type from the workspace identifies which kind of rules element this
		/// wrapper holds.
		/// </summary>
		public override unsafe D20Type* Type => Workspace.StockTypeSkill ();

		protected override unsafe void UpdateInternal ()
		{
			// AbilityID must be set first, because the Ability lookup on the armor-penalty line
			// depends on it.
			AbilityID = Workspace.RulesElementField (Element, "key ability");
			TrainedBonus = Workspace.GetCharStat (Name + " trained");
			// When the ability's flag is false the penalty is 0. For a skill named "Stealth", the
			// other reads use "Stealth trained", "Stealth misc" and "Stealth".
			ArmorPenalty = Ability.ArmorPenaltyApplies ? Workspace.GetCharStat ("Armor penalty") : 0;
			Miscellaneous = Workspace.GetCharStat (Name + " misc");
			Bonus = Workspace.GetCharStat (Name);
		}

		private int _Bonus;
		public int Bonus
		{
			get { return BonusProperty.GetPropertyValue (this, ref _Bonus); }
			set
			{
				BonusProperty.UpdatePropertyValue (this, ref _Bonus, value);
			}
		}

		public static PropertyUpdatePropertyData BonusProperty = PropertyUpdateData.GetPropertyUpdateData (typeof (SkillInfo), "Bonus");

		private int _TrainedBonus;
		public int TrainedBonus
		{
			get { return TrainedBonusProperty.GetPropertyValue (this, ref _TrainedBonus); }
			set
			{
				TrainedBonusProperty.UpdatePropertyValue (this, ref _TrainedBonus, value);
			}
		}

		public static PropertyUpdatePropertyData TrainedBonusProperty = PropertyUpdateData.GetPropertyUpdateData (typeof (SkillInfo), "TrainedBonus");

		private int _ArmorPenalty;
		public int ArmorPenalty
		{
			get { return ArmorPenaltyProperty.GetPropertyValue (this, ref _ArmorPenalty); }
			set
			{
				ArmorPenaltyProperty.UpdatePropertyValue (this, ref _ArmorPenalty, value);
			}
		}

		public static PropertyUpdatePropertyData ArmorPenaltyProperty = PropertyUpdateData.GetPropertyUpdateData (typeof (SkillInfo), "ArmorPenalty");

		private int _Miscellaneous;
		public int Miscellaneous
		{
			get { return MiscellaneousProperty.GetPropertyValue (this, ref _Miscellaneous); }
			set
			{
				MiscellaneousProperty.UpdatePropertyValue (this, ref _Miscellaneous, value);
			}
		}

		public static PropertyUpdatePropertyData MiscellaneousProperty = PropertyUpdateData.GetPropertyUpdateData (typeof (SkillInfo), "Miscellaneous");

		private string _AbilityID;
		public string AbilityID
		{
			get { return AbilityIDProperty.GetPropertyValue (this, ref _AbilityID); }
			set
			{
				AbilityIDProperty.UpdatePropertyValue (this, ref _AbilityID, value);
			}
		}

		public static PropertyUpdatePropertyData AbilityIDProperty = PropertyUpdateData.GetPropertyUpdateData (typeof (SkillInfo), "AbilityID");

		/// <summary>
		/// The lookup uses the current AbilityID, so it reflects the most recent update.
		/// </summary>
		public AbilityInfo Ability => ListHelpers.FindByName (Owner.Abilities, AbilityID);
	}
}
