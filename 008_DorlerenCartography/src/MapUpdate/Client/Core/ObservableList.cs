using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Dorleren.Cartography.MapUpdate.GLib.Testing;
using GalaSoft.MvvmLight.Threading;

namespace Dorleren.Cartography.MapUpdate.Client.Core
{
	/// <summary>
	/// An observable list that raises its collection changed notifications on the UI thread.
	/// </summary>
	public class  ObservableList<T> : ObservableCollection<T>
	{
		//=======================================================================
		#region members

		private bool m_allowOnCollectionChanged = true;

		#endregion //members


		//==========================================================================
        #region Construction / Destruction

		/// <summary>
        /// Base constructor for ObservableList
		/// </summary>
		public ObservableList()
			: base()
		{
		}

        //----------------------------------------------------------------------
		/// <summary>
		/// Base constructor for ObservableList
		/// </summary>
		public ObservableList(IEnumerable<T> collection)
			: base(collection)
		{
		}

        //----------------------------------------------------------------------
		/// <summary>
		/// Base constructor for ObservableList
		/// </summary>
		public ObservableList(List<T> list)
			: base(list)
		{
		}

        #endregion Construction / Destruction

        //=======================================================================
        #region 'Overrides'

		/// <summary>
		/// Overrides the base OnCollectionChanged function
		/// </summary>
		/// <param name="e">information for why the collection changed</param>
		protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
		{
			// Notifications are dropped, not queued, while m_allowOnCollectionChanged is false.
			// The bulk methods below rely on this and raise a single notification of their own
			// afterwards.
			Action action = null;
			if (m_allowOnCollectionChanged)
			{
				if (action == null)
				{
					// The lambda captures e. When called off the UI thread, the base call runs
					// later on the dispatcher rather than before this method returns.
					action = () => base.OnCollectionChanged(e);
				}
				GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(action);
			}

		}

		#endregion //'Overrides'

		//=======================================================================
		#region public methods

		/// <summary>
		/// Add an item to the list and then refresh the list on the UI thread.
		/// </summary>
		/// <param name="item">the item to be added</param>
		public void AddOnUIThread(T item)
		{
			// Suppress the per-item Add notification so listeners receive one Reset and re-read
			// the whole list.
			m_allowOnCollectionChanged = false;
			this.Add(item);
			m_allowOnCollectionChanged = true;
			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}

		//-----------------------------------------------------
		/// <summary>
		/// Adds the items of the given list to the list
		/// </summary>
		/// <param name="list">the items to be added</param>
		public void AddRange(IEnumerable<T> list)
		{
			GAssert.ArgumentIsNotNull(() => list);

			// The whole batch produces one Reset. An empty sequence still raises a Reset.
			m_allowOnCollectionChanged = false;
			foreach (T item in list)
			{
				this.Add(item);
			}
			m_allowOnCollectionChanged = true;
			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}

		//------------------------------------------------------------------
		/// <summary>
		/// Remove the given collection items from this list
		/// </summary>
		/// <param name="list">the collection to remove</param>
		public void RemoveRange(IEnumerable<T> list)
		{
			GAssert.ArgumentIsNotNull(() => list);

			m_allowOnCollectionChanged = false;
			foreach (T item in list)
			{
				// Items not in the list are skipped: Remove returns false and nothing is raised
				// for them.
				this.Remove(item);
			}
			m_allowOnCollectionChanged = true;
			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}

		//-------------------------------------------------------------------------
		/// <summary>
		/// Replace an item in this collection with another
		/// </summary>
		/// <param name="oldItem"></param>
		/// <param name="newItem"></param>
		public void Replace(T oldItem, T newItem)
		{
			GAssert.ArgumentIsNotNull(() => oldItem);
			GAssert.ArgumentIsNotNull(() => newItem);

			m_allowOnCollectionChanged = false;
			// oldItem must be in the list, since IndexOf gives -1 otherwise. Only the first equal
			// item is replaced.
			int index = this.IndexOf(oldItem);
			this.RemoveAt(index);
			this.Insert(index, newItem);
			m_allowOnCollectionChanged = true;
			// Remove followed by Add at the same index lets listeners update that one position
			// instead of rebuilding after a Reset.
			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, oldItem, index));
			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, newItem, index));
		}

		//-------------------------------------------------------------
		/// <summary>
		/// Clear this collection and set it to the values of the given 
		/// list.
		/// </summary>
		/// <param name="list">the list to initialize this collection to</param>
		public void Initialize(IEnumerable<T> list)
		{
			// The Clear notification is suppressed. The Reset raised by AddRange covers both the
			// clear and the new items.
			m_allowOnCollectionChanged = false;
			this.Clear();
			m_allowOnCollectionChanged = true;

			AddRange(list);
		}

		//---------------------------------------------------------------------
		/// <summary>
		/// Sort the items of this collection based on a distinguishing key.
		/// </summary>
		/// <typeparam name="TKey">specifies the key type for this sort</typeparam>
		/// <param name="keySelector"><see cref="System.Linq.Enumerable.OrderBy"/></param>
		public void Sort<TKey>(Func<T, TKey> keySelector)
		{
			// ToList materializes the sorted copy before Initialize clears Items. A lazy OrderBy
			// would otherwise read the list after it was emptied.
			var list = this.Items.OrderBy(keySelector).ToList();
			Initialize(list);
		}

		#endregion //public methods
	}
}
