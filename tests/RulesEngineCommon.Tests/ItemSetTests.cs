/*
 * Checks ItemSet for a character carrying two pieces of a three-piece tiered set. It tests which
 * benefits qualify by piece count and how their descriptions are formatted. It also checks that a
 * recount follows added loot after Update, and that only a group set stores a typed count in the
 * workspace's text strings.
 */
using System.Linq;
using D20RulesEngine;
using RulesEngineCommon;
using Xunit;

namespace RulesEngineCommon.Tests
{
	public unsafe class ItemSetTests
	{
		/// <summary>
		/// The Benefits field lists the 2-piece benefit, the 4-piece one, then one with no Piece
		/// Count, and the tests expect that same order.
		/// </summary>
		const string Rules = @"
<element id='ID_SET' name='Raiment of Shadows' type='Item Set'><field name='Tier'>Heroic</field><field name='Benefits'>ID_B2,ID_B4,ID_B0</field></element>
<element id='ID_PACT' name='Pact Set' type='Item Set'><field name='Tier'>group</field><field name='Benefits'>ID_B2</field></element>
<element id='ID_B2' name='Two pieces' type='Item Set Benefit'><field name='Piece Count'>2</field><description>+1 to Stealth.</description></element>
<element id='ID_B4' name='Four pieces' type='Item Set Benefit'><field name='Piece Count'>4</field></element>
<element id='ID_B0' name='Any' type='Item Set Benefit'/>
<element id='ID_CLOAK' name='Shadow Cloak' type='Magic Item'><field name='_Item_Set_ID'>ID_SET</field></element>
<element id='ID_BOOTS' name='Shadow Boots' type='Magic Item'><field name='_Item_Set_ID'>ID_SET</field></element>
<element id='ID_MASK' name='Shadow Mask' type='Magic Item'><field name='_Item_Set_ID'>ID_SET</field></element>";

		readonly D20Workspace ws = TestBuilder.Load (Rules, "<loot base='ID_CLOAK'/><loot base='ID_BOOTS'/>");

		[Fact]
		public void BenefitsQualifyByTheCarriedPiecesAndFollowAnUpdate ()
		{
			var set = new ItemSet (ws, "ID_SET");

			Assert.Equal ("2", set.SetCount);
			// With two pieces carried, the two-piece and the count-less benefit qualify and the
			// four-piece one does not.
			Assert.Equal (new[] { true, false, true }, set.Benefits.Select (b => b.Qualifies));
			// A description is the piece count, a colon and a space, then the benefit's text; the
			// benefit with neither count nor description gives "0: ".
			Assert.Equal ("2: +1 to Stealth.", set.Benefits[0].Description);
			Assert.Equal ("0: ", set.Benefits[2].Description);

			ws.AddLoot (new CharLootID (ws, ws.FindRulesElement ("ID_MASK")), 1);
			ws.AddLoot (new CharLootID (ws, ws.FindRulesElement ("ID_MASK"), ws.FindRulesElement ("ID_CLOAK")), 1);
			// Update is called after the two loot entries are added so the set recounts; the
			// four-piece benefit then qualifies as well.
			set.Update ();
			Assert.Equal (new[] { true, true, true }, set.Benefits.Select (b => b.Qualifies));
		}

		[Fact]
		public void OnlyAGroupSetTakesATypedCount ()
		{
			var tiered = new ItemSet (ws, "ID_SET");
			var group = new ItemSet (ws, ws.FindRulesElement ("ID_PACT"));
			Assert.True (tiered.IsTieredSet);
			Assert.True (group.IsGroupSet);

			tiered.SetCount = "5";
			group.SetCount = "5";

			// The typed count is kept as the text string "<set id> Set Count": the tiered set
			// writes nothing there, while the group set stores "5", which qualifies its two-piece
			// benefit.
			Assert.Equal ("", ws.GetTextString ("ID_SET Set Count"));
			Assert.Equal ("5", ws.GetTextString ("ID_PACT Set Count"));
			Assert.True (group.Benefits[0].Qualifies);
		}
	}
}
