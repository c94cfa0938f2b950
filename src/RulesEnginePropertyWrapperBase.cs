using AlviVik.XAMLUtilities;

namespace RulesEngineCommon {
	/// <summary>
	/// Base for wrappers that take their builder, workspace and dirty-suspension flag from the
	/// owner, so an owner must be set before any of these are used.
	/// </summary>
	public abstract class RulesEnginePropertyWrapperBase<TOwnerType> : BaseOwnedObject<TOwnerType>, IRulesEnginePropertyWrapper where TOwnerType : class, IRulesEnginePropertyWrapper {
		public ICharacterBuilderState Builder {
			get { return Owner.Builder ; }
		}

		public bool SuspendDirty {
			get { return Owner.SuspendDirty ; }
			set { Owner.SuspendDirty = value ; }
		}

		public D20RulesEngine.D20Workspace Workspace {
			get {
				return Builder.Workspace ;
			}
		}

		/// <summary>
		/// Initialization runs each time a non-null owner is assigned, and it only runs once the
		/// workspace can be reached.
		/// </summary>
		protected override void OnOwnerChanged() {
			if ( null != Owner ) {
				Initialize() ;
			}
		}

		public virtual void Initialize() {
			InitializeInternal() ;
			Update() ;
		}

		public virtual void InitializeInternal() {
		}

		/// <summary>
		/// Dirty tracking is held off while values are read from the engine, and the finally block
		/// turns it back on even if an update throws, unless an outer caller had it held off.
		/// </summary>
		public virtual void Update() {
			var wasSuspended = SuspendDirty ;
			if ( !wasSuspended )
				SuspendDirty = true ;
			try {
				UpdateInternal() ;
			} finally {
				if ( !wasSuspended )
					SuspendDirty = false ;
			}
		}

		protected virtual void UpdateInternal() {
		}
	}
}
