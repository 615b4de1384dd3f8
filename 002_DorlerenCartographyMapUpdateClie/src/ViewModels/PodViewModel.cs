/*
 * Base class for pods that expand and collapse. It tracks IsExpanded and raises the CollapsePods
 * and ExpandPods events. The state changes only when someone is listening for the matching event.
 */
using System;
using Dorleren.Cartography.MapUpdate.Client.Core.Mvvm;
using GalaSoft.MvvmLight.Threading;

namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels
{
    /// <summary>
    /// A base class for Pod showing data related to a service
    /// </summary>
    public abstract class PodViewModel : ScreenViewModel
    {
     #region Presentation

        private bool m_isExpanded;

        public bool IsExpanded
        {
            get { return m_isExpanded; }
            set
            {
                // Notifies on every assignment, even when the value does not change.
                m_isExpanded=value;
                RaisePropertyChanged(() => IsExpanded);
            }
        }

     #endregion

     #region Events

        public event EventHandler CollapsePods;

    	public void OnCollapsePods()
    	{
    		var handler = CollapsePods;
    		if (handler != null)
    		{
    			// The flag is cleared right away. The event is raised directly when already on the
    			// UI thread and queued to it otherwise.
    			IsExpanded = false;
    			DispatcherHelper.CheckBeginInvokeOnUI(() => handler(this, EventArgs.Empty));
    		}
    	}

        public event EventHandler ExpandPods;

		public void OnExpandPods()
    	{
    		// Does nothing if the pod is already expanded or has no listener. Unlike collapse, the
    		// event is raised synchronously on the caller's thread.
    		if (!IsExpanded)
    		{
    			var handler = ExpandPods;
    			if (handler != null)
    			{
    				IsExpanded = true;
    				handler(this, EventArgs.Empty);
    			}
    		}
        }

     #endregion

    }
}
