using System;
using System.Linq.Expressions;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Threading;

namespace Dorleren.Cartography.MapUpdate.Client.Core.Mvvm
{
	/// <summary>
	/// A subclass of MVVM Light's ObservableObject that raises PropertyChanged events on the UI
	/// thread, as NotifyOnUIThreadViewModelBase does for view models. DispatcherHelper must be
	/// initialized on the UI thread before the first change is raised.
	/// </summary>
	public abstract class NotifyOnUIThreadObservableObject : ObservableObject
	{
		public override void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression)
		{
			DispatcherHelper.CheckBeginInvokeOnUI(() => base.RaisePropertyChanged(propertyExpression));
		}

		public override void RaisePropertyChanged(string propertyName = null)
		{
			DispatcherHelper.CheckBeginInvokeOnUI(() => base.RaisePropertyChanged(propertyName));
		}
	}
}
