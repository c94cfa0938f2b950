/*
 * Mirrors one character's details, ability scores and skills from the rules-engine workspace into
 * bindable properties. With no FileInfo it reads the workspace as it stands. With a FileInfo it
 * saves the workspace state, loads that file in light mode, reads it, and restores the state even
 * if reading throws. Initialization builds the ability and skill wrappers, and every update
 * rereads the text fields and stock-type choices before updating each ability and skill. Portrait,
 * race and class feed the description and the thumbnail image. The non-generic base declared first
 * fixes the owner type to IRulesEnginePropertyWrapper.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media.Imaging;
using AlviVik.XAMLUtilities;

namespace RulesEngineCommon {
	public abstract class RulesEnginePropertyWrapperBase : RulesEnginePropertyWrapperBase<IRulesEnginePropertyWrapper> {
	}
	public class D20Char : RulesEnginePropertyWrapperBase {
		#region Property Updaters
		public bool IsBackedByRulesEngine {
			get {
				// A null FileInfo means the live workspace; any FileInfo means a saved file that
				// is read on each update.
				return null == FileInfo;
			}
		}
		protected override void UpdateInternal() {
			if (IsBackedByRulesEngine) {
				UpdateProperties();
			} else {
				// Loading a file replaces the workspace contents, so the prior state is kept and
				// restored in the finally block whatever happens.
				var state = Workspace.Preserve();
				try {
					var success = Workspace.LoadLight(FileInfo.filename);
					LoadSucceeded = success;
					// On a failed load the other properties keep their previous values; only
					// LoadSucceeded changes.
					if (success) {
						UpdateProperties();
					}
				} finally {
					Workspace.Restore(state);
				}
			}
			
		}

		public override void InitializeInternal() {
			base.InitializeInternal();
			unsafe {
				D20RulesEngine.RulesElement* elem = null;
				// Every ability-score element in the rules gets a wrapper, not only the ones the
				// character has. The same holds for skills below, which are inserted with their
				// name as the key.
				while (null != (elem = Workspace.IterateRulesElements(elem, Workspace.StockTypeAbilityScore()))) {
					Abilities.Add(new AbilityInfo(Workspace.RulesElementID(elem)));
				}
				elem = null;
				while (null != (elem = Workspace.IterateRulesElements(elem, Workspace.StockTypeSkill()))) {
					Skills.Insert(new SkillInfo(Workspace.RulesElementID(elem), Workspace.RulesElementName(elem)), si => si.Name);
				}
			}

		}

		public bool LoadSucceeded {
			get {
				return _local_loadSucceeded;
			}
			set { UpdatePropertyValue("LoadSucceeded", ref _local_loadSucceeded, value); }
		}
		private bool _local_loadSucceeded;

		unsafe void UpdateProperties() {

			Name = Builder.Workspace.GetTextString("Name");

			var charPortrait = Builder.Workspace.GetTextString("Character Portrait");
			// An empty portrait setting falls back to the workspace's default portrait string.
			if (charPortrait == "") {
				charPortrait = Builder.Workspace.GetTextString("Default Portrait");
			}
			CharacterPortrait = charPortrait;

			ShowPortrait = !Builder.Workspace.BlankPortrait();

			// Level is set before the abilities are updated at the end, since each ability's
			// adjusted modifier reads its owner's level.
			Level = Builder.Workspace.Level();

			Race = RulesEngineValueHelpers.GetTypeStringValue(Builder.Workspace, Builder.Workspace.StockTypeRace());
			Class = RulesEngineValueHelpers.GetTypeStringValue(Builder.Workspace, Builder.Workspace.StockTypeClass());
			FullClass = Builder.Workspace.ClassName();
			UpdateDescription();

			// Setters skip their own thumbnail refresh while an update holds dirty tracking off,
			// so the thumbnail is rebuilt here once race and class are set.
			UpdateThumbnail();

			PlayerName = Workspace.GetTextString("Player");
			// GetFirstOfStockType yields null when the character has no element of that type, so
			// these names can be null.
			PathName = BasicUtils.GetFirstOfStockType(Workspace, Workspace.StockTypeParagonPath());
			DestinyName = BasicUtils.GetFirstOfStockType(Workspace, Workspace.StockTypeEpicDestiny());

			TotalXP = Workspace.GetTextString("Experience Points").CommaFormat();
			Size = Workspace.GetTextString("Size");
			Age = Workspace.GetTextString("Age");
			Gender = BasicUtils.GetFirstOfStockType(Workspace, Workspace.StockTypeGender());
			Height = Workspace.GetTextString("Height");
			Weight = Workspace.GetTextString("Weight");
			Alignment = BasicUtils.GetFirstOfStockType(Workspace, Workspace.StockTypeAlignment());
			Deity = BasicUtils.GetFirstOfStockType(Workspace, Workspace.StockTypeDeity());
			Company = Workspace.GetTextString("Company");
			RpgaNumber = Workspace.GetTextString("RPGA");

			foreach (var info in Abilities) {
				info.Update();
			}

			foreach (var info in Skills) {
				info.Update();
			}
		}

		void UpdateDescription() {
			// This uses Class, not FullClass. Race "Elf", Class "Wizard" and Level 5 give "Elf
			// Wizard 5".
			Description = String.Format("{0} {1} {2}", Race, Class, Level);
		}
		#endregion
		#region Properties
		[TextStringPropertyStorage(Name = "Player")]
		public string PlayerName {
			get {
				return _playerName;
			}
			set { UpdatePropertyValue("PlayerName", ref _playerName, value); }
		}
		private string _playerName;

		[TypeStringPropertyStorage]
		public string PathName {
			get {
				return _pathName;
			}
			set { UpdatePropertyValue("PathName", ref _pathName, value); }
		}
		private string _pathName;

		[TypeStringPropertyStorage]
		public string DestinyName {
			get {
				return _destinyName;
			}
			set { UpdatePropertyValue("DestinyName", ref _destinyName, value); }
		}
		private string _destinyName;


		[TextStringPropertyStorage(Name = "Experience Points")]
		public string TotalXP {
			get {
				return _totalXP;
			}
			set { UpdatePropertyValue("TotalXP", ref _totalXP, value); }
		}
		private string _totalXP;


		[TextStringPropertyStorage(Name = "Size")]
		public string Size {
			get {
				return _size;
			}
			set { UpdatePropertyValue("Size", ref _size, value); }
		}
		private string _size;


		[TextStringPropertyStorage(Name = "Age")]
		public string Age {
			get {
				return _age;
			}
			set { UpdatePropertyValue("Age", ref _age, value); }
		}
		private string _age;


		[TypeStringPropertyStorage]
		public string Gender {
			get {
				return _gender;
			}
			set { UpdatePropertyValue("Gender", ref _gender, value); }
		}
		private string _gender;


		[TextStringPropertyStorage(Name = "Height")]
		public string Height {
			get {
				return _height;
			}
			set { UpdatePropertyValue("Height", ref _height, value); }
		}
		private string _height;


		[TextStringPropertyStorage(Name = "Weight")]
		public string Weight {
			get {
				return _weight;
			}
			set { UpdatePropertyValue("Weight", ref _weight, value); }
		}
		private string _weight;


		[TypeStringPropertyStorage]
		public string Alignment {
			get {
				return _alignment;
			}
			set { UpdatePropertyValue("Alignment", ref _alignment, value); }
		}
		private string _alignment;


		[TypeStringPropertyStorage]
		public string Deity {
			get {
				return _deity;
			}
			set { UpdatePropertyValue("Deity", ref _deity, value); }
		}
		private string _deity;


		[TextStringPropertyStorage(Name = "Company")]
		public string Company {
			get {
				return _company;
			}
			set { UpdatePropertyValue("Company", ref _company, value); }
		}
		private string _company;


		[TextStringPropertyStorage(Name = "RPGA")]
		public string RpgaNumber {
			get {
				return _rpgaNumber;
			}
			set { UpdatePropertyValue("RpgaNumber", ref _rpgaNumber, value); }
		}
		private string _rpgaNumber;

		public BitmapImage Image {
			get {
				return _image;
			}
			set { UpdatePropertyValue("Image", ref _image, value); }
		}
		private BitmapImage _image;

		[TextStringPropertyStorage(RequiresUpdate = true)]
		public string Name {
			get {
				return _name;
			}
			set {
				// Only a change reported by UpdatePropertyValue triggers the thumbnail refresh.
				if (UpdatePropertyValue("Name", ref _name, value)) {
					UpdateThumbnailUnlessUpdating();
				}
			}
		}
		private string _name;

		private void UpdateThumbnailUnlessUpdating() {
			// Update sets SuspendDirty for the duration of UpdateInternal, so values copied in
			// from the engine do not each reload the image.
			if (!SuspendDirty) {
				UpdateThumbnail();
			}
		}

		[TypeStringPropertyStorage(RequiresUpdate = true)]
		public string Race {
			get {
				return _race;
			}
			set {
				if (UpdatePropertyValue("Race", ref _race, value)) {
					// The description is refreshed on every change, even during an update; only
					// the thumbnail waits.
					UpdateDescription();
					UpdateThumbnailUnlessUpdating();
				}
			}
		}
		private string _race;

		public UInt32 Level {
			get { return _level; }
			protected set {
				UpdatePropertyValue("Level", ref _level, value);
			}
		}
		private UInt32 _level;

		[TypeStringPropertyStorage(RequiresUpdate = true)]
		public string Class {
			get {
				return _class;
			}
			set {
				if (UpdatePropertyValue("Class", ref _class, value)) {
					UpdateDescription();
					UpdateThumbnailUnlessUpdating();
				}
			}
		}
		private string _class;


		[TypeStringPropertyStorage(RequiresUpdate = true)]
		public string FullClass {
			get { return _fullclass; }
			set {
				if (UpdatePropertyValue("FullClass", ref _fullclass, value)) {
					UpdateDescription();
					UpdateThumbnailUnlessUpdating();
				}
			}
		}
		private string _fullclass;

		public bool ShowPortrait {
			get {
				return _showPortrait;
			}
			set {
				if (UpdatePropertyValue("ShowPortrait", ref _showPortrait, value)) {
					// A change is written back to the workspace inverted, because the engine
					// stores whether the portrait is blank. UpdateProperties reads BlankPortrait
					// the same way.
					Builder.Workspace.SetBlankPortrait(!value);
				}
			}
		}
		private bool _showPortrait;

		[TextStringPropertyStorage(Name = "Character Portrait")]
		public string CharacterPortrait {
			get {
				return portrait;
			}
			set {
				if (UpdatePropertyValue("CharacterPortrait", ref portrait, value))
				{
					UpdateThumbnailUnlessUpdating();
				}
			}
		}
		private string portrait;

		public string Description {
			get {
				return _desc;
			}
			set { UpdatePropertyValue("Description", ref _desc, value); }
		}
		private string _desc;

		[DependentProperty("Filename")]
		public LocalFileInfo FileInfo {
			get {
				return _info;
			}
			set { UpdatePropertyValue("FileInfo", ref _info, value); }
		}
		private LocalFileInfo _info;

		public string Filename {
			get {
				if (_info != null) {
					return _info.filename;
				} else {
					// Without FileInfo the name comes from the workspace's save-file setting, and
					// an unsaved character shows a message instead of a path.
					var filename = Workspace.GetTextString("Character Save File");
					if (string.IsNullOrEmpty(filename)) {
						filename = "Character has not been saved yet.";
					}
					return filename;
				}
			}
		}

		void UpdateThumbnail() {
			BitmapImage image = null;
			// A null portrait, or one that ImageFromUri cannot turn into an image, falls back to a
			// default portrait chosen from race and class.
			if (CharacterPortrait != null) {
				image = ImageHelpers.ImageFromUri(CharacterPortrait);
			}
			if (image == null) {
				image = RulesEngineValueHelpers.GetImage(RulesEngineValueHelpers.GetDefaultPortraitName(Builder, Race, Class), !this.IsBackedByRulesEngine);
			}

			Image = image;
		}

		[OwnedList, Lazy]
		public ObservableList<AbilityInfo> Abilities {
			get {
				return AbilitiesProperty.GetPropertyValue(this, ref _local_Abilities);
			}
			set { AbilitiesProperty.UpdatePropertyValue(this, ref _local_Abilities, value); }
		}
		public static PropertyUpdatePropertyData AbilitiesProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(D20Char), "Abilities");
		ObservableList<AbilityInfo> _local_Abilities = null;

		[Lazy, OwnedList]
		public ObservableList<SkillInfo> Skills {
			get {
				return SkillsProperty.GetPropertyValue(this, ref _local_Skills);
			}
			set { SkillsProperty.UpdatePropertyValue(this, ref _local_Skills, value); }
		}
		public static PropertyUpdatePropertyData SkillsProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(D20Char), "Skills");
		ObservableList<SkillInfo> _local_Skills = null;
		#endregion
	}
}
