/*
 * Wraps one ability-score rules element for a character and mirrors its score and modifiers from
 * the workspace. The base class finds the element by ID and the Type below and sets Name. The
 * abbreviation and armor-penalty flag are then derived once from that name. Each update rereads
 * the score, then computes the plain modifier and the level-adjusted modifier in that order, each
 * step using the result of the one before.
 */
using System;
using AlviVik.XAMLUtilities;

namespace RulesEngineCommon {
	public class AbilityInfo : RulesElementWrapperBase<D20Char> {
		public AbilityInfo( string id )
			: base( id ) {
		}

		public override void InitializeInternal() {
			base.InitializeInternal();
			// This depends on the base call above having set Name. A name shorter than three
			// characters makes Substring throw. "Wisdom" gives "WIS".
			Abbreviation = Name.Substring(0, 3).ToUpper();
			// Only these three names set the flag; every other ability keeps the field's default
			// of false.
			switch (Name) {
				case "Strength":
				case "Constitution":
				case "Dexterity":
					ArmorPenaltyApplies = true;
					break;
			}
		}

		protected override void UpdateInternal() {
			Value = Workspace.GetCharStat(Name);
			Modifier = Workspace.AbilityMod(Value);
			// The cast happens before the division, so this adds half the level rounded down. At
			// level 7 a modifier of 2 becomes 2 + 3 = 5.
			AdjustedModifier = Modifier + (int)Owner.Level / 2;
		}



		public string Abbreviation {
			get {
				return AbbreviationProperty.GetPropertyValue( this, ref _local_abbr ) ;
			}
			set { AbbreviationProperty.UpdatePropertyValue( this, ref _local_abbr, value ) ; }
		}
		public static PropertyUpdatePropertyData AbbreviationProperty = PropertyUpdateData.GetPropertyUpdateData( typeof( AbilityInfo ), "Abbreviation" ) ;
		string _local_abbr = null ;


		public int Value {
			get {
				return ValueProperty.GetPropertyValue( this, ref _local_value );
			}
			set { ValueProperty.UpdatePropertyValue(this, ref _local_value, value); }
		}
		public static PropertyUpdatePropertyData ValueProperty = PropertyUpdateData.GetPropertyUpdateData( typeof( AbilityInfo ), "Value" );
		int _local_value = 0;

		public int Modifier {
			get {
				return ModifierProperty.GetPropertyValue( this, ref _local_modifier );
			}
			set { ModifierProperty.UpdatePropertyValue(this, ref _local_modifier, value); }
		}
		public static PropertyUpdatePropertyData ModifierProperty = PropertyUpdateData.GetPropertyUpdateData( typeof( AbilityInfo ), "Modifier" );
		int _local_modifier = 0;

		public int AdjustedModifier {
			get {
				return AdjustedModifierProperty.GetPropertyValue( this, ref _local_adj_modifier );
			}
			set { AdjustedModifierProperty.UpdatePropertyValue(this, ref _local_adj_modifier, value); }
		}
		public static PropertyUpdatePropertyData AdjustedModifierProperty = PropertyUpdateData.GetPropertyUpdateData( typeof( AbilityInfo ), "AdjustedModifier" );
		int _local_adj_modifier = 0;

		public bool ArmorPenaltyApplies {
			get {
				return ArmorPenaltyAppliesProperty.GetPropertyValue( this, ref _local_armor_penalty ) ;
			}
			set { ArmorPenaltyAppliesProperty.UpdatePropertyValue( this, ref _local_armor_penalty, value ) ; }
		}
		public static PropertyUpdatePropertyData ArmorPenaltyAppliesProperty = PropertyUpdateData.GetPropertyUpdateData( typeof( AbilityInfo ), "ArmorPenaltyApplies" ) ;
		bool _local_armor_penalty ;

		/// <summary>
		/// Base initialization passes this type, together with the ID, to FindRulesElement.
		/// </summary>
		public override unsafe D20RulesEngine.D20Type * Type {
			get { return Workspace.StockTypeAbilityScore() ; }
		}
	}
}
