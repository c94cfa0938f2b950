using System.IO;
using D20RulesEngine;
using RulesEngineCommon;

namespace RulesEngineCommon.Tests
{
	/// <summary>
	/// The builder program's part, as the tests need it: the workspace, a dirty flag, a count of
	/// full updates.
	/// </summary>
	class TestBuilder : ICharacterBuilderState
	{
		public TestBuilder (D20Workspace ws)
		{
			Workspace = ws;
		}

		public D20Workspace Workspace { get; }
		public CharacterBuilderData CharacterData => null;
		public bool IsDirty { get; private set; }
		public int Updates { get; private set; }
		public ICharacterBuilderState Builder => this;

		public bool SuspendDirty { get; set; }

		public void MakeDirty () { IsDirty = true; }
		public void Update () { Updates++; }
		public void Update (bool quickUpdate, bool isNewChar) { Updates++; }
		public unsafe void InfoViewer (RulesElement* elem) { }
		public unsafe void ConcatViewer (RulesElement* elem) { }

		/// <summary>
		/// A workspace on the given rules elements, with the given character loaded; both are the
		/// inner XML of the engine stand-in's files.
		/// </summary>
		public static D20Workspace Load (string rules, string character = "")
		{
			var dir = Path.Combine (Path.GetTempPath (), Path.GetRandomFileName ());
			Directory.CreateDirectory (dir);
			File.WriteAllText (Path.Combine (dir, "rules.xml"), "<rules>" + rules + "</rules>");
			File.WriteAllText (Path.Combine (dir, "character.xml"), "<character level=\"3\">" + character + "</character>");
			var ws = new D20Workspace (Path.Combine (dir, "rules.xml"));
			ws.LoadLight (Path.Combine (dir, "character.xml"));
			return ws;
		}
	}
}
