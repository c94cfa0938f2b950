/*
 * Owns the current character wrapper and the gear page data. Initialization creates the gear data,
 * and each update refreshes the character before the gear.
 */
using AlviVik.XAMLUtilities;

namespace RulesEngineCommon {
	public class CharacterBuilderData : RulesEnginePropertyWrapperBase<ICharacterBuilderState>, IRulesEnginePropertyWrapper {		
		D20Char characterInfo;		
		GearPageData gearPageData;

		public override void InitializeInternal() {
			base.InitializeInternal() ;
			GearPageData = new GearPageData() ;
		}

		protected override void UpdateInternal() {
			CharacterInfo.Update() ;
			GearPageData.Update() ;
		}

		[OwnedObject]
		public D20Char CharacterInfo {
			get {
				// The new object is created on first read and assigned through the private setter,
				// so it goes through UpdatePropertyValue like any other assignment.
				if (null == characterInfo) {
					CharacterInfo = new D20Char();
				}
				return characterInfo;
			}
			private set { UpdatePropertyValue("CharacterInfo", ref characterInfo, value); }
		}

		[OwnedObject]
		public GearPageData GearPageData {
			get {
				return gearPageData;
			}
			set { UpdatePropertyValue("GearPageData", ref gearPageData, value); }
		}
	}
}
