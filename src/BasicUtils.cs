/*
 * Static helpers over the rules-engine workspace: element classification checks, first-name
 * lookups and the text summaries for saving throws and resistances. The summary builders first
 * read a flat character stat. They then walk that stat's additions, keeping only those that apply
 * and carry a condition, and join all pieces into one comma-separated string.
 * BuildResistancesString and BuildConditionalString share FormatResistString to turn resistance
 * stat names into display text.
 */
using System;
using System.Linq;
using System.Text;

namespace RulesEngineCommon {
	public static class BasicUtils {
		public unsafe static bool IsMonkTechnique( D20RulesEngine.D20Workspace ws, D20RulesEngine.RulesElement * elem ) {
			// An empty or missing child-power field gives false without a lookup. Otherwise the
			// child is searched with no type filter and its name is checked case-insensitively.
			string child = ws.RulesElementField( elem, "_ChildPower" ) ;
			D20RulesEngine.RulesElement * el = !string.IsNullOrEmpty( child ) ? ws.FindRulesElement( child, null ) : null ;
			return ( null != el ) && ( ws.RulesElementName( el ).ToLower().Contains( "[movement technique]" ) ) ;
		}

		public unsafe static string GetFirstOfStockType( this D20RulesEngine.D20Workspace ws, D20RulesEngine.D20Type * type ) {
			D20RulesEngine.CharElement * elem = null ;
			// The loop body returns on its first pass, so this yields the name of the first
			// matching character element, or null when there is none.
			while ( null != ( elem = ws.IterateCharElements( elem, type ) ) ) {
				return ws.RulesElementName( elem ) ;
			}
			return null ;
		}

		public unsafe static bool IsMagicImplement( this D20RulesEngine.D20Workspace ws, D20RulesEngine.RulesElement * elem ) {
			string str = ws.RulesElementField( elem, "Magic Item Type" ) ;
			// The match is exact and case-sensitive against the four listed item types; a missing
			// field gives false.
			if ( null != str && ( ( str == "Orb" ) || ( str == "Staff" ) || ( str == "Rod" ) || ( str == "Wand" ) ) ) {
				return true ;
			}
			return false ;
		}

		public unsafe static bool IsNonMagicImplement( this D20RulesEngine.D20Workspace ws, D20RulesEngine.RulesElement * elem ) {
			if ( ( ws.RulesElement_type( elem ) != ws.StockTypeGear() ) || !ws.RulesElementName( elem ).StartsWith( "Implement" ) ) {
				return false ;
			}
			return true ;
		}

		public static string BuildTempHpString( this D20RulesEngine.D20Workspace ws ) {
			return String.Empty ;
		}

		private unsafe static void BuildSavesString( D20RulesEngine.D20Workspace ws, string stat, ref string retStr ) {
			int val = ws.GetCharStat( stat ) ;
			if ( val != 0 ) {
				if ( String.Empty != retStr ) {
					retStr += ", " ;
				}
				retStr += AlviVik.XAMLUtilities.GeneralHelpers.BonusFormat( val ) + " to all " + stat.ToLower() ;
			}

			D20RulesEngine.D20StatAdd * statAdd = null ;
			while ( null != ( statAdd = ws.IterateStatAdds( statAdd, stat ) ) ) {
				if ( ws.StatAddApplies( statAdd ) ) {					
					string condition = ws.StatAddCondition( statAdd ) ;
					int addValue = ws.StatAddComputeValue( statAdd ) ;
					// Zero would count as a bonus here, but zero values are dropped below.
					string buff = ( addValue > -1 ) ? "bonus " : "penalty " ;
					string addType = ws.StatAddType( statAdd ) ;
					if ( String.Empty != addType ) {
						addType += " " ;
					}
					if ( addValue != 0 && String.Empty != condition ) {
						if ( String.Empty != retStr ) {
							retStr += ", " ;
						}
						retStr += AlviVik.XAMLUtilities.GeneralHelpers.BonusFormat( addValue ) + " " + addType + buff + condition ;
						// Entries for any stat other than the general saving throws end with the
						// stat name in parentheses, such as "(Death Saving Throws)".
						if ( String.Compare( stat, "Saving Throws", true ) != 0 ) {
							retStr += " (" + stat + ")" ;
						}
					}
				}
			}
		}

		public static string BuildSavingThrowString( this D20RulesEngine.D20Workspace ws ) {
			string status = String.Empty ;
			// Both calls append to the same string, so general saving-throw pieces come before
			// death-save pieces.
			BuildSavesString( ws, "Saving Throws", ref status ) ;
			BuildSavesString( ws, "Death Saving Throws", ref status ) ;
			return status ;			
		}

		public static string BuildResistancesString( this D20RulesEngine.D20Workspace ws ) {
			StringBuilder status = new StringBuilder( String.Empty);
			string cstr = null ;
			while ( null != ( cstr = ws.IterateCharStat( cstr ) ) ) {
				// Every character stat whose name begins with "resist", in any case, contributes
				// its flat value and then its conditional entries.
				if ( cstr.ToLower().StartsWith( "resist" ) ) {
					int val = ws.GetCharStat( cstr ) ;
					if ( val != 0 ) {
						status.Append( FormatResistString( val, cstr, status.Length > 0 ) ) ;
					}
					var conditionalStr = BuildConditionalString( ws, cstr, true ) ;
					if ( !String.IsNullOrEmpty( conditionalStr ) ) {
						if ( status.Length > 0 ) {
                            status.Append(", ");
						}
						status.Append( conditionalStr) ;
					}
				}
			}
			return status.ToString() ;			
		}

		public static string BuildCurrentEffectsString( this D20RulesEngine.D20Workspace ws ) {
			return String.Empty ;
		}

		public static string FormatResistString( int statVal, string charStat, bool prepComma ) {
			// IndexOf returns -1 when there is no colon, so index becomes 0 and the whole name is
			// used. For example, -5 with "Resist:fire" gives "Vulnerable 5 Fire", and zero also
			// reads as Vulnerable. A name with nothing after the colon makes Substring throw.
			int index = charStat.IndexOf( ':' ) + 1 ;
			string comma = prepComma ? ", " : String.Empty ;
			return comma + ( statVal > 0 ? "Resist " : "Vulnerable " ) + Math.Abs( statVal ) + " " + charStat.Substring( index, 1 ).ToUpper() + charStat.Substring( index + 1 ) ;
		}

		public unsafe static string BuildConditionalString( this D20RulesEngine.D20Workspace ws, string statName, bool forResist ) {
			D20RulesEngine.D20StatAdd * statAdd = null ;
			string retStr = String.Empty ;
			while ( null != ( statAdd = ws.IterateStatAdds( statAdd, statName ) ) ) {
				if ( ws.StatAddApplies( statAdd ) ) {
					string condition = ws.StatAddCondition( statAdd ) ;
					int addValue = ws.StatAddValue( statAdd ) ;
					if ( condition != "" ) {
						if ( String.Empty != retStr ) {
							retStr += ", ";
						}
						string statBonusStr = "";
						// When the addition is linked to another stat, that stat's current value
						// is shown instead of the addition's own value. It is converted to an
						// ability modifier when the addition is flagged as one.
						D20RulesEngine.D20Stat* statLinked = ws.StatAddLinked(statAdd);
						// This is empty when not formatting resistances, so non-resist entries
						// read as value, stat name, then condition.
						string forResistStatSpace = forResist ? " " + statName : String.Empty;
						if (null != statLinked) {														
							string stat = ws.D20StatName( statLinked ) ;
							int val = ws.GetCharStat( stat ) ;
							if (ws.StatAddAbilMod(statAdd)) {
								stat = BasicUtils.AbbrAbilScoreName(stat) + " mod";
								val = ws.AbilityMod(val);
							}
							if (forResist) {
								statBonusStr = FormatResistString( val, statName, false ) ;
							} else {
								statBonusStr = AlviVik.XAMLUtilities.GeneralHelpers.BonusFormat( val ) + forResistStatSpace + " " + statName ;
								
							}
						} else {
							if (forResist) {
								statBonusStr = FormatResistString( addValue, statName, false ) ;
							} else {
								statBonusStr = AlviVik.XAMLUtilities.GeneralHelpers.BonusFormat( addValue ) + forResistStatSpace + " " + statName ;									
							}							
						}
						// For "Resist:cold" with value 5 and condition "while bloodied" this
						// appends "Resist 5 Cold while bloodied".
						retStr += statBonusStr + " " + condition ;
					}
				}
			}
			return retStr ;
		}

		public static bool GetWorkspaceStringAsBool( this D20RulesEngine.D20Workspace ws, string name ) {
			// A missing or empty value is written back as "false", so reading a setting also
			// creates it. The result is true only for "true" in any case.
			if ( String.IsNullOrEmpty( ws.GetTextString( name ) ) ) {
				ws.SetTextString( name, "false" ) ;
			}
			return "true" == ws.GetTextString( name ).ToLower() ;
		}

		public static string AbbrAbilScoreName( string score ) {
			switch ( score ) {
				case "Strength":
					return "Str" ;
				case "Constitution":
					return "Con" ;
				case "Dexterity":
					return "Dex" ;
				case "Intelligence":
					return "Int" ;
				case "Wisdom":
					return "Wis" ;
				case "Charisma":
					return "Cha" ;
				// Names outside the six ability scores are returned unchanged.
				default:
					return score ;
			}		
		}

	}
}
