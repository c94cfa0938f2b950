// A plain stand-in for the D20RulesEngine loot key, written for this project.
using System;

namespace D20RulesEngine
{
	/// <summary>A loot entry's base item and enchantment (null: none); AddLoot finds or creates the entry.</summary>
	public unsafe class CharLootID
	{
		internal readonly RulesElement* Base, Enchantment;

		public CharLootID(D20Workspace ws, CharLoot* loot)
			: this(ws, ws.CharLootBase(loot), ws.CharLootEnchant(loot))
		{
		}

		public CharLootID(D20Workspace ws, RulesElement* item, RulesElement* enchantment = null)
		{
			Base = item;
			Enchantment = enchantment;
		}

		public RulesElement* GetBase(D20Workspace ws) => Base;

		public override bool Equals(object obj) => obj is CharLootID other && other.Base == Base && other.Enchantment == Enchantment;

		public override int GetHashCode() => ((IntPtr)Base).GetHashCode() * 31 + ((IntPtr)Enchantment).GetHashCode();
	}
}
