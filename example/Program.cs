// The library's one example: a console program doing the builder program's part and no more.
using System;
using AlviVik.XAMLUtilities;
using D20RulesEngine;
using RulesEngineCommon;

namespace Example
{
	/// <summary>
	/// What the builder program hands the library: its workspace, dirty flag, update and info
	/// viewer.
	/// </summary>
	class BuilderState : ICharacterBuilderState
	{
		/// <summary>
		/// The workspace is fixed at construction. CharacterData is assigned afterwards and must be
		/// set before any Update call.
		/// </summary>
		public BuilderState (D20Workspace ws)
		{
			Workspace = ws;
		}

		public D20Workspace Workspace { get; }
		public CharacterBuilderData CharacterData { get; set; }
		public bool IsDirty { get; private set; }
		public ICharacterBuilderState Builder => this;

		public bool SuspendDirty { get; set; }

		public void MakeDirty () { IsDirty = true; }
		public void Update () { Update (false, false); }
		/// <summary>
		/// Both flags are ignored, so every update is a full CharacterData.Update.
		/// </summary>
		public void Update (bool quickUpdate, bool isNewChar) { CharacterData.Update (); }

		public unsafe void InfoViewer (RulesElement* elem)
		{
			Console.WriteLine (Workspace.RulesElementName (elem) + ": " + Workspace.RulesElementDescription (elem));
		}

		/// <summary>
		/// This prints the same "name: description" line as InfoViewer.
		/// </summary>
		public unsafe void ConcatViewer (RulesElement* elem) { InfoViewer (elem); }
	}

	static class Program
	{
		/// <summary>
		/// A WPF Application must be created on an STA thread.
		/// </summary>
		[STAThread]
		static int Main ()
		{
			// The builder program is a WPF application; the library's pack URIs need one.
			new System.Windows.Application ();
			var data = System.IO.Path.Combine (AppDomain.CurrentDomain.BaseDirectory, "data");
			var ws = new D20Workspace (System.IO.Path.Combine (data, "rules.xml"));
			// If the character cannot be loaded, the program exits with code 1 before any builder
			// state exists.
			if (!ws.LoadLight (System.IO.Path.Combine (data, "character.xml")))
			{
				Console.WriteLine ("The sample character could not be read.");
				return 1;
			}
			var state = new BuilderState (ws);
			state.CharacterData = new CharacterBuilderData ();
			// Owner is set before the first property read, so the data can reach the workspace
			// through this state.
			state.CharacterData.Owner = state;

			var character = state.CharacterData.CharacterInfo;
			Console.WriteLine (character.Name + ", " + character.Description);
			foreach (var ability in character.Abilities)
				Console.WriteLine ("  {0} {1} ({2})", ability.Abbreviation, ability.Value, GeneralHelpers.BonusFormat (ability.Modifier));
			foreach (var skill in character.Skills)
				Console.WriteLine ("  {0} {1}", skill.Name, GeneralHelpers.BonusFormat (skill.Bonus));
			Console.WriteLine ("Saving throws: " + ws.BuildSavingThrowString ());
			Console.WriteLine ("Resistances: " + ws.BuildResistancesString ());

			var gear = state.CharacterData.GearPageData;
			foreach (var item in gear.CharacterLoot)
				Console.WriteLine ("  {0} x{1}", item.DisplayName, item.Quantity);
			// Slots with nothing equipped are skipped.
			foreach (var slot in gear.GetLootSlots ())
				if (slot.CurrentEquipment != null)
					Console.WriteLine ("  {0}: {1}", slot.Name, slot.CurrentEquipment.Description);
			Console.WriteLine ("Money: {0} carried, {1} stored", gear.CarriedMoney, gear.BankedMoney);
			Console.WriteLine ("Load: {0} of {1} lb., {2}", gear.TotalEncumbrance, gear.EncumbranceLimit, gear.Load.Description);
			return 0;
		}
	}
}
