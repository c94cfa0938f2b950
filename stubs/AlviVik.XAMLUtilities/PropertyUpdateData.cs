// A replacement of AlviVik.XAMLUtilities written for this project: the property update pipeline and its attributes.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace AlviVik.XAMLUtilities
{
	public interface IDataSource
	{
	}

	public interface IDataItem
	{
	}

	public interface INamedObject
	{
		string Name { get; }
	}

	/// <summary>
	/// Storage attributes run from Normal to Low priority.
	/// </summary>
	public enum PropertyStoragePriority
	{
		Low = -1,
		Normal = 0,
	}

	/// <summary>
	/// Attached to a property to adjust a new value before it is stored, and to be told when the
	/// property has changed. DeclaringProperty is the property it is attached to.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public abstract class PropertyStorageAttribute : Attribute
	{
		public PropertyInfo DeclaringProperty { get; set; }

		public PropertyStoragePriority Priority { get; set; }

		public virtual void UpdatePropertyValue<T>(object owner, IDataSource dataSource, T oldValue, ref T newValue)
		{
		}

		public virtual void InvalidateProperty(object owner, IDataSource dataSource, Func<object> currentValueGetter)
		{
		}
	}

	/// <summary>
	/// The named property is invalidated whenever this one changes.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
	public class DependentPropertyAttribute : Attribute
	{
		public DependentPropertyAttribute(string name)
		{
			Name = name;
		}

		public string Name { get; }
	}

	/// <summary>
	/// Invalidating this property calls the class's Update{Property}() instead of only notifying.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class CallUpdateMethodAttribute : Attribute
	{
	}

	/// <summary>
	/// A change of this property calls the class's On{Property}Changed().
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class CallOnChangedMethodAttribute : Attribute
	{
	}

	/// <summary>
	/// The property is invalidated whenever its value raises PropertyChanged.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class InvalidateOnPropertyChangeAttribute : Attribute
	{
	}

	/// <summary>
	/// The value's Owner is the object holding the property.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class OwnedObjectAttribute : Attribute
	{
	}

	/// <summary>
	/// Every item of the list, now and later, has the object holding the property as Owner.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class OwnedListAttribute : Attribute
	{
	}

	/// <summary>
	/// A null value is created on first read, by the class's Create{Property}() when there is one.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class LazyAttribute : Attribute
	{
	}

	public static class PropertyUpdateData
	{
		static readonly Dictionary<(Type, string), PropertyUpdatePropertyData> cache = new Dictionary<(Type, string), PropertyUpdatePropertyData>();

		/// <summary>
		/// The update data of the property with this name, as seen from the type.
		/// </summary>
		public static PropertyUpdatePropertyData GetPropertyUpdateData(Type type, string name)
		{
			lock (cache)
			{
				PropertyUpdatePropertyData data;
				if (!cache.TryGetValue((type, name), out data))
					cache[(type, name)] = data = new PropertyUpdatePropertyData(type, name);
				return data;
			}
		}
	}

	/// <summary>
	/// What a property's attributes ask for when it is read or changed.
	/// </summary>
	public class PropertyUpdatePropertyData
	{
		readonly string name;
		readonly PropertyInfo property;
		readonly PropertyStorageAttribute[] storage;
		readonly string[] dependents;
		readonly bool ownedObject, ownedList, lazy, watched;
		readonly MethodInfo onChanged, update, create;

		internal PropertyUpdatePropertyData(Type type, string name)
		{
			this.name = name;
			property = Find(type, t => t.GetProperty(name, Flags));
			var attributes = property == null ? new Attribute[0] : Attribute.GetCustomAttributes(property, true);
			storage = attributes.OfType<PropertyStorageAttribute>().OrderByDescending(a => a.Priority).ToArray();
			foreach (var attribute in storage)
				attribute.DeclaringProperty = property;
			dependents = attributes.OfType<DependentPropertyAttribute>().Select(a => a.Name).ToArray();
			ownedObject = attributes.OfType<OwnedObjectAttribute>().Any();
			ownedList = attributes.OfType<OwnedListAttribute>().Any();
			lazy = attributes.OfType<LazyAttribute>().Any();
			watched = attributes.OfType<InvalidateOnPropertyChangeAttribute>().Any();

			// The methods belong to the class that declares the property, or to one of its bases.
			var declaring = property == null ? type : property.DeclaringType;
			if (attributes.OfType<CallOnChangedMethodAttribute>().Any())
				onChanged = FindMethod(declaring, "On" + name + "Changed");
			if (attributes.OfType<CallUpdateMethodAttribute>().Any())
				update = FindMethod(declaring, "Update" + name);
			if (lazy)
				create = FindMethod(declaring, "Create" + name);
		}

		const BindingFlags Flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;

		/// <summary>
		/// The most derived match, so a property hidden with "new" is not ambiguous.
		/// </summary>
		static T Find<T>(Type type, Func<Type, T> lookup) where T : class
		{
			for (; type != null; type = type.BaseType)
			{
				T found = lookup(type);
				if (found != null)
					return found;
			}
			return null;
		}

		static MethodInfo FindMethod(Type type, string methodName)
		{
			return Find(type, t => t.GetMethod(methodName, Flags, null, Type.EmptyTypes, null));
		}

		static object Call(MethodInfo method, object owner)
		{
			try
			{
				return method.Invoke(owner, null);
			}
			catch (TargetInvocationException e)
			{
				ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				throw;
			}
		}

		/// <summary>
		/// The field's value; a lazy property's null field is first filled and stored as a change.
		/// </summary>
		public T GetPropertyValue<T>(object owner, ref T field)
		{
			if (lazy && field == null)
				UpdatePropertyValue(owner, ref field, create != null ? (T)Call(create, owner) : (T)Activator.CreateInstance(typeof(T)));
			return field;
		}

		/// <summary>
		/// Lets the storage attributes adjust the value; when it differs from the field, stores it,
		/// hands on ownership and invalidates the property. Returns whether the field changed.
		/// </summary>
		public bool UpdatePropertyValue<T>(object owner, ref T field, T value)
		{
			foreach (var attribute in storage)
				attribute.UpdatePropertyValue(owner, null, field, ref value);
			if (EqualityComparer<T>.Default.Equals(field, value))
				return false;
			T oldValue = field;
			field = value;
			HandOver(owner, oldValue, value);
			Invalidate(owner);
			return true;
		}

		void HandOver(object owner, object oldValue, object newValue)
		{
			if (ownedObject)
			{
				if (oldValue is IOwnedObject oldObject)
					oldObject.Owner = null;
				if (newValue is IOwnedObject newObject)
					newObject.Owner = owner;
			}
			if (ownedList)
			{
				if (oldValue is IOwnedList oldList)
					oldList.ItemOwner = null;
				if (newValue is IOwnedList newList)
					newList.ItemOwner = owner;
			}
			if (watched)
			{
				var handler = ((NotifyPropertyChangedBase)owner).Watcher(this);
				if (oldValue is INotifyPropertyChanged oldSource)
					oldSource.PropertyChanged -= handler;
				if (newValue is INotifyPropertyChanged newSource)
					newSource.PropertyChanged += handler;
			}
		}

		/// <summary>
		/// Notifies the change, tells the storage attributes, calls On{Property}Changed and
		/// invalidates the dependent properties.
		/// </summary>
		internal void Invalidate(object owner)
		{
			((NotifyPropertyChangedBase)owner).RaisePropertyChanged(name);
			foreach (var attribute in storage)
				attribute.InvalidateProperty(owner, null, () => property.GetValue(owner, null));
			if (onChanged != null)
				Call(onChanged, owner);
			InvalidateDependents(owner);
		}

		/// <summary>
		/// A dependent with an update method recomputes itself, which sets it and so goes round
		/// again; when its value came out the same, its own dependents are still invalidated. Any
		/// other is notified, and its own dependents after it.
		/// </summary>
		void InvalidateDependents(object owner)
		{
			foreach (var dependent in dependents)
			{
				var data = PropertyUpdateData.GetPropertyUpdateData(owner.GetType(), dependent);
				if (data.update != null)
				{
					object before = data.property.GetValue(owner, null);
					Call(data.update, owner);
					if (Equals(before, data.property.GetValue(owner, null)))
						data.InvalidateDependents(owner);
				}
				else
				{
					((NotifyPropertyChangedBase)owner).RaisePropertyChanged(dependent);
					data.InvalidateDependents(owner);
				}
			}
		}
	}
}
