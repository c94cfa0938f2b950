/*
 * Tests how loot of packaged gear converts between single items and packs, plus two rules of
 * single loot items. Arrow and Arrows name each other as related elements, and Arrows declares a
 * lot of 20. Each test's workspace starts with 15 single arrows, and PackageManipulation adds or
 * removes the signed count it is given.
 */
using D20RulesEngine;
using RulesEngineCommon;
using Xunit;

namespace RulesEngineCommon.Tests
{
	public unsafe class PackageTests
	{
		const string Rules = @"
<element id='ID_ARROW' name='Arrow' type='Gear'><field name='_RelatedElement'>ID_ARROWS</field></element>
<element id='ID_ARROWS' name='Arrows' type='Gear'><field name='count'>20</field><field name='_RelatedElement'>ID_ARROW</field></element>
<element id='ID_BOLT' name='Bolt' type='Gear'><field name='_RelatedElement'>ID_BOLT2</field></element>
<element id='ID_BOLT2' name='Bolt, loose' type='Gear'><field name='_RelatedElement'>ID_BOLT</field></element>
<element id='ID_STONE' name='Sling Stone' type='Gear'><field name='_RelatedElement'>ID_NONE</field><field name='count'>10</field></element>
<element id='ID_ROPE' name='Rope' type='Gear'/>";

		readonly D20Workspace ws;
		readonly CharLootID arrow, arrows;

		public PackageTests ()
		{
			ws = TestBuilder.Load (Rules, "<loot base='ID_ARROW' count='15'/>");
			arrow = new CharLootID (ws, ws.FindRulesElement ("ID_ARROW"));
			arrows = new CharLootID (ws, ws.FindRulesElement ("ID_ARROWS"));
		}

		/// <summary>
		/// Reads a loot entry's count, treating an entry that FindLoot does not find as 0.
		/// </summary>
		int Count (CharLootID id)
		{
			var loot = ws.FindLoot (id);
			return loot == null ? 0 : ws.CharLootCount (loot);
		}

		[Fact]
		public void AddingSinglesFillsWholePacksFirst ()
		{
			// 15 + 10 = 25 singles become one pack of 20 plus 5 singles, while PackageCount on the
			// single entry still reports all 25 arrows.
			CharacterLootItem.PackageManipulation (ws, arrow, 10);

			Assert.Equal (1, Count (arrows));
			Assert.Equal (5, Count (arrow));
			Assert.Equal (25, CharacterLootItem.PackageCount (ws, ws.FindLoot (arrow)));
		}

		[Fact]
		public void AddingAPackCountsItsLotSize ()
		{
			// Adding one pack creates the pack entry and leaves the 15 singles as they were.
			CharacterLootItem.PackageManipulation (ws, arrows, 1);

			Assert.Equal (1, Count (arrows));
			Assert.Equal (15, Count (arrow));
		}

		[Fact]
		public void RemovingSinglesBreaksAPack ()
		{
			CharacterLootItem.PackageManipulation (ws, arrow, 10);
			// From one pack and 5 singles, taking 10 singles opens the pack: 25 − 10 = 15 singles
			// and no pack.
			CharacterLootItem.PackageManipulation (ws, arrow, -10);

			Assert.Equal (0, Count (arrows));
			Assert.Equal (15, Count (arrow));
		}

		[Fact]
		public void OnlyTheSideWithTheLargerLotIsThePackage ()
		{
			CharacterLootItem.PackageManipulation (ws, arrow, 10);

			// IsPackage holds for Arrows, which declares the 20-count lot, and not for Arrow.
			Assert.True (CharacterLootItem.IsPackage (ws, ws.FindLoot (arrows)));
			Assert.False (CharacterLootItem.IsPackage (ws, ws.FindLoot (arrow)));
		}

		[Fact]
		public void AnItemIsPackageRelatedOnlyWithAFoundRelativeAndALotAboveOne ()
		{
			// Rope has no relative; Bolt's relative exists but neither side declares a count;
			// Sling Stone has a count of 10 but its relative ID_NONE is no element.
			Assert.True (CharacterLootItem.IsPackageRelated (ws, ws.FindRulesElement ("ID_ARROW")));
			Assert.False (CharacterLootItem.IsPackageRelated (ws, ws.FindRulesElement ("ID_ROPE")));
			Assert.False (CharacterLootItem.IsPackageRelated (ws, ws.FindRulesElement ("ID_BOLT")));
			Assert.False (CharacterLootItem.IsPackageRelated (ws, ws.FindRulesElement ("ID_STONE")));
		}
	}

	public unsafe class GearRuleTests
	{
		[Fact]
		public void TheEquippedCountSetsIsEquipped ()
		{
			// Built with null, as these rules need no workspace: a nonzero equipped count makes
			// the item equipped and zero does not.
			var item = new CharacterLootItem (null);

			item.EquippedCount = 2;
			Assert.True (item.IsEquipped);

			item.EquippedCount = 0;
			Assert.False (item.IsEquipped);
		}

		[Fact]
		public void ACustomOrHouseruledItemIsIllegal ()
		{
			// Custom and houseruled each make the item illegal on their own; clearing both makes
			// it legal again.
			var item = new GearItem (null);
			Assert.False (item.IsIllegal);

			item.IsCustom = true;
			Assert.True (item.IsIllegal);

			item.IsCustom = false;
			item.IsHouseruled = true;
			Assert.True (item.IsIllegal);

			item.IsHouseruled = false;
			Assert.False (item.IsIllegal);
		}
	}
}
