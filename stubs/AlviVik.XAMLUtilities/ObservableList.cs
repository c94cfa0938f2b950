// A replacement of AlviVik.XAMLUtilities written for this project: observable lists and their views.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Data;

namespace AlviVik.XAMLUtilities
{
	/// <summary>
	/// Set on the list held by an [OwnedList] property: the items get that object as Owner.
	/// </summary>
	internal interface IOwnedList
	{
		object ItemOwner { set; }
	}

	public class ObservableList<T> : ObservableCollection<T>, IOwnedList
	{
		object itemOwner;

		public ObservableList()
		{
		}

		public ObservableList(IEnumerable<T> items)
			: base(items)
		{
		}

		/// <summary>
		/// Raises a Reset, so views filter and sort again.
		/// </summary>
		public void Refresh()
		{
			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}

		/// <summary>
		/// Inserts before the first item whose key is greater than the new item's.
		/// </summary>
		public void Insert<TKey>(T item, Func<T, TKey> key)
		{
			var comparer = Comparer<TKey>.Default;
			var itemKey = key(item);
			int index = 0;
			while (index < Count && comparer.Compare(key(this[index]), itemKey) <= 0)
				index++;
			Insert(index, item);
		}

		/// <summary>
		/// Null releases the items of a list that is no longer owned.
		/// </summary>
		object IOwnedList.ItemOwner
		{
			set
			{
				itemOwner = value;
				for (int i = 0; i < Count; i++)
					SetOwner(this[i], value);
			}
		}

		static void SetOwner(T item, object owner)
		{
			if (item is IOwnedObject owned)
				owned.Owner = owner;
		}

		// An owned list gives an item its owner before views hear of it, and takes it back after
		// the item is gone.
		protected override void InsertItem(int index, T item)
		{
			if (itemOwner != null)
				SetOwner(item, itemOwner);
			base.InsertItem(index, item);
		}

		protected override void SetItem(int index, T item)
		{
			T oldItem = this[index];
			if (itemOwner != null)
				SetOwner(item, itemOwner);
			base.SetItem(index, item);
			if (itemOwner != null)
				SetOwner(oldItem, null);
		}

		protected override void RemoveItem(int index)
		{
			T oldItem = this[index];
			base.RemoveItem(index);
			if (itemOwner != null)
				SetOwner(oldItem, null);
		}

		protected override void ClearItems()
		{
			T[] oldItems = itemOwner != null ? this.ToArray() : null;
			base.ClearItems();
			if (oldItems != null)
				foreach (T item in oldItems)
					SetOwner(item, null);
		}
	}

	public class ObservableListView : ListCollectionView
	{
		public ObservableListView(IList list)
			: base(list)
		{
		}
	}
}
