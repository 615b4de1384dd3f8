/*
 * Makes every PropertyChanged notification of derived view models run on the UI thread. Each of
 * the four overrides wraps the matching base call in DispatcherHelper.CheckBeginInvokeOnUI. That
 * call runs it at once on the UI thread and otherwise queues it asynchronously, so handlers may
 * run after the setter returns. DispatcherHelper needs to have been initialized on the UI thread
 * first.
 */
using System;
using System.Linq.Expressions;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Threading;

namespace Dorleren.Cartography.MapUpdate.Client.Core.Mvvm
{
	/// <summary>
	/// A subclass of MVVM Light's ViewModelBase that raises
	/// PropertyChanged events on the UI thread.
	/// </summary>
	public abstract class NotifyOnUIThreadViewModelBase : ViewModelBase
	{
		public override void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression)
		{
			DispatcherHelper.CheckBeginInvokeOnUI(() => base.RaisePropertyChanged(propertyExpression));
		}

		public override void RaisePropertyChanged(string propertyName)
		{
			DispatcherHelper.CheckBeginInvokeOnUI(() => base.RaisePropertyChanged(propertyName));
		}

		public override void RaisePropertyChanged<T>(string propertyName, T oldValue, T newValue, bool broadcast)
		{
			DispatcherHelper.CheckBeginInvokeOnUI(() => base.RaisePropertyChanged(propertyName, oldValue, newValue, broadcast));
		}

		public override void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression, T oldValue, T newValue, bool broadcast)
		{
			DispatcherHelper.CheckBeginInvokeOnUI(() => base.RaisePropertyChanged(propertyExpression, oldValue, newValue, broadcast));
		}
	}
}
