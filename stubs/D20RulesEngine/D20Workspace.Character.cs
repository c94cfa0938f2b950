// A plain stand-in for the D20RulesEngine workspace, written for this project: this file reads the
// character file and answers about the character (D20Workspace.cs does the rules).
//
// THE CHARACTER FILE (LoadLight(path): false, with the character unchanged, when it can't be read or
// its root is not <character>):
//
//   <character level="3" blankPortrait="false">
//     <text name="Name">Ada</text>
//     <perlevel name="Carried Money" level="1">10 gp</perlevel>
//     <element ref="ID_ELF"/>
//     <stat name="Strength">
//       <add value="14"/>
//       <add value="2" condition="against fire" type="racial" applies="true"/>
//       <add linked="Dexterity" abilmod="true"/>
//     </stat>
//     <choice type="Ability Increase" level="4">
//       <option ref="ID_STRENGTH"/>
//       <option ref="ID_DEXTERITY" legal="false"/>
//       <chosen ref="ID_STRENGTH"/>
//     </choice>
//     <loot id="sword" base="ID_LONGSWORD" enchant="ID_FLAMING" count="1" equip="1" alt="false"
//           name="Flaming Longsword" silver="false" showCard="true" weight="4" damage="1d8"
//           note="From the hoard" augment="shard" houserule="false" houseruleEquipped="false"/>
//     <loot id="shard" base="ID_SHARD"/>
//   </character>
//
// - <character>: level (default 1), blankPortrait (default false). Every ref is a rules element's id.
// - <text name>: a text string; several of one name stack (GetStackedTextString joins them,
//   GetTextString answers the first).
// - <perlevel name level>: a per-level string; level defaults to the character's. Read at a level, it
//   answers the value stored at the highest level not above it.
// - <element ref>: an element the character has.
// - <stat name>: a stat's adds: value (default 0), condition, type, applies (default true), linked
//   (another stat: the add is worth its value, or its ability modifier with abilmod="true"). The stat
//   is the sum of its adds that apply and carry no condition.
// - <choice type level>: a choice (level default 1): <option ref legal> (legal default true), and at
//   most one <chosen ref>.
// - <loot base>: a carried entry. enchant, count (default 1), equip (equipped copies, default 0),
//   alt (equipped in the base's "_AlternateSlot"), id (names the entry in this file, for another
//   entry's augment="id"). Defaults: name is the base's ("Enchantment (Base)" with an enchantment),
//   weight and damage the base's "Weight" and "Damage" fields, houserule the base's or enchantment's
//   flag; silver, showCard, houseruleEquipped false; note "".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace D20RulesEngine
{
	public unsafe partial class D20Workspace
	{
		CharacterData ch = new CharacterData { Level = 1 };
		readonly Dictionary<string, Stat> stats = new Dictionary<string, Stat>(StringComparer.OrdinalIgnoreCase);
		readonly HashSet<Stat> computing = new HashSet<Stat>();

		internal List<M_D20Choice> CharacterChoices => ch.Choices;

		#region loading, preserving

		public bool LoadLight(string path)
		{
			try
			{
				var root = XDocument.Load(path).Root;
				if (root.Name != "character")
					return false;
				ch = ReadCharacter(root);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		CharacterData ReadCharacter(XElement root)
		{
			var d = new CharacterData { Level = (uint?)root.Attribute("level") ?? 1, BlankPortrait = Flag(root, "blankPortrait", false) };
			var named = new Dictionary<string, LootEntry>();
			var augments = new Dictionary<LootEntry, string>();
			foreach (var x in root.Elements())
			{
				string name = (string)x.Attribute("name");
				switch (x.Name.LocalName)
				{
					case "text":
						if (!d.Texts.ContainsKey(name))
							d.Texts.Add(name, new List<string>());
						d.Texts[name].Add(x.Value);
						break;
					case "perlevel":
						SetPerLevel(d, name, (uint?)x.Attribute("level") ?? d.Level, x.Value);
						break;
					case "element":
						d.Elements.Add(new CharEl { Element = Ref(x, "ref") });
						break;
					case "stat":
						var stat = StatNamed(name);
						if (!d.Adds.ContainsKey(stat))
						{
							d.Adds.Add(stat, new List<StatAddInfo>());
							d.Stats.Add(stat);
						}
						d.Adds[stat].AddRange(x.Elements("add").Select(a => new StatAddInfo
						{
							Value = (int?)a.Attribute("value") ?? 0,
							Condition = (string)a.Attribute("condition") ?? "",
							Type = (string)a.Attribute("type") ?? "",
							Applies = Flag(a, "applies", true),
							Linked = a.Attribute("linked") == null ? null : StatNamed((string)a.Attribute("linked")),
							AbilMod = Flag(a, "abilmod", false),
						}));
						break;
					case "choice":
						var choice = new M_D20Choice(this, TypeNamed((string)x.Attribute("type")), (int?)x.Attribute("level") ?? 1);
						choice.Options.AddRange(x.Elements("option").Select(o => new M_D20Choice.Option { Element = Ref(o, "ref"), Legal = Flag(o, "legal", true) }));
						choice.Chosen = x.Element("chosen") == null ? null : Ref(x.Element("chosen"), "ref");
						d.Choices.Add(choice);
						break;
					case "loot":
						var l = NewLoot(Ref(x, "base"), x.Attribute("enchant") == null ? null : Ref(x, "enchant"));
						l.Count = Math.Max(0, (int?)x.Attribute("count") ?? 1);
						l.Equip = Math.Max(0, Math.Min(l.Count, (int?)x.Attribute("equip") ?? 0));
						l.Alt = l.Equip > 0 && Flag(x, "alt", false);
						l.Name = (string)x.Attribute("name") ?? l.Name;
						l.Silver = Flag(x, "silver", false);
						l.ShowCard = Flag(x, "showCard", false);
						l.Weight = (double?)x.Attribute("weight") ?? l.Weight;
						l.Damage = (string)x.Attribute("damage") ?? l.Damage;
						l.Note = (string)x.Attribute("note") ?? "";
						l.Houserule = Flag(x, "houserule", l.Houserule);
						l.HouseruleEquipped = Flag(x, "houseruleEquipped", false);
						if (x.Attribute("id") != null)
							named.Add((string)x.Attribute("id"), l);
						if (x.Attribute("augment") != null)
							augments.Add(l, (string)x.Attribute("augment"));
						d.Loot.Add(l);
						break;
				}
			}
			foreach (var a in augments)
				a.Key.Augment = named[a.Value];
			return d;
		}

		Element Ref(XElement x, string attribute) => elementsById[(string)x.Attribute(attribute)];

		/// <summary>A copy of the character; Restore puts it back with the same loot entries and choices,
		/// so the pointers and choices callers hold stay valid.</summary>
		public object Preserve() => new PreservedState
		{
			Data = ch.Copy(),
			Loot = ch.Loot.ToDictionary(l => l, l => l.Copy()),
			Choices = ch.Choices.ToDictionary(c => c, c => c.Save()),
		};

		public void Restore(object state)
		{
			var s = (PreservedState)state;
			ch = s.Data.Copy();
			foreach (var l in s.Loot)
				l.Key.CopyFrom(l.Value);
			foreach (var c in s.Choices)
				c.Key.Load(c.Value);
		}

		#endregion

		#region text, level, flags

		/// <summary>The first text string of that name, "" for none.</summary>
		public string GetTextString(string name) => ch.Texts.TryGetValue(name, out var values) && values.Count > 0 ? values[0] : "";

		/// <summary>Replaces every text string of that name.</summary>
		public void SetTextString(string name, string value) => ch.Texts[name] = new List<string> { value ?? "" };

		public string GetStackedTextString(string name, string separator) => ch.Texts.TryGetValue(name, out var values) ? string.Join(separator, values) : "";

		/// <summary>The value stored at the highest level not above level (null: the character's), "" for none.</summary>
		public string GetPerLevelString(string name, uint? level = null)
		{
			if (!ch.PerLevel.TryGetValue(name, out var values))
				return "";
			return values.LastOrDefault(p => p.Key <= (level ?? ch.Level)).Value ?? "";
		}

		/// <summary>Stores the value at level (null: the character's).</summary>
		public void SetPerLevelString(string name, uint? level, string value) => SetPerLevel(ch, name, level ?? ch.Level, value);

		static void SetPerLevel(CharacterData d, string name, uint level, string value)
		{
			if (!d.PerLevel.ContainsKey(name))
				d.PerLevel.Add(name, new SortedDictionary<uint, string>());
			d.PerLevel[name][level] = value;
		}

		public uint Level() => ch.Level;

		public bool BlankPortrait() => ch.BlankPortrait;

		public void SetBlankPortrait(bool blank) => ch.BlankPortrait = blank;

		/// <summary>The text string "Use Essentials Rules" is "true" or "1".</summary>
		public bool UseEssentialsRules() => IsTrue(GetTextString("Use Essentials Rules"));

		/// <summary>The character's hybrid classes joined with "/", else its first class, else "".</summary>
		public string ClassName()
		{
			var hybrids = ch.Elements.Where(c => Is(c.Element, "Hybrid Class")).Select(c => c.Element.Name).ToList();
			if (hybrids.Count > 0)
				return string.Join("/", hybrids);
			return ch.Elements.Where(c => Is(c.Element, "Class")).Select(c => c.Element.Name).FirstOrDefault() ?? "";
		}

		#endregion

		#region character elements

		/// <summary>The item after prev in list (null: the first) that matches; null at the end, or when
		/// prev has left the list.</summary>
		static T Next<T>(List<T> list, T prev, Func<T, bool> match) where T : class
			=> list.Skip(prev == null ? 0 : list.IndexOf(prev) is int i && i >= 0 ? i + 1 : list.Count).FirstOrDefault(match);

		/// <summary>The character element after prev (null: the first) of the type (null: any).</summary>
		public CharElement* IterateCharElements(CharElement* prev, D20Type* type)
		{
			var t = TypeOf(type);
			return Handles.Ptr<CharElement>(Next(ch.Elements, (CharEl)Handles.Get(prev), c => t == null || c.Element.Type == t));
		}

		public RulesElement* CharToRulesElement(CharElement* element) => Ptr(((CharEl)Handles.Get(element))?.Element);

		public string RulesElementName(CharElement* element) => RulesElementName(CharToRulesElement(element));

		public bool HasRulesElement(RulesElement* element) => ch.Elements.Any(c => c.Element == Elem(element));

		#endregion

		#region stats

		Stat StatNamed(string name)
		{
			if (!stats.TryGetValue(name, out var s))
				stats.Add(name, s = new Stat { Name = name });
			return s;
		}

		/// <summary>The sum of the stat's adds that apply and carry no condition (0 for no such stat).</summary>
		public int GetCharStat(string name) => stats.TryGetValue(name, out var s) ? StatValue(s) : 0;

		int StatValue(Stat s)
		{
			if (!ch.Adds.TryGetValue(s, out var adds) || !computing.Add(s))
				return 0; // a stat linked back to itself counts 0 the second time round
			int sum = adds.Where(a => a.Applies && a.Condition == "").Sum(AddValue);
			computing.Remove(s);
			return sum;
		}

		int AddValue(StatAddInfo a) => a.Linked == null ? a.Value : a.AbilMod ? AbilityMod(StatValue(a.Linked)) : StatValue(a.Linked);

		/// <summary>The stat name after prev (null: the first), in file order.</summary>
		public string IterateCharStat(string prev) => Next(ch.Stats, prev == null ? null : StatNamed(prev), s => true)?.Name;

		public D20StatAdd* IterateStatAdds(D20StatAdd* prev, string stat)
		{
			if (!ch.Adds.TryGetValue(StatNamed(stat), out var adds))
				return null;
			return Handles.Ptr<D20StatAdd>(Next(adds, (StatAddInfo)Handles.Get(prev), a => true));
		}

		static StatAddInfo AddOf(D20StatAdd* add) => (StatAddInfo)Handles.Get(add);

		public bool StatAddApplies(D20StatAdd* add) => AddOf(add)?.Applies ?? false;

		public string StatAddCondition(D20StatAdd* add) => AddOf(add)?.Condition ?? "";

		public string StatAddType(D20StatAdd* add) => AddOf(add)?.Type ?? "";

		/// <summary>The add's own value.</summary>
		public int StatAddValue(D20StatAdd* add) => AddOf(add)?.Value ?? 0;

		/// <summary>What the add is worth: its value, or the linked stat's value (ability modifier when abilmod).</summary>
		public int StatAddComputeValue(D20StatAdd* add) => AddOf(add) is StatAddInfo a ? AddValue(a) : 0;

		public D20Stat* StatAddLinked(D20StatAdd* add) => Handles.Ptr<D20Stat>(AddOf(add)?.Linked);

		public bool StatAddAbilMod(D20StatAdd* add) => AddOf(add)?.AbilMod ?? false;

		public string D20StatName(D20Stat* stat) => ((Stat)Handles.Get(stat))?.Name ?? "";

		public int AbilityMod(int score) => (int)Math.Floor((score - 10) / 2.0);

		public int StockStatSTR() => GetCharStat("Strength");

		public int StockStatStrLoadAdjust() => GetCharStat("Strength Load Adjust");

		/// <summary>Each carried entry's weight times its count.</summary>
		public double StockStatWeight() => ch.Loot.Sum(l => l.Weight * l.Count);

		#endregion

		#region choices

		/// <summary>The character's choice after prev (null: the first) of the type (null: any).</summary>
		public M_D20Choice IterateCharChoices(M_D20Choice prev, D20Type* type)
		{
			var t = TypeOf(type);
			return Next(ch.Choices, prev, c => t == null || c.Type == t);
		}

		#endregion

		#region loot

		static LootEntry Loot(CharLoot* loot) => (LootEntry)Handles.Get(loot);

		static CharLoot* Ptr(LootEntry l) => Handles.Ptr<CharLoot>(l);

		LootEntry NewLoot(Element item, Element enchantment) => new LootEntry
		{
			Base = item,
			Enchant = enchantment,
			Name = enchantment == null ? item.Name : enchantment.Name + " (" + item.Name + ")",
			Weight = double.TryParse(Field(item, "Weight"), NumberStyles.Float, CultureInfo.InvariantCulture, out var w) ? w : 0,
			Damage = Field(item, "Damage"),
			Note = "",
			Houserule = item.Houserule || (enchantment?.Houserule ?? false),
		};

		LootEntry FindEntry(CharLootID id) => ch.Loot.FirstOrDefault(l => l.Base == Elem(id.Base) && l.Enchant == Elem(id.Enchantment));

		public CharLoot* IterateCharLoot(CharLoot* prev) => Ptr(Next(ch.Loot, Loot(prev), l => true));

		public CharLoot* FindLoot(CharLootID id) => Ptr(FindEntry(id));

		/// <summary>The entry of this item with no enchantment.</summary>
		public CharLoot* FindLoot(RulesElement* item) => Ptr(FindEntry(new CharLootID(this, item)));

		/// <summary>
		/// Adds count (may be negative) to the entry of id, made when missing and count is above 0, and equip
		/// to its equipped copies (alt: the copies equipped now are in the alternate slot). Counts never go
		/// below 0 nor equipped above count; an entry whose count reaches 0 leaves the character.
		/// </summary>
		public void AddLoot(CharLootID id, int count, int equip = 0, bool alt = false) => AddLootEntry(id, count, equip, alt);

		LootEntry AddLootEntry(CharLootID id, int count, int equip, bool alt)
		{
			var l = FindEntry(id);
			if (l == null)
			{
				if (count <= 0)
					return null;
				ch.Loot.Add(l = NewLoot(Elem(id.Base), Elem(id.Enchantment)));
			}
			l.Count = Math.Max(0, l.Count + count);
			int equipped = Math.Max(0, Math.Min(l.Count, l.Equip + equip));
			l.Alt = equipped > l.Equip ? alt : l.Alt && equipped > 0;
			l.Equip = equipped;
			if (l.Count > 0)
				return l;
			ch.Loot.Remove(l);
			foreach (var o in ch.Loot.Where(o => o.Augment == l))
				o.Augment = null;
			return null;
		}

		public void AddEquippedLoot(CharLootID id, int count) => AddLootEntry(id, count, count, false);

		/// <summary>A new custom element of the type (null: Gear) and an entry of it.</summary>
		public CharLoot* CustomLoot(string name, D20Type* type, int count, int equip)
			=> Ptr(AddLootEntry(new CharLootID(this, Ptr(AddCustomElement(name, TypeOf(type) ?? TypeNamed("Gear"), ""))), count, equip, false));

		/// <summary>Nothing to do: the stand-in computes loot answers when asked.</summary>
		public void TallyLoot()
		{
		}

		public RulesElement* CharLootBase(CharLoot* loot) => Ptr(Loot(loot)?.Base);

		public RulesElement* CharLootEnchant(CharLoot* loot) => Ptr(Loot(loot)?.Enchant);

		public int CharLootCount(CharLoot* loot) => Loot(loot)?.Count ?? 0;

		public int CharLootEquip(CharLoot* loot) => Loot(loot)?.Equip ?? 0;

		public string CharLootName(CharLoot* loot) => Loot(loot)?.Name ?? "";

		public bool CharLootSilver(CharLoot* loot) => Loot(loot)?.Silver ?? false;

		public bool CharLootShowPowerCard(CharLoot* loot) => Loot(loot)?.ShowCard ?? false;

		/// <summary>The weight of one copy.</summary>
		public double CharLootWeight(CharLoot* loot) => Loot(loot)?.Weight ?? 0;

		public string CharLootDamage(CharLoot* loot) => Loot(loot)?.Damage ?? "";

		public string CharLootNote(CharLoot* loot) => Loot(loot)?.Note ?? "";

		/// <summary>The augment bound to the entry, null for none.</summary>
		public CharLoot* CharLootAugment(CharLoot* loot) => Ptr(Loot(loot)?.Augment);

		public bool CharLootHouserule(CharLoot* loot) => Loot(loot)?.Houserule ?? false;

		public bool CharLootHouseruleEquipped(CharLoot* loot) => Loot(loot)?.HouseruleEquipped ?? false;

		public void SetCharLootName(CharLoot* loot, string name) => Loot(loot).Name = name;

		public void SetCharLootSilver(CharLoot* loot, bool silver) => Loot(loot).Silver = silver;

		public void SetCharLootShowPowerCard(CharLoot* loot, bool show) => Loot(loot).ShowCard = show;

		public void SetCharLootWeight(CharLoot* loot, double weight) => Loot(loot).Weight = weight;

		public void SetCharLootDamage(CharLoot* loot, string damage) => Loot(loot).Damage = damage;

		public void SetCharLootNote(CharLoot* loot, string note) => Loot(loot).Note = note;

		public void SetCharLootAugment(CharLoot* loot, CharLoot* augment) => Loot(loot).Augment = Loot(augment);

		/// <summary>The base's "Item Slot" field, else the enchantment's.</summary>
		public string CharLootItemSlot(CharLoot* loot) => Loot(loot) is LootEntry l ? ItemSlot(l) : "";

		static string ItemSlot(LootEntry l) => Field(l.Base, "Item Slot") is var slot && slot != "" ? slot : Field(l.Enchant, "Item Slot");

		static readonly string[] handSlots = { "one-hand", "off-hand", "main hand", "off hand" };

		/// <summary>
		/// Where the entry sits: a two-handed item in "two-hands"; when equipped, two or more copies of a
		/// hand item in "Main Hand and Off Hand", a copy equipped in the alternate slot in the base's
		/// "_AlternateSlot", one copy of a hand item in "Main Hand"; else the item slot.
		/// </summary>
		public string CharLootSlot(CharLoot* loot)
		{
			var l = Loot(loot);
			if (l == null)
				return "";
			var slot = ItemSlot(l);
			bool hand = handSlots.Any(h => Same(h, slot));
			if (Same(slot, "two-hands") || l.Equip == 0)
				return slot;
			if (hand && l.Equip >= 2)
				return "Main Hand and Off Hand";
			if (l.Alt && Field(l.Base, "_AlternateSlot") != "")
				return Field(l.Base, "_AlternateSlot");
			return hand ? "Main Hand" : slot;
		}

		/// <summary>The base or enchantment has "Staff" as "Magic Item Type" or "Group".</summary>
		public bool IsStaff(CharLoot* loot) => Loot(loot) is LootEntry l
			&& new[] { l.Base, l.Enchant }.Any(e => IsMagicKind(e, "Staff") || Same(Field(e, "Group"), "Staff"));

		/// <summary>Enchanted, and a Weapon enchantment or a weapon base.</summary>
		public bool IsMagicWeapon(CharLoot* loot) => Loot(loot) is LootEntry l && l.Enchant != null && (IsMagicKind(l.Enchant, "Weapon") || Is(l.Base, "Weapon"));

		/// <summary>The base's or enchantment's "Magic Item Type" names an augment.</summary>
		public bool CharLootIsAugment(CharLoot* loot) => Loot(loot) is LootEntry l
			&& new[] { l.Base, l.Enchant }.Any(e => Field(e, "Magic Item Type").IndexOf("Augment", StringComparison.OrdinalIgnoreCase) >= 0);

		/// <summary>
		/// Anything but a weapon, armor or superior implement needs no proficiency; those need a character
		/// element of type "Proficiency" whose "Proficient With" (comma-separated) names the item's id, name,
		/// "Weapon Category", "Armor Category" or "Group". The enchantment does not change it.
		/// </summary>
		public bool IsProficient(RulesElement* item, RulesElement* enchantment)
		{
			var b = Elem(item);
			if (b == null)
				return false;
			if (!Is(b, "Weapon") && !Is(b, "Armor") && !Is(b, "Superior Implement"))
				return true;
			var keys = new[] { b.Id, b.Name, Field(b, "Weapon Category"), Field(b, "Armor Category"), Field(b, "Group") }.Where(k => k != "");
			return ch.Elements.Where(c => Is(c.Element, "Proficiency"))
				.SelectMany(c => Field(c.Element, "Proficient With").Split(','))
				.Any(p => keys.Any(k => Same(k, p.Trim())));
		}

		/// <summary>The text string "&lt;set id&gt; Set Count" when set; else the carried entries whose base
		/// or enchantment has the set's id as "_Item_Set_ID".</summary>
		public int ItemSetCount(RulesElement* set)
		{
			var s = Elem(set);
			if (s == null)
				return 0;
			var text = GetTextString(s.Id + " Set Count");
			if (text != "")
				return int.TryParse(text, out var n) ? n : 0;
			return ch.Loot.Count(l => Field(l.Base, "_Item_Set_ID") == s.Id || Field(l.Enchant, "_Item_Set_ID") == s.Id);
		}

		#endregion
	}
}
