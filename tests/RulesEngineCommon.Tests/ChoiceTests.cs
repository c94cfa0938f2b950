/*
 * Exercises choice helpers against workspaces loaded from inline rules and character XML. It
 * covers walking the ability-increase choices of the character or of its companion, building a
 * familiar's stat block from a chosen element and sorting companion types. It also covers deriving
 * portrait names and reading choice and type strings. Each test class loads its own workspace
 * through TestBuilder.Load, and the portrait and choice lookups go through a TestBuilder that
 * wraps that workspace.
 */
using System.Collections.Generic;
using D20RulesEngine;
using RulesEngineCommon;
using Xunit;

namespace RulesEngineCommon.Tests
{
	public unsafe class AbilityLevelingTests
	{
		const string Rules = @"
<element id='ID_STR' name='Strength' type='Ability Score'/>
<element id='ID_DEX' name='Dexterity' type='Ability Score'/>";

		/// <summary>
		/// The Feat and Ability Focus choices must be skipped by both walks, and the two identical
		/// level-4 Ability Increase choices check that duplicates of type and level are each
		/// returned.
		/// </summary>
		const string Character = @"
<choice type='Feat' level='1'/>
<choice type='Ability Focus' level='2'/>
<choice type='Ability Increase' level='4'><option ref='ID_STR'/><option ref='ID_DEX'/></choice>
<choice type='Companion Ability Increase' level='4'><option ref='ID_STR'/></choice>
<choice type='Ability Increase' level='4'><option ref='ID_STR'/><option ref='ID_DEX'/></choice>
<choice type='Ability Increase (Epic)' level='24'><option ref='ID_STR'/></choice>
<choice type='Companion Ability Increase' level='8'><option ref='ID_DEX'/></choice>";

		/// <summary>
		/// Starts from null and feeds each returned choice back in as the previous one, so
		/// GetNextAbilityIncrease acts as an iterator; the loop stops at the first null and records
		/// each choice as its type and level, e.g. "Ability Increase 4".
		/// </summary>
		static List<string> Walk (D20Workspace ws, bool companion)
		{
			var found = new List<string> ();
			M_D20Choice ch = null;
			while ((ch = AbilityLeveling.GetNextAbilityIncrease (ws, ch, companion)) != null)
				found.Add (ch.type_english + " " + ch.LevelNum ());
			return found;
		}

		[Fact]
		public void TheCharactersAndTheCompanionsIncreasesAreWalkedApart ()
		{
			var ws = TestBuilder.Load (Rules, Character);

			// The character walk keeps the plain and Epic increases, both level-4 duplicates
			// included, and skips every companion choice; the companion walk returns only the two
			// companion ones.
			Assert.Equal (new[] { "Ability Increase 4", "Ability Increase 4", "Ability Increase (Epic) 24" }, Walk (ws, false));
			Assert.Equal (new[] { "Companion Ability Increase 4", "Companion Ability Increase 8" }, Walk (ws, true));
		}
	}

	public unsafe class CompanionTests
	{
		const string Rules = @"
<element id='ID_OWL' name='Owl Familiar' type='Familiar'><description>
Sees in the dark.
</description></element>";

		[Fact]
		public void AFamiliarsStatBlockShowsTheChosenElement ()
		{
			var ws = TestBuilder.Load (Rules, "<choice type='Familiar'><option ref='ID_OWL'/><chosen ref='ID_OWL'/></choice>");
			// The Familiar is built on the character's Familiar choice, fetched by
			// IterateCharChoices with null as its first argument.
			var familiar = new Familiar (ws, ws.IterateCharChoices (null, ws.TypeByName ("Familiar")), null);

			// The expected block is the element name, a newline, then the description without the
			// line breaks that surround it in the rules XML.
			Assert.Equal ("Owl Familiar\nSees in the dark.", familiar.StatBlock.Text);
		}

		[Fact]
		public void AFamiliarWithNothingChosenHasAnEmptyBlock ()
		{
			var ws = TestBuilder.Load (Rules, "<choice type='Familiar'><option ref='ID_OWL'/></choice>");
			var familiar = new Familiar (ws, ws.IterateCharChoices (null, ws.TypeByName ("Familiar")), null);

			// With an option offered but nothing chosen, the block is the empty string rather than
			// the option's text.
			Assert.Equal ("", familiar.StatBlock.Text);
		}

		[Fact]
		public void CompanionTypesSortByNameAlone ()
		{
			var types = new List<CompanionType> { new CompanionType ("Wolf", "Heroic"), new CompanionType ("Bear", "Paragon") };
			// Bear (Paragon) sorts before Wolf (Heroic): only the name is compared, not the tier.
			types.Sort ();

			Assert.Equal ("Bear", types[0].Name);
		}
	}

	public unsafe class ValueHelperTests
	{
		const string Rules = @"
<element id='ID_FIGHTER' name='Fighter' type='Class'/>
<element id='ID_KNIGHT' name='Knight' type='Class' essentials='true'><field name='_ParentClass'>ID_FIGHTER</field></element>
<element id='ID_SLAYER' name='Slayer' type='Class' essentials='true'><field name='_ParentClass'>ID_NONE</field></element>
<element id='ID_HYBRID_WIZARD' name='Hybrid Wizard' type='Hybrid Class'/>
<element id='ID_HALF_ELF' name='Half-Elf, Sylvan' type='Race'/>
<element id='ID_BAHAMUT' name='Bahamut' type='Deity'/>
<element id='ID_MORADIN' name='Moradin' type='Deity'/>";

		readonly D20Workspace ws;
		readonly TestBuilder builder;

		public ValueHelperTests ()
		{
			// The character holds a Hybrid Class element, a Race element and a Deity choice with
			// Moradin chosen, which the lookups below read.
			ws = TestBuilder.Load (Rules, @"<element ref='ID_HYBRID_WIZARD'/><element ref='ID_HALF_ELF'/>
<choice type='Deity'><option ref='ID_BAHAMUT'/><option ref='ID_MORADIN'/><chosen ref='ID_MORADIN'/></choice>");
			builder = new TestBuilder (ws);
		}

		[Fact]
		public void TheDefaultPortraitFollowsTheClassThenTheRace ()
		{
			// The class wins over the race when both are given; with no class the race name is
			// used, its comma becoming an underscore; with neither there is no name.
			Assert.Equal ("portrait\\ClassPortFighter.png", builder.GetDefaultPortraitName ("Elf", "Fighter"));
			Assert.Equal ("portrait\\RacePortHalf-Elf_ Sylvan.png", builder.GetDefaultPortraitName ("Half-Elf, Sylvan", null));
			Assert.Null (builder.GetDefaultPortraitName (null, null));
		}

		[Fact]
		public void AHybridUsesItsClassAndAnEssentialsClassItsParent ()
		{
			// "Hybrid" resolves through the character's Hybrid Wizard element to Wizard; Knight,
			// an essentials class, takes its _ParentClass Fighter; Slayer's parent ID_NONE names
			// no element, so Slayer keeps its own name.
			Assert.Equal ("portrait\\ClassPortWizard.png", builder.GetDefaultPortraitName ("Elf", "Hybrid"));
			Assert.Equal ("portrait\\ClassPortFighter.png", builder.GetDefaultPortraitName ("Elf", "Knight"));
			Assert.Equal ("portrait\\ClassPortSlayer.png", builder.GetDefaultPortraitName ("Elf", "Slayer"));
		}

		[Fact]
		public void ChoicesAreLookedUpByNameAndByTheChosenElement ()
		{
			var deity = ws.TypeByName ("Deity");

			// Name lookup ignores letter case and searches only the given type's choice: an
			// unknown name, or a type the character has no choice of, gives null.
			// GetChoiceStringValue gives the chosen element's name, or null with no choice.
			Assert.Equal ("Bahamut", ws.RulesElementName (builder.GetChoiceElementByName (deity, "bahamut")));
			Assert.True (builder.GetChoiceElementByName (deity, "Pelor") == null);
			Assert.True (builder.GetChoiceElementByName (ws.TypeByName ("Feat"), "Bahamut") == null);
			Assert.Equal ("Moradin", ws.GetChoiceStringValue (deity));
			Assert.Null (ws.GetChoiceStringValue (ws.TypeByName ("Feat")));
			Assert.Equal ("Half-Elf, Sylvan", ws.GetTypeStringValue (ws.StockTypeRace ()));
		}
	}
}
