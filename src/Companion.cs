/*
 * Defines companion models built on the Companion base. A beast companion keeps its name and
 * appearance as workspace text strings, and gets a panel of companion ability-increase rows. A
 * familiar exposes its stat block under the FamiliarBlock type. Setting the name or appearance
 * writes the workspace string, raises the change, updates the stat block from the chosen element
 * and then calls Ping. CompanionType pairs a name with a tier.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using D20RulesEngine;
using AlviVik.XAMLUtilities;

namespace RulesEngineCommon
{
	public class BeastCompanion : Companion
	{
		private List <AbilityChoiceInfo> ability_choices;

		public unsafe string			Name
		{
			get
			{
				return ws.GetTextString (BeastBlock.COMPANION_NAME_TS);
			}

			set
			{
				ws.SetTextString (BeastBlock.COMPANION_NAME_TS, value);
				OnPropertyChanged ("Name");
				StatBlock.Update (ws, ch.ChosenElement ());
				Ping ();
			}
		}

		public unsafe string			Appearance
		{
			get
			{
				return ws.GetTextString (BeastBlock.COMPANION_APPEARANCE_TS);
			}

			set
			{
				ws.SetTextString (BeastBlock.COMPANION_APPEARANCE_TS, value);
				OnPropertyChanged ("Appearance");
				StatBlock.Update (ws, ch.ChosenElement ());
				Ping ();
			}
		}

		public unsafe string			Description
		{
			get
			{
				RulesElement* chosen = ch.ChosenElement ();

				if (chosen != null)
				{
					// Carriage returns are removed and the ends trimmed. When no element is chosen
					// the result is the empty string.
					return ws.RulesElementDescription (chosen).Replace ("\r", "").Trim ();
				}
				else
				{
					return "";
				}
			}
					
		}


		public StackPanel				_levelupchoices;

		public StackPanel				LevelUpChoices	
		{
			get
			{
				return _levelupchoices;
			}

			set
			{
				_levelupchoices = value;
				OnPropertyChanged ("LevelUpChoices");
			}
		}

		public unsafe BeastCompanion (D20Workspace _ws, M_D20Choice _ch, SelectionChangedEventHandler handler, dCompSelected _selector)
		: base (_ws, _ch, _selector)
		{
			// The stat block is created before the panel and before the level choices are built.
			StatBlock		= new BeastBlock (_ws, _ch.ChosenElement ());

			LevelUpChoices	= new StackPanel ();
			// Passing true limits the rows to choices whose type starts with "Companion Ability
			// Increase". The ability_choices field receives the new list through ref.
			AbilityLeveling.LevelChoices (_ws, LevelUpChoices, ref ability_choices, handler, true);
		}
	}

	public class Familiar : Companion
	{
		public unsafe Familiar (D20Workspace _ws, M_D20Choice _ch, dCompSelected _selector)
		: base (_ws, _ch, _selector)
		{
			StatBlock		= new FamiliarBlock (_ws, _ch.ChosenElement ());
		}

		public new FamiliarBlock StatBlock
		{
			get
			{
				// The as-cast returns null if the base StatBlock holds something other than a
				// FamiliarBlock.
				return base.StatBlock as FamiliarBlock;
			}

			set
			{
				base.StatBlock = value;
			}
		}
	}


	public class CompanionType : IComparable
	{
		public CompanionType (string n, string t) { Name = n;	Tier = t; }
		public string Tier	{ get; set; }
		public string Name	{ get; set; }
		/// <summary>
		/// Ordering uses a culture-sensitive comparison of Name only, and Tier plays no part.
		/// </summary>
		public int CompareTo (object other) { return Name.CompareTo ((other as CompanionType).Name); }
	}
}
