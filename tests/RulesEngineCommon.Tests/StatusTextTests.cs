/*
 * Checks the status strings built from a character's stat adds (saving throws, resistances and
 * conditional stats) and how a missing workspace flag reads and is stored. The rules are empty;
 * every stat and add comes from the character XML.
 */
using D20RulesEngine;
using RulesEngineCommon;
using Xunit;

namespace RulesEngineCommon.Tests
{
	public class StatusTextTests
	{
		/// <summary>
		/// The add with applies='false' is left out of the text; the linked Constitution add with
		/// abilmod takes the modifier of 16, (16 − 10) / 2 = 3.
		/// </summary>
		const string Character = @"
<stat name='Constitution'><add value='16'/></stat>
<stat name='Saving Throws'><add value='1'/><add value='2' type='racial' condition='against poison'/><add value='-1' condition='against fear'/><add value='4' condition='never' applies='false'/></stat>
<stat name='Death Saving Throws'><add value='5' condition='when dying'/></stat>
<stat name='Resist:fire'><add value='5'/></stat>
<stat name='Resist:cold'><add value='-5'/></stat>
<stat name='Resist:necrotic'><add value='10' condition='while bloodied'/><add linked='Constitution' abilmod='true' condition='in shadow'/></stat>
<stat name='Speed'><add value='6'/><add value='2' condition='when charging'/></stat>";

		readonly D20Workspace ws = TestBuilder.Load ("", Character);

		[Fact]
		public void SavingThrowsListTheFlatValueThenEachConditionalAdd ()
		{
			// The flat +1 comes first, then each conditional add with its type and bonus or
			// penalty by sign; Death Saving Throws adds carry the stat's name in brackets.
			Assert.Equal ("+1 to all saving throws, +2 racial bonus against poison, -1 penalty against fear, +5 bonus when dying (Death Saving Throws)",
				ws.BuildSavingThrowString ());
		}

		[Fact]
		public void ResistancesListValuesVulnerabilitiesAndConditions ()
		{
			// Positive values read Resist, negative ones Vulnerable with the magnitude, and damage
			// types are capitalized.
			Assert.Equal ("Resist 5 Fire, Vulnerable 5 Cold, Resist 10 Necrotic while bloodied, Resist 3 Necrotic in shadow",
				ws.BuildResistancesString ());
		}

		[Fact]
		public void AConditionalStatShowsEachConditionWithItsValue ()
		{
			Assert.Equal ("+2 Speed when charging", ws.BuildConditionalString ("Speed", false));
			Assert.Equal ("Vulnerable 5 Thunder", BasicUtils.FormatResistString (-5, "thunder", false));
		}

		[Fact]
		public void AMissingWorkspaceFlagIsStoredAsFalse ()
		{
			// A missing flag reads false and is stored as "false"; the stored "TRUE" then reads
			// true, so case is ignored.
			Assert.False (ws.GetWorkspaceStringAsBool ("Show Hidden"));
			Assert.Equal ("false", ws.GetTextString ("Show Hidden"));

			ws.SetTextString ("Show Hidden", "TRUE");
			Assert.True (ws.GetWorkspaceStringAsBool ("Show Hidden"));
		}
	}
}
