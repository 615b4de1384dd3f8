using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using Awesomium.Core;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.CoreLibrary.OAuth;
using Dorleren.Cartography.MapUpdate.CoreLibrary.Sync;
using Dorleren.Cartography.MapUpdate.Client.Core.Device;
using Dorleren.Cartography.MapUpdate.Client.Core.Modal;
using Dorleren.Cartography.MapUpdate.Client.Core.Mvvm;
using Dorleren.Cartography.MapUpdate.Client.Core.Repositories;
using Dorleren.Cartography.MapUpdate.Client.renu.Classes;
using Dorleren.Cartography.MapUpdate.Client.renu.Sync;
using Dorleren.Cartography.MapUpdate.Client.renu.ViewModels.Modals;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Dorleren.Cartography.MapUpdate.GLib;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;
using System.Threading.Tasks;

using Dorleren.Cartography.MapUpdate.Client.renu.Views;
using Dorleren.Cartography.MapUpdate.Client.renu.Properties;

namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels
{
    /// <summary>
    /// The SSO widget view-model.
    /// </summary>
    public class SSOWidgetViewModel : NotifyOnUIThreadViewModelBase
    {
        #region Private Members

        /// <summary>
        /// The Express device repository.
        /// </summary>
        private readonly IDeviceRepository m_deviceRepo;

        /// <summary>
        /// The modal service.
        /// </summary>
        private readonly IModalService m_modalService;

        /// <summary>
        /// The device being registered; its UnitID filters registration callbacks and is sent with
        /// every OAuth and registration call.
        /// </summary>
        private readonly IClientDeviceInfo m_device;

        /// <summary>
        /// When false, a successful registration also requests the social profile; when true, it
        /// may send the timezone instead.
        /// </summary>
        private readonly bool m_isAddingDevice;

        /// <summary>
        /// True only when SSOUrl exactly matches the create-account widget URL; it selects the
        /// larger window size.
        /// </summary>
        private readonly bool m_isCreatingAcount;

        /// <summary>
        /// Service ticket result for the customer login process.
        /// </summary>
        private string m_serviceTicket;

        /// <summary>
        /// Service URL result for the customer login process.
        /// </summary>
        private string m_serviceUrl;

        /// <summary>
        /// Register new device was successful
        /// </summary>
        private bool m_wasRegistrationSuccessful;

        /// <summary>
        /// The height of the screen.
        /// </summary>
        private double m_height;

        /// <summary>
        /// The width of the screen.
        /// </summary>
        private double m_width;

        /// <summary>
        /// Indicates whether or not an error should be displayed.
        /// </summary>
        private bool m_isErrorDisplayed;

        /// <summary>
        /// A debugging error message to display.
        /// </summary>
        private string m_debugErrorMessage;

        /// <summary>
        /// X is the width and Y is the height, in device-independent units.
        /// </summary>
        private readonly static Vector LoginWindowSize = new Vector(420, 525);
        private readonly static Vector CreateAccountWindowSize = new Vector(835, 640);
        /// <summary>
        /// Remembers the last ticket handed to the token exchange, so a repeated navigation to the
        /// same URL does not exchange it twice. ResetWidget clears it.
        /// </summary>
        string m_previousServiceTicket = string.Empty;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the close command.
        /// </summary>
        public RelayCommand CloseCommand { get; private set; }

        /// <summary>
        /// Gets the SSO URL.
        /// </summary>
        public string SSOUrl { get; private set; }

        /// <summary>
        /// Gets or sets the height of the screen.
        /// </summary>
        public double Height
        {
            get { return m_height; }
            set
            {
                m_height = value;
                this.RaisePropertyChanged(() => Height);
            }
        }

        /// <summary>
        /// Gets or sets the width of the screen.
        /// </summary>
        public double Width
        {
            get { return m_width; }
            set
            {
                m_width = value;
                this.RaisePropertyChanged(() => Width);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether an error should be displayed.
        /// </summary>
        public bool IsErrorDisplayed
        {
            get { return m_isErrorDisplayed; }
            set
            {
                m_isErrorDisplayed = value;
                this.RaisePropertyChanged(() => IsErrorDisplayed);
            }
        }

        /// <summary>
        /// Gets or sets the debug error message.
        /// </summary>
        public string DebugErrorMessage
        {
            get { return m_debugErrorMessage; }
            set
            {
                m_debugErrorMessage = value;
                this.RaisePropertyChanged(() => DebugErrorMessage);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this is a debug or nightly build
        /// </summary>
        public bool IsDebugOrNightly
        {
            get
            {
                // Always false, so the debug error message is treated as a non-debug build.
                return false;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the SSOWidgetViewModel class.
        /// </summary>
        public SSOWidgetViewModel(IDeviceRepository deviceRepo, IModalService modalService,
            IClientDeviceInfo device, string url = "", bool isAddingDevice = false)
        {
            GLog.Info("Customer Login loaded");
            GAssert.ArgumentIsNotNull(() => deviceRepo, "deviceRepo");
            GAssert.ArgumentIsNotNull(() => modalService, "modalService");
            GAssert.ArgumentIsNotNull(() => device, "device");

            this.m_deviceRepo = deviceRepo;
            this.m_modalService = modalService;
            this.m_device = device;
            this.m_isAddingDevice = isAddingDevice;

            // If there is a url on sso widget parameter use it instead the new address "signin"
            SSOUrl = string.IsNullOrWhiteSpace(url) ? ExpressConstants.SSOLoginWidgetUrl(false) : url;
            CloseCommand = new RelayCommand(Close);
            // This is an exact, case-sensitive string comparison. A custom url that differs in any
            // character gets the login size.
            m_isCreatingAcount = SSOUrl.Equals(ExpressConstants.SSOCreateAccountWidgetUrl);
            // For example, the login widget is 420 by 525 and the create-account widget is 835 by
            // 640.
            Width = !m_isCreatingAcount ? LoginWindowSize.X : CreateAccountWindowSize.X;
            Height = !m_isCreatingAcount ? LoginWindowSize.Y : CreateAccountWindowSize.Y;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Inspect each frame loaded in the browser looking for the service and ticket URLs.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        public void OnLoadingFrame(object sender, LoadingFrameEventArgs e)
        {
            // Trigger SSO completion upon navigation to navigatingUrl
            OnNavigating(e.Url);
        }

        /// <summary>
        /// Address changes go through the same parser as frame loads. The duplicate-ticket check
        /// stops the two events from starting two exchanges for one URL.
        /// </summary>
        public void OnAddressChanged(object sender, UrlEventArgs e)
        {            
            OnNavigating(e.Url);
        }

        /// <summary>
        /// url must not be null. Service and ticket values persist across calls, so they can come
        /// from different navigations.
        /// </summary>
        public void OnNavigating(Uri url)
        {
            // Inspect the URL query of the response to find the service URL and ticket.           
            var urlQuery = url.Query.Trim();

            // It's possible that no query string was in the URL.
            if (string.IsNullOrEmpty(urlQuery))
            {
                return;
            }

            // Drops the leading '?' and splits into pairs. For example, "?service=a&ticket=b"
            // gives "service=a" and "ticket=b".
            var urlParams = urlQuery.Substring(1, urlQuery.Length - 1).Split('&');

            foreach (var item in urlParams)
            {
                var itemParts = item.Split(new [] {'='}, 2);

                // Items without '=' are ignored.
                if (itemParts.Length < 2)
                {
                    continue;
                }

                // tests show that there are cases where the ticket value has "=" in it.
                // In those cases, ignoring it results in a bad URL for OAuth.
                var propName = itemParts[0];
                var propValue = itemParts[1];

                // Values are used as they appear, without URL decoding. Other parameters are
                // ignored, and a later duplicate key overwrites an earlier one.
                switch (propName)
                {
                    case "service":
                        m_serviceUrl = propValue;
                        break;
                    case "ticket":
                        m_serviceTicket = propValue;
                        break;
                }
            }
            // Nothing starts until both values are present and the ticket differs from the last
            // one processed.
            if (string.IsNullOrEmpty(m_serviceUrl) || string.IsNullOrEmpty(m_serviceTicket)|| m_serviceTicket.Equals(m_previousServiceTicket))
            {
                return;
            }
            // This is set before the task starts, so a second event carrying the same ticket
            // returns early.
            m_previousServiceTicket = m_serviceTicket;

            // Runs the token exchange off the calling thread. A throw from GetOAuthToken or
            // SetOAuthData faults the task.
            Task.Factory.StartNew(() =>
            {
                // Retrieve an OAuth1 access token from core.
                var oauth = CoreService.Instance.GetOAuthToken(m_serviceUrl, m_serviceTicket);
                
                // If the token or secret are empty...
                if (oauth == null || string.IsNullOrWhiteSpace(oauth.Token) || string.IsNullOrWhiteSpace(oauth.TokenSecret))
                {
                    GLog.Warning("OAuth Failed: token or secret was empty");

                    // Remove current SSO ticket and service url
                    ResetWidget();

                    // False makes the continuation skip registration. The widget has already been
                    // reset for a new sign-in.
                    return false;
                }

                // Upload auth token to service.
                    CoreService.Instance.SetOAuthData(m_device.UnitID, oauth);

                return true;
            })
            .ContinueWith((task) =>
            {
                // ResetWidget clears IsErrorDisplayed, so the error flags must be set after it, as
                // they are here.
                if (task.IsFaulted)
                {
                    GLog.Error("Failed to set OAuth data in CoreService");
                    GLog.Error(task.Exception);

                    this.m_wasRegistrationSuccessful = false;
                    
                    ResetWidget();

                    IsErrorDisplayed = true;
                    // task.Exception is the AggregateException wrapper, so this is its message
                    // rather than the inner exception's.
                    DebugErrorMessage = task.Exception != null ? task.Exception.Message :  string.Empty;
                    return;
                }
                if (task.Result)
                {
                    try
                    {
                        // Subscribes before starting registration so the completion is not missed.
                        // The handler unsubscribes itself once its own unit reports.
                        CoreService.Instance.RegisterDeviceFinished += OnRegisterDeviceFinished;
                    
                        //Registration mode selection
                        CoreService.Instance.BeginRegisterDeviceWithConnect(m_device.UnitID, RegistrationOverrideOptions.None);
                    }
                    catch (Exception ex)
                    {
                        GLog.Error("Connect registration failed");
                        GLog.Error(ex);
                    }

                }
                return;
            });
        }

        /// <summary>
        /// Shared completion handler for the first registration and for every override retry. It
        /// receives events for all units.
        /// </summary>
        void OnRegisterDeviceFinished(long unitId,CoreSyncDeviceRegistrationDto result, CoreException error)
        {
            //Not our device, moving on
            if (unitId != m_device.UnitID)
                return;

            // Unsubscribes before branching, because the override dialogs subscribe again for
            // their retry. Without this, handlers would stack.
            CoreService.Instance.RegisterDeviceFinished -= OnRegisterDeviceFinished;

            // Registration succeeded
            if (error == null && result != null && result.ErrorType != ExpressConstants.ConnectRetiredError)
            {
                FinalizeSSOWidget(result);
                return;
            }

            // In these branches, error may be null.
            if (result != null && result.ErrorType == ExpressConstants.ConnectMultipleDevicesError)
            {
                SelectActiveConnectDevice(error, result);
            }
            else if (result != null && result.ErrorType == ExpressConstants.ConnectAccountConflictError)
            {
                DisplayFactoryResetModal(error);
            }
            else if (result != null && result.ErrorType == ExpressConstants.ConnectRetiredError)
            {
                SetDeviceToActive(result);
            }
            else// All other error cases
            {
                GLog.Error("Device Registration Failed.");
                GLog.Error(error);

                m_wasRegistrationSuccessful = false;
                IsErrorDisplayed = true;
                DebugErrorMessage = error == null ? "Device Registration Failed" :error.Message;
            }
        }


        /// <summary>
        /// Closes the SSO widget.
        /// </summary>
        private void Close()
        {
            // A user-initiated close always reports failure and passes an empty consumer DTO.
            m_wasRegistrationSuccessful = false;

            Close(new CoreWifiOAuthConsumerDto());
        }

        private void Close(CoreWifiOAuthConsumerDto wifiOAuth)
        {
            // The result is captured before ResetWidget runs. The success flag is not touched by
            // the reset.
            var result = new SSOLoginResult(m_wasRegistrationSuccessful, m_device, wifiOAuth);

            this.ResetWidget();
            // Close can be reached from a registration callback, so navigation is marshalled to
            // the UI thread.
            DispatcherHelper.CheckBeginInvokeOnUI(() =>this.m_modalService.GoBackward(result));
        }

        /// <summary>
        /// Resets the widget after completion.
        /// </summary>
        private void ResetWidget()
        {
            // Clearing the previous ticket as well lets the same ticket be processed again after a
            // reset.
            m_serviceTicket = string.Empty;
            m_serviceUrl = string.Empty;
            m_previousServiceTicket = string.Empty;
            // Notifies recipients registered for the "RefreshSSOWidgetToken" token.
            Messenger.Default.Send(string.Empty, "RefreshSSOWidgetToken");
            
            IsErrorDisplayed = false;
        }

        /// <summary>
        /// Shows the device-selection dialog, or an error dialog when the server offers no
        /// overrides. In either case the widget stays open.
        /// </summary>
        private void SelectActiveConnectDevice(CoreException error, CoreSyncDeviceRegistrationDto result)
        {
            GLog.Error("Device Registration Failed - A wellness device is already registered with Connect.");
            GLog.Error(string.Format("Available Overrides: {0}", result.Overrides));
            GLog.Error(error);

            //Display our selection modal
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                // With no overrides there is nothing to choose. The error dialog resets the widget
                // so the user can sign in again.
                if (result.Overrides.Length == 0)
                {
                    GLog.Warning("No overrides available for registration");

                    var errorModel = new GenericOkViewModel(m_modalService,
                            Resources.Error,
                            Resources.OkButton,
                            Resources.ErrorSyncing);

                    this.m_modalService.NavigateTo<bool>(errorModel, (isOkay) =>
                    {
                        m_wasRegistrationSuccessful = false;
                        ResetWidget();
                    });
                    return;
                }

                DisplayWellnessSelectionModal(
                    result
                    );
            });
        }

        /// <summary>
        /// Runs on the UI thread. The chosen override option starts a new registration.
        /// </summary>
        private void DisplayWellnessSelectionModal(CoreSyncDeviceRegistrationDto result)
        {
            var model = new WellnessDeviceSelectionViewModel(m_modalService, m_deviceRepo,
                result.Overrides,
                m_device,
                result.CurrentTrackerId,
                result.CurrentTrackerName);

            //On win, after the user made their choice
            m_modalService.NavigateTo<RegistrationOverrideOptions>(model, (overrideResult) =>
            {
                // None means the user made no choice. Any other option re-registers with that
                // override, so the handler must be subscribed again.
                if (overrideResult != RegistrationOverrideOptions.None)
                {
                    try //Trigger an expire & re-register
                    {
                        CoreService.Instance.RegisterDeviceFinished += OnRegisterDeviceFinished;
                        CoreService.Instance.BeginRegisterDeviceWithConnect(
                            m_device.UnitID,
                            overrideResult);
                    }
                    catch (Exception ex)
                    {
                        GLog.Error("Connect registration failed");
                        GLog.Error(ex);
                        m_wasRegistrationSuccessful = false;
                        DebugErrorMessage = ex.Message;
                        IsErrorDisplayed = true;
                    }
                }
                // Should not close window if they made no choice; default to just in cancel case
                else
                {
                    // This needs to go here because the close method is on the UI thread and the widget needs to get
                    // cleared otherwise it continues to display a message box for the ticket being expired
                    m_wasRegistrationSuccessful = false;
                    this.ResetWidget();
                }

            });
        }

        /// <summary>
        /// Asks whether to take over a device registered to another account. Confirming
        /// re-registers with the AddAsActive override.
        /// </summary>
        private void DisplayFactoryResetModal(CoreException error)
        {
            GLog.Error("Device Registration Failed - wellness device registered to another account.");
            GLog.Error(error);

            var modal = new WellnessFactoryResetViewModel (m_modalService, m_device);

            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                m_modalService.NavigateTo<bool>(modal, (shouldOverride) =>
                {
                    if (shouldOverride)
                    {
                        try
                        {
                            CoreService.Instance.RegisterDeviceFinished += OnRegisterDeviceFinished;

                            CoreService.Instance.BeginRegisterDeviceWithConnect(
                                m_device.UnitID,
                                RegistrationOverrideOptions.AddAsActive);
                        }
                        catch (Exception ex)
                        {
                            GLog.Error("Connect registration failed");
                            GLog.Error(ex);
                        }
                    }
                    // Should not close window if they made no choice; defualt to just in cancel case
                    else
                    {
                        // This needs to go here because the close method is on the UI thread and the widget needs to get
                        // cleared otherwise it continues to display a message box for the ticket being expired
                        m_wasRegistrationSuccessful = false;
                        this.ResetWidget();
                    }
                });
            });
        }

        /// <summary>
        /// Profile retrieval does not affect the widget result; a failure is only logged.
        /// </summary>
        void OnSocialProfileRetrievalFinished(long unitId, CoreSocialProfileDto result, CoreException error)
        {
            CoreService.Instance.SocialProfileRetrievalFinished -= OnSocialProfileRetrievalFinished;

            //Failed to retrieved our social profile
            if (error != null)
            {
                GLog.Warning("Failed to retrieve social profile for device: {0}", unitId);
                GLog.Warning(error);
            }
        }

        /// <summary>
        /// Marks success and closes with the consumer DTO from the result. The optional follow-up
        /// calls cannot stop the close, because their exceptions are caught.
        /// </summary>
        private void FinalizeSSOWidget(CoreSyncDeviceRegistrationDto result)
        {
            GLog.Log("Device Registration Successful!");
            m_wasRegistrationSuccessful = true;
            // The social profile is requested only when not adding a device. The timezone is sent
            // only when adding a device through the create-account URL.
            if(!m_isAddingDevice)
            {
                try
                {
                    CoreService.Instance.SocialProfileRetrievalFinished += OnSocialProfileRetrievalFinished;
                    CoreService.Instance.BeginRetrievingSocialProfileFromServer(m_device.UnitID);
                }
                catch (Exception ex)
                {
                    GLog.Error("Social profile retrieval failed");
                    GLog.Error(ex);
                }
            }
            else if (m_isCreatingAcount)
            {
                try
                {
                    // Setting the timezone on Connect succeeding or failing is not vital to setting up the device.
                    CoreService.Instance.SendTimezoneToConnect(m_device.UnitID);
                }
                catch (Exception ex)
                {
                    GLog.Error("Sending timezone to Connect failed");
                    GLog.Error(ex);
                }
            }

            this.Close(result.WifiOAuthConsumerDto);
        }

        /// <summary>
        /// A retired device is reactivated silently and then finalized as a success. If
        /// reactivation fails or throws, an error is shown and the widget stays open.
        /// </summary>
        private void SetDeviceToActive(CoreSyncDeviceRegistrationDto result)
        {
            GLog.Error("Device Registration Failed - wellness device is set to retired.");

            // Displaying a popup might disrupt what the device is taught.  So, just set the status to active.
            bool isReactivated = false;
            try
            {
                // state = false sets the individual unit to active, it does not effect the other device variants
                isReactivated = CoreService.Instance.SetDeviceRetiredStatusOnConnect(false, m_device.UnitID);
            }
            catch (Exception ex)
            {
                GLog.Error("Failed to set the device as active on Connect:");
                GLog.Error(ex);
            }

            // Stays false if the call threw, so an exception is treated the same as a refused
            // reactivation.
            if (isReactivated)
            {
                FinalizeSSOWidget(result);
            }
            else
            {
                GLog.Error("Failed to set the device as active on Connect.");
                m_wasRegistrationSuccessful = false;
                IsErrorDisplayed = true;
            }
        }

        #endregion
    }
}
