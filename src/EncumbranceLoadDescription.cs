/*
 * Defines four shared encumbrance states, each pairing a short name, a longer description and a
 * display brush. Every property raises change notification through UpdatePropertyValue, so bound
 * views refresh when a value is set.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using AlviVik.XAMLUtilities;

using D20RulesEngine;

namespace RulesEngineCommon
{
	public class EncumbranceLoadDescription : NotifyPropertyChangedBase
	{
		/// <summary>
		/// Normal alone has no Name and a black brush, while the three heavier loads share an
		/// orange-red brush so any load above normal stands out.
		/// </summary>
		public readonly static EncumbranceLoadDescription Normal = new EncumbranceLoadDescription { Name = null, Description = "Normal Load", Brush = Brushes.Black };
		public readonly static EncumbranceLoadDescription Heavy = new EncumbranceLoadDescription { Name = "Heavy Load", Description = "Heavy Load - you are slowed", Brush = Brushes.OrangeRed };
		public readonly static EncumbranceLoadDescription Drag = new EncumbranceLoadDescription { Name = "Drag Load", Description = "Drag Load - you are slowed and cannot move through difficult terrain", Brush = Brushes.OrangeRed };
		public readonly static EncumbranceLoadDescription Overloaded = new EncumbranceLoadDescription { Name = "Overloaded", Description = "Overloaded - you cannot move with this much weight!", Brush = Brushes.OrangeRed };

		string description;
		public string Description
		{
			get { return this.description; }
			set { this.UpdatePropertyValue("Description", ref this.description, value); }
		}

		string name;
		public string Name
		{
			get { return this.name; }
			set { this.UpdatePropertyValue("Name", ref this.name, value); }
		}

		Brush brush;
		public Brush Brush
		{
			get { return this.brush; }
			set { this.UpdatePropertyValue("Brush", ref this.brush, value); }
		}

		public bool ShowName
		{
			// Compares by reference against the shared Normal instance, so a separately created
			// object with the same values would still report true.
			get { return this != Normal; }
		}
	}
}
