/*
 * Tests the property storage attributes through Sheet, a wrapper whose setters all go through
 * UpdatePropertyValue with a TestBuilder as owner. Each attribute decides where a value lives in
 * the workspace: a text string, a per-level string, a type's value or a choice. The tests check
 * what gets written and when the owner is marked dirty or fully updated. They also check what
 * happens while SuspendDirty is set.
 */
using D20RulesEngine;
using RulesEngineCommon;
using Xunit;

namespace RulesEngineCommon.Tests
{
	/// <summary>
	/// A caller's own wrapper, whose properties the storage attributes keep in the engine.
	/// </summary>
	public class Sheet : RulesEnginePropertyWrapperBase<IRulesEnginePropertyWrapper>
	{
		/// <summary>
		/// Backing fields updated through UpdatePropertyValue, each passed along with its
		/// property's name.
		/// </summary>
		string player, name, race, deity, note;
		D20Currency money;

		[TextStringPropertyStorage (Name = "Player")]
		public string Player { get { return player; } set { UpdatePropertyValue ("Player", ref player, value); } }

		/// <summary>
		/// No Name is given, so the text key is the property name, Name.
		/// </summary>
		[TextStringPropertyStorage (RequiresUpdate = true)]
		public string Name { get { return name; } set { UpdatePropertyValue ("Name", ref name, value); } }

		[TypeStringPropertyStorage (Name = "Race")]
		public string Race { get { return race; } set { UpdatePropertyValue ("Race", ref race, value); } }

		[ChoiceStringPropertyStorage (Name = "Deity")]
		public string Deity { get { return deity; } set { UpdatePropertyValue ("Deity", ref deity, value); } }

		/// <summary>
		/// The property is Money, but its per-level key is Carried Money.
		/// </summary>
		[PerLevelStringPropertyStorage (Name = "Carried Money")]
		public D20Currency Money { get { return money; } set { UpdatePropertyValue ("Money", ref money, value); } }

		/// <summary>
		/// With no storage attribute, Note lives only in its field.
		/// </summary>
		[ProtectDuringUpdate]
		public string Note { get { return note; } set { UpdatePropertyValue ("Note", ref note, value); } }
	}

	public unsafe class PropertyStorageTests
	{
		const string Rules = @"
<element id='ID_ELF' name='Elf' type='Race'/>
<element id='ID_BAHAMUT' name='Bahamut' type='Deity'/>
<element id='ID_MORADIN' name='Moradin' type='Deity'/>";

		/// <summary>
		/// Player is Sam, the money is 12 gp and Bahamut is chosen, so tests can write values equal
		/// to or different from these.
		/// </summary>
		const string Character = @"
<element ref='ID_ELF'/>
<text name='Player'>Sam</text>
<perlevel name='Carried Money'>12 gp</perlevel>
<choice type='Deity'><option ref='ID_BAHAMUT'/><option ref='ID_MORADIN'/><chosen ref='ID_BAHAMUT'/></choice>";

		/// <summary>
		/// xUnit builds a new instance per test, so each test starts from a freshly loaded
		/// workspace.
		/// </summary>
		readonly D20Workspace ws = TestBuilder.Load (Rules, Character);
		readonly TestBuilder builder;
		readonly Sheet sheet = new Sheet ();

		public PropertyStorageTests ()
		{
			builder = new TestBuilder (ws);
			// The owner must be set before any property is touched, since the setters reach the
			// workspace and the dirty flag through it.
			sheet.Owner = builder;
		}

		[Fact]
		public void EditingWritesTheEngineAndMarksTheCharacterDirty ()
		{
			sheet.Player = "Alex";

			Assert.Equal ("Alex", ws.GetTextString ("Player"));
			Assert.True (builder.IsDirty);
			// A plain text property marks dirty without running a full update.
			Assert.Equal (0, builder.Updates);
		}

		[Fact]
		public void NothingIsWrittenWhileDirtyTrackingIsSuspended ()
		{
			builder.SuspendDirty = true;
			sheet.Player = "Alex";

			// While suspended, the engine keeps Sam and nothing is marked dirty.
			Assert.Equal ("Sam", ws.GetTextString ("Player"));
			Assert.False (builder.IsDirty);
		}

		[Fact]
		public void AValueTheEngineHoldsAlreadyIsNotWrittenAgain ()
		{
			sheet.Player = "Sam";
			sheet.Race = "Elf";
			// 12 gold equals the stored 12 gp, so like Sam and Elf it is no change and nothing is
			// marked dirty.
			sheet.Money = new D20Currency { Gold = 12 };

			Assert.False (builder.IsDirty);
		}

		[Fact]
		public void TheTextKeyDefaultsToThePropertyNameAndRequiresUpdateRunsAFullUpdate ()
		{
			sheet.Name = "Ada";

			Assert.Equal ("Ada", ws.GetTextString ("Name"));
			// RequiresUpdate runs one full Update instead of marking the character dirty.
			Assert.Equal (1, builder.Updates);
			Assert.False (builder.IsDirty);
		}

		[Fact]
		public void ATypeStringIsOnlyMirroredNeverWritten ()
		{
			sheet.Race = "Dwarf";

			// The engine still reports Elf after the edit, yet the edit marks the character dirty.
			Assert.Equal ("Elf", ws.GetTypeStringValue (ws.StockTypeRace ()));
			Assert.True (builder.IsDirty);
		}

		[Fact]
		public void AChoiceTakesTheNamedOptionClearsOnEmptyAndMakesACustomEntryOtherwise ()
		{
			// The option match ignores letter case; the empty string clears the choice; a name
			// matching no option becomes a new custom Deity element, which is chosen.
			sheet.Deity = "moradin";
			Assert.Equal ("Moradin", ws.GetChoiceStringValue (ws.TypeByName ("Deity")));

			sheet.Deity = "";
			Assert.True (ws.GetChosenElement (ws.TypeByName ("Deity")) == null);

			sheet.Deity = "Pelor";
			var chosen = ws.GetChosenElement (ws.TypeByName ("Deity"));
			Assert.Equal ("Pelor", ws.RulesElementName (chosen));
			Assert.True (ws.RulesElementCustom (chosen));
		}

		[Fact]
		public void MoneyIsStoredAsAPerLevelString ()
		{
			sheet.Money = new D20Currency { Gold = 7, Silver = 5 };

			var stored = new D20Currency ();
			// Parsing the stored text back with FromString checks it gives the same value; setting
			// null then stores the empty string.
			stored.FromString (ws.GetPerLevelString ("Carried Money"));
			Assert.Equal (new D20Currency { Gold = 7, Silver = 5 }, stored);
			Assert.True (builder.IsDirty);

			sheet.Money = null;
			Assert.Equal ("", ws.GetPerLevelString ("Carried Money"));
		}

		[Fact]
		public void AProtectedPropertyKeepsItsValueOnlyWhileSuspended ()
		{
			sheet.Note = "kept";
			// While suspended, a protected property's setter keeps the earlier value; once
			// SuspendDirty is off again, edits take effect.
			builder.SuspendDirty = true;
			sheet.Note = "lost";
			Assert.Equal ("kept", sheet.Note);

			builder.SuspendDirty = false;
			sheet.Note = "changed";
			Assert.Equal ("changed", sheet.Note);
		}
	}
}
