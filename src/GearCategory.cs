/*
 * A loot category for gear that adds nothing beyond LootCategory's name-based construction.
 */
using System.Windows;
using D20RulesEngine;
using AlviVik.XAMLUtilities;

namespace RulesEngineCommon
{
	public class GearCategory : LootCategory
	{
		public GearCategory(string name)
			: base(name)
		{ }
	}
}
