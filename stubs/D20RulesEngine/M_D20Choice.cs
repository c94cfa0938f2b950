// A plain stand-in for the D20RulesEngine character choice, written for this project.
using System.Collections.Generic;
using System.Linq;

namespace D20RulesEngine
{
	/// <summary>A choice of the character: type, level, options with a legal flag, the chosen element.</summary>
	public unsafe class M_D20Choice
	{
		internal sealed class Option
		{
			public Element Element;
			public bool Legal;
		}

		readonly D20Workspace owner;
		internal readonly TypeInfo Type;
		internal readonly int Level;
		internal List<Option> Options = new List<Option>();
		internal Element Chosen;

		internal M_D20Choice(D20Workspace owner, TypeInfo type, int level)
		{
			this.owner = owner;
			Type = type;
			Level = level;
		}

		public uint choice_count => (uint)Options.Count;

		public string type_english => Type.Name;

		public int LevelNum() => Level;

		public RulesElement* ChoiceElement(uint i) => i < Options.Count ? Handles.Ptr<RulesElement>(Options[(int)i].Element) : null;

		public RulesElement* ChosenElement() => Handles.Ptr<RulesElement>(Chosen);

		public bool Legal(uint i) => i < Options.Count && Options[(int)i].Legal;

		/// <summary>Option i is chosen by another choice of the same type and level.</summary>
		public bool Selected(uint i) => i < Options.Count
			&& owner.CharacterChoices.Any(c => c != this && c.Type == Type && c.Level == Level && c.Chosen == Options[(int)i].Element);

		public void Choose(D20Workspace ws, RulesElement* element) => Chosen = Handles.Get(element) as Element;

		/// <summary>Chooses option index; -1 (any index that is no option) clears the choice.</summary>
		public void Choose(D20Workspace ws, int index) => Chosen = index >= 0 && index < Options.Count ? Options[index].Element : null;

		/// <summary>Chooses a new custom element of the choice's type.</summary>
		public void ChooseCustom(D20Workspace ws, string name, string description) => Chosen = ws.AddCustomElement(name, Type, description);

		/// <summary>A copy of what can change, for Preserve; Restore loads it back with Load.</summary>
		internal M_D20Choice Save() => new M_D20Choice(owner, Type, Level) { Options = new List<Option>(Options), Chosen = Chosen };

		internal void Load(M_D20Choice saved)
		{
			Options = new List<Option>(saved.Options);
			Chosen = saved.Chosen;
		}
	}
}
