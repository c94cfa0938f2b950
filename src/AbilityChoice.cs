/*
 * Builds the level-up rows for ability increases. It walks the workspace's character choices,
 * keeps those whose English type starts with the ability-increase prefix for a companion or for
 * the character, and lays out one horizontal row for each pair. Each row has a level label and two
 * combo boxes. Each box lists the names of its choice's legal, unselected elements and carries
 * that choice in its Tag. Box and choice are also recorded in an AbilityChoiceInfo list, which the
 * caller receives through the ref parameter.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using D20RulesEngine;
using AlviVik.XAMLUtilities;

namespace RulesEngineCommon
{
	public class AbilityChoiceInfo
	{
		public ComboBox box;
		public M_D20Choice ch;

		public AbilityChoiceInfo (ComboBox _box, M_D20Choice _ch)
		{
			box = _box;
			ch = _ch;
		}
	}

	public class AbilityLeveling
	{
		/// <summary>
		/// Resumes iteration just after ch, or from the start when ch is null. Returns the next
		/// matching choice, or null once the workspace iteration runs out. The character prefix
		/// "Ability Increase" does not match "Companion Ability Increase", so each mode skips the
		/// other's entries.
		/// </summary>
		public static unsafe M_D20Choice GetNextAbilityIncrease (D20Workspace ws, M_D20Choice ch, bool companion)
		{
			string prefix = companion ? "Companion Ability Increase" : "Ability Increase";
			while ((ch = ws.IterateCharChoices (ch, null)) != null)
			{
				string type_english = ch.type_english;
				// The length check comes before Substring, which throws when asked for more
				// characters than the string holds.
				if (type_english.Length >= prefix.Length && type_english.Substring (0, prefix.Length) == prefix)
					break;
			}
			return ch;
		}

		public static unsafe ComboBox AbilityChoice (D20Workspace ws, M_D20Choice ch, SelectionChangedEventHandler handler)
		{
			ObservableList<string> collection = new ObservableList<string> ();
			ComboBox comboBox = new ComboBox ();
			// Stays -1 when the chosen element is not among the listed items, so the box opens
			// with nothing selected.
			int index = -1;
			comboBox.Width = 85.0;
			comboBox.Margin = new Thickness (0.0, 0.0, 5.0, 0.0);
			for (uint choice_index = 0U; choice_index < ch.choice_count; ++choice_index)
			{
				RulesElement* element = ch.ChoiceElement (choice_index);
				if (ch.Legal (choice_index) && !ch.Selected (choice_index))
				{
					if (element == ch.ChosenElement ())
						index = collection.Count;
					collection.Add (ws.RulesElementName (element));
				}
			}
			comboBox.Tag = ch;
			comboBox.ItemsSource = collection;
			// The handler is attached only after the initial selection is set, so filling the box
			// does not fire it.
			comboBox.SelectedIndex = index;
			if (handler != null)
				comboBox.SelectionChanged += handler;
			return comboBox;
		}

		public static void LevelChoices (D20Workspace ws, StackPanel LevelUpChoices, ref List<AbilityChoiceInfo> ability_choices, SelectionChangedEventHandler handler, bool companion)
		{
			M_D20Choice ch = null;
			LevelUpChoices.Children.Clear ();
			// Both the panel and the caller's list are rebuilt from empty, so entries from an
			// earlier build are dropped.
			ability_choices = new List<AbilityChoiceInfo> ();
			while ((ch = GetNextAbilityIncrease (ws, ch, companion)) != null)
			{
				StackPanel row = new StackPanel ();
				row.Orientation = Orientation.Horizontal;
				TextBlock textBlock = new TextBlock ();
				textBlock.Text = "Level " + ch.LevelNum ().ToString ();
				textBlock.Width = 45.0;
				textBlock.VerticalAlignment = VerticalAlignment.Center;
				StackPanel boxes = new StackPanel ();
				boxes.Orientation = Orientation.Horizontal;
				ComboBox firstBox = AbilityChoice (ws, ch, handler);
				boxes.Children.Add (firstBox);
				ability_choices.Add (new AbilityChoiceInfo (firstBox, ch));
				// Each row uses two consecutive matching choices. The second becomes the resume
				// point for the loop's next GetNextAbilityIncrease call.
				ch = GetNextAbilityIncrease (ws, ch, companion);
				ComboBox secondBox = AbilityChoice (ws, ch, handler);
				boxes.Children.Add (secondBox);
				ability_choices.Add (new AbilityChoiceInfo (secondBox, ch));
				row.Children.Add (textBlock);
				row.Children.Add (boxes);
				LevelUpChoices.Children.Add (row);
			}
		}
	}
}
