// The objects behind the D20RulesEngine stand-in's pointers, written for this project.
using System;
using System.Collections.Generic;
using System.Linq;

namespace D20RulesEngine
{
	/// <summary>A type; one per name (letter case ignored) for the workspace's life.</summary>
	internal sealed class TypeInfo : Handled
	{
		public string Name;
	}

	internal sealed class Element : Handled
	{
		public int Index; // position in the workspace's list
		public string Id, Name, Description;
		public TypeInfo Type;
		public bool Custom, Houserule, Boon, Essentials;
		public readonly Dictionary<string, string> Fields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
	}

	/// <summary>An element the character has.</summary>
	internal sealed class CharEl : Handled
	{
		public Element Element;
	}

	/// <summary>A stat; one per name (letter case ignored) for the workspace's life.</summary>
	internal sealed class Stat : Handled
	{
		public string Name;
	}

	internal sealed class StatAddInfo : Handled
	{
		public int Value;
		public string Condition, Type;
		public Stat Linked;
		public bool AbilMod, Applies;
	}

	internal sealed class LootEntry : Handled
	{
		public Element Base, Enchant;
		public int Count, Equip;
		public bool Alt, Silver, ShowCard, Houserule, HouseruleEquipped;
		public string Name, Damage, Note;
		public double Weight;
		public LootEntry Augment;

		/// <summary>A copy of the values (Preserve); CopyFrom puts them back (Restore).</summary>
		public LootEntry Copy() => (LootEntry)MemberwiseClone();

		public void CopyFrom(LootEntry o)
		{
			Base = o.Base; Enchant = o.Enchant; Count = o.Count; Equip = o.Equip;
			Alt = o.Alt; Silver = o.Silver; ShowCard = o.ShowCard; Houserule = o.Houserule; HouseruleEquipped = o.HouseruleEquipped;
			Name = o.Name; Damage = o.Damage; Note = o.Note; Weight = o.Weight; Augment = o.Augment;
		}
	}

	/// <summary>The loaded character.</summary>
	internal sealed class CharacterData
	{
		public uint Level;
		public bool BlankPortrait;
		public Dictionary<string, List<string>> Texts = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
		public Dictionary<string, SortedDictionary<uint, string>> PerLevel = new Dictionary<string, SortedDictionary<uint, string>>(StringComparer.OrdinalIgnoreCase);
		public List<CharEl> Elements = new List<CharEl>();
		public List<Stat> Stats = new List<Stat>();
		public Dictionary<Stat, List<StatAddInfo>> Adds = new Dictionary<Stat, List<StatAddInfo>>(); // not changed after loading
		public List<M_D20Choice> Choices = new List<M_D20Choice>();
		public List<LootEntry> Loot = new List<LootEntry>();

		/// <summary>New containers holding the same objects.</summary>
		public CharacterData Copy() => new CharacterData
		{
			Level = Level,
			BlankPortrait = BlankPortrait,
			Texts = Texts.ToDictionary(p => p.Key, p => new List<string>(p.Value), StringComparer.OrdinalIgnoreCase),
			PerLevel = PerLevel.ToDictionary(p => p.Key, p => new SortedDictionary<uint, string>(p.Value), StringComparer.OrdinalIgnoreCase),
			Elements = new List<CharEl>(Elements),
			Stats = new List<Stat>(Stats),
			Adds = Adds,
			Choices = new List<M_D20Choice>(Choices),
			Loot = new List<LootEntry>(Loot),
		};
	}

	/// <summary>What Preserve hands out: the character's containers and its loot entries' and
	/// choices' values, so Restore puts the same objects back as they were.</summary>
	internal sealed class PreservedState
	{
		public CharacterData Data;
		public Dictionary<LootEntry, LootEntry> Loot;
		public Dictionary<M_D20Choice, M_D20Choice> Choices;
	}
}
