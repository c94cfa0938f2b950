// A plain stand-in for the D20RulesEngine workspace, written for this project: no game rules, an
// in-memory workspace that keeps what it is given and answers each call from it. This file reads the
// rules file and answers about rules elements and types; D20Workspace.Character.cs does the character.
//
// THE RULES FILE (new D20Workspace(path)):
//
//   <rules>
//     <element id="ID_LONGSWORD" name="Longsword" type="Weapon">
//       <field name="Item Slot">one-hand</field>
//       <field name="Price">15 gp</field>
//       <description>A versatile blade.</description>
//     </element>
//     <element id="ID_LUCKY" name="Lucky Charm" type="Magic Item" custom="true" houserule="true" boon="true" essentials="false"/>
//   </rules>
//
// - <element>: id (unique), name, type (any name: "Weapon", "Armor", "Gear", "Magic Item", "Ritual",
//   "Ritual Scroll", "Superior Implement", "Item Set", "Race", "Class", "Skill", "Proficiency", ...),
//   flags custom, houserule, boon, essentials ("true" or "1"; default false). File order is kept.
// - <field name>: a field for RulesElementField/RulesElementBaseField (names ignore letter case);
//   "type" answers the type's name unless a field of that name says otherwise.
// - <description>: the description (surrounding white space trimmed).
// Fields the stand-in reads itself: "Price" (money as D20Currency reads it), "Weight", "Damage",
// "Item Slot", "_AlternateSlot", "Magic Item Type" ("Armor", "Weapon", "Staff", "Holy Symbol",
// "... Augment"; a magic item whose "Item Slot" is "Arms" and whose name contains "shield" is an Armor
// one, an armor enchantment fitting armor), "_Implement" (set and not "false"/"0": an implement),
// "Group", "Weapon Category", "Armor Category", "_Item_Set_ID", and on "Proficiency" elements
// "Proficient With" (comma-separated ids, names, weapon or armor categories, groups).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace D20RulesEngine
{
	public unsafe partial class D20Workspace
	{
		readonly List<Element> elements = new List<Element>();
		readonly Dictionary<string, Element> elementsById = new Dictionary<string, Element>();
		readonly Dictionary<string, TypeInfo> types = new Dictionary<string, TypeInfo>(StringComparer.OrdinalIgnoreCase);
		static readonly string[] lootTypes = { "Weapon", "Armor", "Gear", "Magic Item", "Ritual", "Ritual Scroll", "Superior Implement" };

		public D20Workspace(string rulesPath)
		{
			foreach (var x in XDocument.Load(rulesPath).Root.Elements("element"))
			{
				var e = new Element
				{
					Id = (string)x.Attribute("id"),
					Name = (string)x.Attribute("name") ?? "",
					Type = TypeNamed((string)x.Attribute("type") ?? ""),
					Description = ((string)x.Element("description") ?? "").Trim(),
					Custom = Flag(x, "custom", false),
					Houserule = Flag(x, "houserule", false),
					Boon = Flag(x, "boon", false),
					Essentials = Flag(x, "essentials", false),
				};
				foreach (var f in x.Elements("field"))
					e.Fields[(string)f.Attribute("name")] = f.Value.Trim();
				AddElement(e);
			}
		}

		#region helpers

		static bool Flag(XElement x, string attribute, bool absent) => x.Attribute(attribute) == null ? absent : IsTrue((string)x.Attribute(attribute));

		static bool IsTrue(string value) => value == "1" || Same(value, "true");

		static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

		static RulesElement* Ptr(Element e) => Handles.Ptr<RulesElement>(e);

		static Element Elem(RulesElement* p) => (Element)Handles.Get(p);

		static TypeInfo TypeOf(D20Type* p) => (TypeInfo)Handles.Get(p);

		TypeInfo TypeNamed(string name)
		{
			if (!types.TryGetValue(name, out var t))
				types.Add(name, t = new TypeInfo { Name = name });
			return t;
		}

		D20Type* Stock(string name) => Handles.Ptr<D20Type>(TypeNamed(name));

		/// <summary>A field as RulesElementField answers it ("" for none, or for no element).</summary>
		static string Field(Element e, string name)
		{
			if (e == null)
				return "";
			if (e.Fields.TryGetValue(name, out var value))
				return value;
			return Same(name, "type") ? e.Type.Name : "";
		}

		/// <summary>The "Magic Item Type"; "Armor" for a shield in the "Arms" slot, as LootHelpers takes it.</summary>
		static string MagicKind(Element e) => Field(e, "Item Slot") == "Arms" && e.Name.ToLower().Contains("shield") ? "Armor" : Field(e, "Magic Item Type");

		static bool IsMagicKind(Element e, string kind) => Same(MagicKind(e), kind);

		bool Is(Element e, string type) => e != null && e.Type == TypeNamed(type);

		bool IsLoot(Element e) => lootTypes.Any(t => Is(e, t));

		bool IsImplementElement(Element e)
		{
			string flag = Field(e, "_Implement");
			return Is(e, "Superior Implement") || (flag != "" && flag != "0" && !Same(flag, "false"));
		}

		bool IsEnchantmentElement(Element e) => Is(e, "Magic Item") && (IsMagicKind(e, "Armor") || IsMagicKind(e, "Weapon") || IsImplementElement(e));

		void AddElement(Element e)
		{
			e.Index = elements.Count;
			elements.Add(e);
			elementsById.Add(e.Id, e);
		}

		/// <summary>A new custom element (CustomLoot, M_D20Choice.ChooseCustom).</summary>
		internal Element AddCustomElement(string name, TypeInfo type, string description)
		{
			int n = elements.Count;
			while (elementsById.ContainsKey("ID_CUSTOM_" + n))
				n++;
			var e = new Element { Id = "ID_CUSTOM_" + n, Name = name, Type = type, Custom = true, Description = description ?? "" };
			AddElement(e);
			return e;
		}

		RulesElement* NextElement(RulesElement* prev, Func<Element, bool> match)
		{
			for (int i = prev == null ? 0 : Elem(prev).Index + 1; i < elements.Count; i++)
				if (match(elements[i]))
					return Ptr(elements[i]);
			return null;
		}

		#endregion

		#region rules elements

		/// <summary>The element with this id, else the first with this name (letter case ignored), of the
		/// type when one is given.</summary>
		public RulesElement* FindRulesElement(string text, D20Type* type = null)
		{
			var t = TypeOf(type);
			if (string.IsNullOrEmpty(text))
				return null;
			if (elementsById.TryGetValue(text, out var e) && (t == null || e.Type == t))
				return Ptr(e);
			return Ptr(elements.FirstOrDefault(x => (t == null || x.Type == t) && Same(x.Name, text)));
		}

		/// <summary>The element after prev (null: the first) of the type (null: any).</summary>
		public RulesElement* IterateRulesElements(RulesElement* prev, D20Type* type)
		{
			var t = TypeOf(type);
			return NextElement(prev, e => t == null || e.Type == t);
		}

		/// <summary>The element after prev (null: the first) that is loot (weapon, armor, gear, magic item,
		/// ritual, ritual scroll, superior implement), custom ones included.</summary>
		public RulesElement* IterateAllLoot(RulesElement* prev) => NextElement(prev, IsLoot);

		public string RulesElementID(RulesElement* element) => Elem(element)?.Id ?? "";

		public string RulesElementName(RulesElement* element) => Elem(element)?.Name ?? "";

		public string RulesElementDescription(RulesElement* element) => Elem(element)?.Description ?? "";

		public string RulesElementType(RulesElement* element) => Elem(element)?.Type.Name ?? "";

		public D20Type* RulesElement_type(RulesElement* element) => Handles.Ptr<D20Type>(Elem(element)?.Type);

		public string RulesElementField(RulesElement* element, string name) => Field(Elem(element), name);

		/// <summary>The same as RulesElementField: the stand-in keeps no adjusted values.</summary>
		public string RulesElementBaseField(RulesElement* element, string name) => Field(Elem(element), name);

		public void RulesElementSetField(RulesElement* element, string name, string value) => Elem(element).Fields[name] = value;

		public bool RulesElementCustom(RulesElement* element) => Elem(element)?.Custom ?? false;

		public bool RulesElementHouserule(RulesElement* element) => Elem(element)?.Houserule ?? false;

		public bool RulesElementIsBoon(RulesElement* element) => Elem(element)?.Boon ?? false;

		public bool RulesElementIsEssentials(RulesElement* element) => Elem(element)?.Essentials ?? false;

		/// <summary>The element with id or name "Inherent Bonuses", null when there is none.</summary>
		public RulesElement* InherentBonuses() => FindRulesElement("Inherent Bonuses");

		/// <summary>A superior implement, or an element with the "_Implement" field set.</summary>
		public bool IsImplement(RulesElement* element) => IsImplementElement(Elem(element));

		/// <summary>A magic item whose "Magic Item Type" is Armor (a shield in the "Arms" slot too) or Weapon,
		/// or that is an implement.</summary>
		public bool IsEnchantment(RulesElement* element) => IsEnchantmentElement(Elem(element));

		/// <summary>Named "Holy Symbol", or of "Magic Item Type" "Holy Symbol".</summary>
		public bool IsHolySymbol(RulesElement* element) => Elem(element) is Element e && (Same(e.Name, "Holy Symbol") || IsMagicKind(e, "Holy Symbol"));

		/// <summary>The item is loot and no enchantment, and the enchantment (null: none) fits it: an
		/// Armor one armor, a Weapon one a weapon, an implement one an implement.</summary>
		public bool IsValidLoot(RulesElement* item, RulesElement* enchantment)
		{
			Element b = Elem(item), en = Elem(enchantment);
			if (!IsLoot(b) || IsEnchantmentElement(b))
				return false;
			if (en == null)
				return true;
			if (IsMagicKind(en, "Armor") || IsMagicKind(en, "Weapon"))
				return Is(en, "Magic Item") && Is(b, MagicKind(en));
			return IsEnchantmentElement(en) && IsImplementElement(b);
		}

		/// <summary>Sets cost to the item's "Price" field plus the enchantment's (either may be null).</summary>
		public void LootCost(RulesElement* item, RulesElement* enchantment, D20Currency cost)
		{
			var total = new D20Currency();
			foreach (var e in new[] { Elem(item), Elem(enchantment) })
			{
				var price = new D20Currency();
				price.FromString(Field(e, "Price"));
				total.Add(price);
			}
			cost.Assign(total);
		}

		#endregion

		#region types

		/// <summary>The type of that name (letter case ignored), made on first use.</summary>
		public D20Type* TypeByName(string name) => Stock(name);

		public D20Type* StockTypeAbilityScore() => Stock("Ability Score");
		public D20Type* StockTypeAlignment() => Stock("Alignment");
		public D20Type* StockTypeArmor() => Stock("Armor");
		public D20Type* StockTypeClass() => Stock("Class");
		public D20Type* StockTypeDeity() => Stock("Deity");
		public D20Type* StockTypeEpicDestiny() => Stock("Epic Destiny");
		public D20Type* StockTypeGear() => Stock("Gear");
		public D20Type* StockTypeGender() => Stock("Gender");
		public D20Type* StockTypeHybridClass() => Stock("Hybrid Class");
		public D20Type* StockTypeItemSet() => Stock("Item Set");
		public D20Type* StockTypeMagicItem() => Stock("Magic Item");
		public D20Type* StockTypeParagonPath() => Stock("Paragon Path");
		public D20Type* StockTypeRace() => Stock("Race");
		public D20Type* StockTypeRitual() => Stock("Ritual");
		public D20Type* StockTypeRitualScroll() => Stock("Ritual Scroll");
		public D20Type* StockTypeSkill() => Stock("Skill");
		public D20Type* StockTypeSuperiorImplement() => Stock("Superior Implement");
		public D20Type* StockTypeWeapon() => Stock("Weapon");

		#endregion
	}
}
