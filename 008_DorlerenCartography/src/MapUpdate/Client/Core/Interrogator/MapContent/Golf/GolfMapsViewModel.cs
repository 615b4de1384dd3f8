/*
 * Presents the available golf map updates as a checklist sorted largest first, lets the user view,
 * zoom and pick at most two of them, and passes the choice on to the operation queue. Each list
 * item wraps one UpdateModel. The check command recomputes which items may still be checked and
 * refreshes whether Continue is enabled. Continue reports the checked and unchecked models unless
 * the device operation has already failed, then leaves the modal page. Cancel instead broadcasts a
 * menu-change message.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Dorleren.Cartography.MapUpdate.Client.Core.Modal;
using Dorleren.Cartography.MapUpdate.Client.Core.Models;
using Dorleren.Cartography.MapUpdate.Client.Core.Mvvm;
using Dorleren.Cartography.MapUpdate.Client.Core.Operation;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;

namespace Dorleren.Cartography.MapUpdate.Client.Core.Interrogator.MapContent.Golf
{
    public partial class GolfMapsViewModel : NotifyOnUIThreadViewModelBase
	{
		private readonly IModalService m_modalService;
		private readonly IOperationQueue m_operationQueue;
		private readonly IDeviceOpProgress m_opProgress;
		private readonly List<UpdateModel> m_availableMaps;

		private GolfRegionListItem m_zoomedItem;

		#region Mutators

		public List<GolfRegionListItem> MapsList { get; private set; }

		public GolfRegionListItem ZoomedItem
		{
			get { return m_zoomedItem; }
			set
			{
				m_zoomedItem = value;
				RaisePropertyChanged(() => ZoomedItem);
			}
		}

		public RelayCommand<GolfRegionListItem> MapCheckedCommand { get; private set; }

		public RelayCommand<GolfRegionListItem> ViewCourseListCommand { get; private set; }

		public RelayCommand<GolfRegionListItem> ZoomCommand { get; private set; }

		public RelayCommand UnZoomCommand { get; private set; }

		public RelayCommand ContinueCommand { get; private set; }

		public RelayCommand CancelCommand { get; private set; }

		#endregion

		public GolfMapsViewModel(
			IModalService modalService,
			IOperationQueue operationQueue,
			IDeviceOpProgress opProgress,
			List<UpdateModel> availableMaps)
		{
			GAssert.ArgumentIsNotNull(() => modalService, "modalService");
			GAssert.ArgumentIsNotNull(() => operationQueue, "operationQueue");
			GAssert.ArgumentIsNotNull(() => opProgress, "opProgress");
			GAssert.ArgumentIsNotNull(() => availableMaps, "availableMaps");

			m_modalService = modalService;
			m_operationQueue = operationQueue;
			m_opProgress = opProgress;
			m_availableMaps = availableMaps;

			// Items sort by total install size in KB, largest first: models of 300, 1200 and 50 KB
			// list as 1200, 300, 50.
			MapsList = m_availableMaps
				.Select(x => new GolfRegionListItem(x))
				.OrderByDescending(x => x.Size)
				.ToList();

			ZoomedItem = null;

			MapCheckedCommand = new RelayCommand<GolfRegionListItem>(MapSelectionChanged);
			ViewCourseListCommand = new RelayCommand<GolfRegionListItem>(ViewCourseList);
			// keepTargetAlive makes the command hold its lambda strongly; without it MVVM Light
			// keeps only a weak reference, which a closure-only target can lose to garbage
			// collection.
			ZoomCommand = new RelayCommand<GolfRegionListItem>((item) => ZoomedItem = item, keepTargetAlive: true);
			UnZoomCommand = new RelayCommand(() => ZoomedItem = null, keepTargetAlive: true);
			ContinueCommand = new RelayCommand(Continue, ContinueCommandCanExecute);
			CancelCommand = new RelayCommand(Cancel);
		}

		#region Command Implementations

		private bool ContinueCommandCanExecute()
		{
			return MapsList.Any(x => x.IsChecked);
		}

		private void MapSelectionChanged(GolfRegionListItem listItem)
		{
			// Caps the selection at two. With two items checked, every unchecked item gets
			// CanCheck false, while checked ones stay true so they can be cleared. With zero or
			// one checked, all items can be checked.
			int numChecked = MapsList.Count(x => x.IsChecked);
			foreach (var item in MapsList)
				item.CanCheck = numChecked < 2 || item.IsChecked;

			// Continue is enabled only while at least one item is checked, so its state is
			// re-evaluated after each toggle.
			ContinueCommand.RaiseCanExecuteChanged();
		}

		private void ViewCourseList(GolfRegionListItem listItem)
		{
			string url = listItem.InfoUrl;

			try
			{
				Process.Start(url);
				return;
			}
			catch (Exception ex)
			{
				GLog.Warning("Error opening url: {0}", url);
				GLog.Warning(ex);

				// A failed start of the URL is retried once through a named executable; if that
				// fails too, both errors are only logged and nothing reaches the user.
				try
				{
					Process.Start("iexplore.exe", url);
					return;
				}
				catch (Exception ex2)
				{
					GLog.Warning("Error opening url using Internet Explorer");
					GLog.Warning(ex2);
				}
			}
		}

		public void Continue()
		{
			// After a failed device operation the choice is not reported, but the page is still
			// closed.
			if (m_opProgress.Phase != OperationPhase.Failed)
			{
				var checkedUpdates = new List<UpdateModel>();
				var uncheckedUpdates = new List<UpdateModel>();

				foreach (var item in this.MapsList)
				{
					var list = item.IsChecked ? checkedUpdates : uncheckedUpdates;
					list.Add(item.Model);
				}

				m_operationQueue.OnGolfMapsChoiceResult(checkedUpdates, uncheckedUpdates, false);
			}

			m_modalService.GoBackward(true);
		}

		public void Cancel()
		{
			Messenger.Default.Send<string>(string.Empty, "InterrogatorMenuChangeToken");
		}

		#endregion
	}
}
