// A replacement of AlviVik.XAMLUtilities written for this project: change notification and ownership.
using System.Collections.Generic;
using System.ComponentModel;

namespace AlviVik.XAMLUtilities
{
	/// <summary>
	/// Raises PropertyChanged for properties set through UpdatePropertyValue, which runs the
	/// property's attributes (see PropertyUpdatePropertyData).
	/// </summary>
	public abstract class NotifyPropertyChangedBase : INotifyPropertyChanged
	{
		Dictionary<PropertyUpdatePropertyData, PropertyChangedEventHandler> watchers;

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Sets the field and runs the property's update; false when the value did not change.
		/// </summary>
		protected bool UpdatePropertyValue<T>(string name, ref T field, T value)
		{
			return PropertyUpdateData.GetPropertyUpdateData(GetType(), name).UpdatePropertyValue(this, ref field, value);
		}

		/// <summary>
		/// As above, with the property's attributes read from TDeclaring.
		/// </summary>
		protected bool UpdatePropertyValue<TDeclaring, T>(string name, ref T field, T value)
		{
			return PropertyUpdateData.GetPropertyUpdateData(typeof(TDeclaring), name).UpdatePropertyValue(this, ref field, value);
		}

		internal void RaisePropertyChanged(string name)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}

		/// <summary>
		/// The handler that invalidates a property when its value raises PropertyChanged, one per
		/// property, so it can be removed again.
		/// </summary>
		internal PropertyChangedEventHandler Watcher(PropertyUpdatePropertyData data)
		{
			if (watchers == null)
				watchers = new Dictionary<PropertyUpdatePropertyData, PropertyChangedEventHandler>();
			PropertyChangedEventHandler handler;
			if (!watchers.TryGetValue(data, out handler))
				watchers[data] = handler = (sender, e) => data.Invalidate(this);
			return handler;
		}
	}

	/// <summary>
	/// Lets lists and owned-object properties set an owner without knowing its type.
	/// </summary>
	internal interface IOwnedObject
	{
		object Owner { get; set; }
	}

	public abstract class BaseOwnedObject<TOwner> : NotifyPropertyChangedBase, IOwnedObject where TOwner : class
	{
		TOwner owner;

		/// <summary>
		/// A different owner runs OnOwnerChanged once the new owner is stored.
		/// </summary>
		public TOwner Owner
		{
			get { return owner; }
			set
			{
				if (UpdatePropertyValue("Owner", ref owner, value))
					OnOwnerChanged();
			}
		}

		object IOwnedObject.Owner
		{
			get { return owner; }
			set { Owner = (TOwner)value; }
		}

		protected virtual void OnOwnerChanged()
		{
		}

		/// <summary>
		/// The first of Owner, Owner.Owner, ... that is a T, or null.
		/// </summary>
		public T GetOwner<T>() where T : class
		{
			for (object current = owner; current != null; current = (current as IOwnedObject)?.Owner)
			{
				T found = current as T;
				if (found != null)
					return found;
			}
			return null;
		}
	}
}
