/*
 * Walks the user through a list of apps, or a list of updates, one item at a time, showing each
 * item's name and its permissions as localized strings, and collects the items the user allows.
 * The constructor chosen fixes the mode: it wires Allow and Don't allow to the app or the update
 * handlers and creates only that mode's result list, leaving the other null. CurrentIndex is
 * 1-based and every lookup subtracts one. Answering the last item closes the dialog through the
 * modal service with the allowed list, which may be empty; any earlier answer advances to the next
 * item.
 */
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.Client.Core.Modal;
using Dorleren.Cartography.MapUpdate.Client.Core.Mvvm;
using Dorleren.Cartography.MapUpdate.Client.renu.Models;
using GalaSoft.MvvmLight.Command;
using Dorleren.Cartography.MapUpdate.GLib.Testing;
using System.Collections.Generic;
using Dorleren.Cartography.MapUpdate.Client.renu.Properties;
using Dorleren.Cartography.MapUpdate.Client.Core.Models;
using CoreAppsUpdateDto = Dorleren.Cartography.MapUpdate.CoreLibrary.CoreAppsUpdateDto;

namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels.Modals
{
    public class PermissionsViewModel : NotifyOnUIThreadViewModelBase
    {
        #region Private Members

        /// <summary>
        /// Required; both constructors check it for null before storing it.
        /// </summary>
        private readonly IModalService m_modalService;
        private List<string> m_permissions;
        /// <summary>
        /// Collects allowed apps in the order they were answered; this list itself, not a copy, is
        /// passed to GoBackward.
        /// </summary>
        private readonly List<AppItemModel> m_allowedApps;
        private readonly List<UpdateModel> m_allowedUpdates;

        private string m_appName;
        /// <summary>
        /// 1-based position of the item on screen, from 1 up to m_totalItems.
        /// </summary>
        private int m_currentItem;
        private int m_totalItems;
        private bool m_nrIsVisible;

        #endregion

        #region Public Properties

        public string AppName
        {
            get { return m_appName; }
            private set
            {
                m_appName = value;
                RaisePropertyChanged(() => AppName);
            }
        }

        /// <summary>
        /// Setting this from outside only raises a change notification; the shown item is refreshed
        /// only by the command handlers.
        /// </summary>
        public int CurrentIndex
        {
            get { return m_currentItem; }
            set
            {
                m_currentItem = value;
                RaisePropertyChanged(() => CurrentIndex);
            }
        }

        public int TotalItems
        {
            get { return m_totalItems; }
            set
            {
                m_totalItems = value;
                RaisePropertyChanged(() => TotalItems);
            }
        }

        public bool NrIsVisible
        {
            set
            {
                m_nrIsVisible = value;
                RaisePropertyChanged(() => NrIsVisible);
            }
            get { return m_nrIsVisible; }
        }

        public List<string> Permissions
        {
            get { return m_permissions; }
            set
            {
                m_permissions = value;
                RaisePropertyChanged(() => Permissions);
            }
        }

        public List<AppItemModel> Apps { get; set; }
        public List<UpdateModel> Updates { get; set; }
        public RelayCommand DontAllowCommand { get; private set; }
        public RelayCommand AllowCommand { get; private set; }

        #endregion

        #region Constructor

        /// <summary>
        /// apps must be non-null and hold at least one item: apps.Count and Apps[0] are read here,
        /// so null throws and an empty list is out of range.
        /// </summary>
        public PermissionsViewModel(IModalService modalService, List<AppItemModel> apps)
        {
            GAssert.ArgumentIsNotNull(() => modalService);
            m_modalService = modalService;
            DontAllowCommand = new RelayCommand(DontAllowPressed);
            AllowCommand = new RelayCommand(AllowPressed);
            m_allowedApps = new List<AppItemModel>();
            CurrentIndex = 1;
            Apps = apps;
            TotalItems = apps.Count;
            // True only when there is more than one item, e.g. 3 items gives true, 1 gives false.
            NrIsVisible = TotalItems > 1;
            ShowItemAtIndex(CurrentIndex - 1);
        }

        public PermissionsViewModel(IModalService modalService, List<UpdateModel> updates)
        {
            GAssert.ArgumentIsNotNull(() => modalService);
            m_modalService = modalService;
            DontAllowCommand = new RelayCommand(DontAllowUpdatePressed);
            AllowCommand = new RelayCommand(AllowUpdatePressed);
            m_allowedUpdates = new List<UpdateModel>();
            CurrentIndex = 1;
            Updates = updates;
            TotalItems = updates.Count;
            NrIsVisible = TotalItems > 1;
            ShowUpdateItemAtIndex(CurrentIndex - 1);
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Maps each Permission of the app at the 0-based index to its resource string, keeping the
        /// app's order; values not among the six cases are skipped. A new list is assigned so the
        /// Permissions binding gets a change notification.
        /// </summary>
        private void ShowItemAtIndex(int index)
        {
            List<string> permissions = new List<string>();
            foreach (Permission p in Apps[index].Permissions)
            {
                switch (p)
                {
                    case Permission.Positioning:
                        permissions.Add(Resources.PermissionPositioning);
                        break;

                    case Permission.Steps:
                        permissions.Add(Resources.PermissionSteps);
                        break;

                    case Permission.Sensor:
                        permissions.Add(Resources.PermissionSensor);
                        break;

                    case Permission.Fit:
                        permissions.Add(Resources.PermissionFit);
                        break;

                    case Permission.Communications:
                        permissions.Add(Resources.PermissionCommunications);
                        break;

                    case Permission.UserProfile:
                        permissions.Add(Resources.PermissionUserProfile);
                        break;
                }
            }

            Permissions = permissions;
            AppName = Apps[index].Name;
        }

        private void ShowUpdateItemAtIndex(int index)
        {
            List<string> permissions = new List<string>();
            // The update's Dto must be a CoreAppsUpdateDto; any other type makes this cast throw.
            foreach (Permission p in ((CoreAppsUpdateDto)Updates[index].Dto).Permissions)
            {
                switch (p)
                {
                    case Permission.Communications:
                        permissions.Add(Resources.PermissionCommunications);
                        break;

                    case Permission.Steps:
                        permissions.Add(Resources.PermissionSteps);
                        break;

                    case Permission.Sensor:
                        permissions.Add(Resources.PermissionSensor);
                        break;

                    case Permission.Fit:
                        permissions.Add(Resources.PermissionFit);
                        break;

                    case Permission.Positioning:
                        permissions.Add(Resources.PermissionPositioning);
                        break;

                    case Permission.UserProfile:
                        permissions.Add(Resources.PermissionUserProfile);
                        break;
                }
            }

            Permissions = permissions;
            AppName = ((CoreAppsUpdateDto)Updates[index].Dto).DisplayName;
        }

        /// <summary>
        /// Skips the current item without recording it; on the last item it closes with whatever
        /// was allowed so far.
        /// </summary>
        private void DontAllowPressed()
        {
            if (CurrentIndex == TotalItems)
            {
                m_modalService.GoBackward(m_allowedApps);
                return;
            }

            CurrentIndex++;
            ShowItemAtIndex(CurrentIndex - 1);
        }

        private void AllowPressed()
        {
            // Added before the end check so the last item, if allowed, is in the returned list.
            // Example with 3 apps: Allow at 1 adds Apps[0] and moves to 2, Don't allow moves to 3,
            // Allow adds Apps[2] and, since 3 equals TotalItems, closes with Apps[0] and Apps[2].
            m_allowedApps.Add(Apps[CurrentIndex - 1]);

            if (CurrentIndex == TotalItems)
            {
                m_modalService.GoBackward(m_allowedApps);
                return;
            }

            CurrentIndex++;
            ShowItemAtIndex(CurrentIndex - 1);
        }

        /// <summary>
        /// Same flow as DontAllowPressed, but over Updates and closing with m_allowedUpdates.
        /// </summary>
        private void DontAllowUpdatePressed()
        {
            if (CurrentIndex == TotalItems)
            {
                m_modalService.GoBackward(m_allowedUpdates);
                return;
            }

            CurrentIndex++;
            ShowUpdateItemAtIndex(CurrentIndex - 1);
        }

        /// <summary>
        /// Same flow as AllowPressed, for the update list.
        /// </summary>
        private void AllowUpdatePressed()
        {
            m_allowedUpdates.Add(Updates[CurrentIndex - 1]);

            if (CurrentIndex == TotalItems)
            {
                m_modalService.GoBackward(m_allowedUpdates);
                return;
            }

            CurrentIndex++;
            ShowUpdateItemAtIndex(CurrentIndex - 1);
        }

        #endregion
    }
}
