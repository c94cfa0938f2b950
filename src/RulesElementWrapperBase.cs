/*
 * Base for wrappers of a single rules element identified by an ID string. The ID is set at
 * construction. Initialization runs once an owner is attached: it looks up the element by that ID
 * and the subclass's Type, then copies the element's name. Subclasses must supply Type and may
 * override GetExtraInfoElement, which backs the interface's ExtraInfoElement and returns null by
 * default.
 */
using System;
using AlviVik.XAMLUtilities;

namespace RulesEngineCommon {
	public abstract class RulesElementWrapperBase<TOwnerType> : RulesEnginePropertyWrapperBase<TOwnerType>, INamedObject, IDataItem, IRulesElementWrapper where TOwnerType : class, IRulesEnginePropertyWrapper {
		public RulesElementWrapperBase( string id ) {
			ID = id ;
		}

		public string ID {
			get {
				return IDProperty.GetPropertyValue( this, ref _local_ID ) ;
			}
			set { IDProperty.UpdatePropertyValue( this, ref _local_ID, value ) ; }
		}
		public static PropertyUpdatePropertyData IDProperty = PropertyUpdateData.GetPropertyUpdateData( typeof( RulesElementWrapperBase<TOwnerType> ), "ID" ) ;
		string _local_ID = null ;

		public string Name {
			get {
				return NameProperty.GetPropertyValue( this, ref _local_Name ) ;
			}
			set { NameProperty.UpdatePropertyValue( this, ref _local_Name, value ) ; }
		}
		public static PropertyUpdatePropertyData NameProperty = PropertyUpdateData.GetPropertyUpdateData( typeof( RulesElementWrapperBase<TOwnerType> ), "Name" ) ;
		string _local_Name = null ;

		public abstract unsafe D20RulesEngine.D20Type* Type { get ; }

		public unsafe D20RulesEngine.RulesElement * Element { get; private set; }

		public override unsafe void InitializeInternal() {
			base.InitializeInternal() ;
			// Name comes from the element found here, so subclass code that reads Name must run
			// after this base call.
			Element = Workspace.FindRulesElement( ID, Type ) ;
			Name = Workspace.RulesElementName( Element ) ;
		}

		protected virtual unsafe D20RulesEngine.RulesElement * GetExtraInfoElement() {
			return null;
		}
		unsafe D20RulesEngine.RulesElement * IRulesElementWrapper.ExtraInfoElement {
			get { return GetExtraInfoElement(); }
		}
	}
}
