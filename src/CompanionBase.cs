using System.ComponentModel;
using D20RulesEngine;

namespace RulesEngineCommon
{
	/// <summary>
	/// Told which companion was last edited, so the caller can show it.
	/// </summary>
	public delegate void dCompSelected (Companion companion);

	/// <summary>
	/// Base of the companions: the workspace, the choice that picked the companion, and its stat
	/// block.
	/// </summary>
	public class Companion : INotifyPropertyChanged
	{
		protected D20Workspace			ws;
		protected M_D20Choice			ch;
		private dCompSelected			selector;
		private CompanionBlock			_statblock;

		public event PropertyChangedEventHandler PropertyChanged;

		public Companion (D20Workspace _ws, M_D20Choice _ch, dCompSelected _selector)
		{
			ws			= _ws;
			ch			= _ch;
			selector	= _selector;
		}

		public CompanionBlock			StatBlock
		{
			get
			{
				return _statblock;
			}

			set
			{
				_statblock = value;
				OnPropertyChanged ("StatBlock");
			}
		}

		protected void OnPropertyChanged (string name)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
				handler (this, new PropertyChangedEventArgs (name));
		}

		/// <summary>
		/// Hands this companion to the selector.
		/// </summary>
		public void Ping ()
		{
			dCompSelected handler = selector;
			if (handler != null)
				handler (this);
		}
	}

	/// <summary>
	/// The text of a companion's stat block, rebuilt from the chosen element: its name, then its
	/// description; empty when nothing is chosen.
	/// </summary>
	public class CompanionBlock : INotifyPropertyChanged
	{
		private string					_text = "";

		public event PropertyChangedEventHandler PropertyChanged;

		public unsafe CompanionBlock (D20Workspace ws, RulesElement* elem)
		{
			Update (ws, elem);
		}

		public string					Text
		{
			get
			{
				return _text;
			}

			protected set
			{
				_text = value;
				PropertyChangedEventHandler handler = PropertyChanged;
				if (handler != null)
					handler (this, new PropertyChangedEventArgs ("Text"));
			}
		}

		public virtual unsafe void Update (D20Workspace ws, RulesElement* elem)
		{
			if (elem == null)
				Text = "";
			else
				Text = ws.RulesElementName (elem) + "\n" + ws.RulesElementDescription (elem).Replace ("\r", "").Trim ();
		}
	}

	/// <summary>
	/// A beast companion's block: the name and appearance given to the companion come first.
	/// </summary>
	public class BeastBlock : CompanionBlock
	{
		public const string COMPANION_NAME_TS		= "Companion Name";
		public const string COMPANION_APPEARANCE_TS	= "Companion Appearance";

		public unsafe BeastBlock (D20Workspace ws, RulesElement* elem)
		: base (ws, elem)
		{
		}

		public override unsafe void Update (D20Workspace ws, RulesElement* elem)
		{
			base.Update (ws, elem);
			Text = ws.GetTextString (COMPANION_NAME_TS) + "\n" + ws.GetTextString (COMPANION_APPEARANCE_TS) + "\n" + Text;
		}
	}

	public class FamiliarBlock : CompanionBlock
	{
		public unsafe FamiliarBlock (D20Workspace ws, RulesElement* elem)
		: base (ws, elem)
		{
		}
	}
}
