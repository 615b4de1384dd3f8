/*
 * Collects an email address and a marketing opt-in to register a contact for a device, or
 * postpones registration. The constructor loads the last email and opt-in from settings and picks
 * intro text from the device's registration state. RegisterDevice checks the email against a
 * regular expression and saves both values to settings. It then registers or postpones through
 * RegisterContactForDevice, and closing the dialog always postpones. Both paths log core-service
 * errors and then leave through the modal service.
 */
using System;
using System.Text.RegularExpressions;
using Dorleren.Cartography.MapUpdate.Client.Core.Device;
using Dorleren.Cartography.MapUpdate.Client.Core.Modal;
using Dorleren.Cartography.MapUpdate.Client.Core.Mvvm;
using Dorleren.Cartography.MapUpdate.Client.renu.Classes;
using Dorleren.Cartography.MapUpdate.Client.renu.Properties;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;
using GalaSoft.MvvmLight.Command;

// ReSharper disable ExplicitCallerInfoArgument

namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels.NewDevice
{
    public class RegisterDeviceViewModel:NotifyOnUIThreadViewModelBase
    {
        public RelayCommand RegistrationEmailLostFocusCommand { get; private set; }

        public RelayCommand RegisterDeviceCommand { get; private set; }

        public RelayCommand CloseRegisterDeviceCommand { get; private set; }

        public IClientDeviceInfo Device { get; private set; }

        private readonly IModalService m_modalService;
        private readonly Regex m_emailRegex;

        private string m_instructionsText;
        public string InstructionsText
        {
            get { return m_instructionsText; }
            set
            {
                m_instructionsText = value;
                RaisePropertyChanged(() => InstructionsText);
            }
        }

        /// <summary>
        /// Blank input is never flagged, only non-blank text the regex rejects. The email setter
        /// does not notify this property. It is re-read only when RegistrationEmailLostFocus raises
        /// it, so the warning updates when the field loses focus rather than on each keystroke.
        /// </summary>
        public bool IsShowingWarningMessage
        {
            get
            {
                return !string.IsNullOrWhiteSpace(RegistrationEmail) && !m_emailRegex.IsMatch(m_registrationEmail);
            }
        }

        /// <summary>
        /// For non-blank input this is the exact opposite of the warning. Blank input makes both
        /// false.
        /// </summary>
        public bool CanRegister
        {
            get { return !string.IsNullOrWhiteSpace(RegistrationEmail) && m_emailRegex.IsMatch(m_registrationEmail); }
        }

        private bool m_isMarketingInfoAccepted;
        public bool IsMarketingInfoAccepted
        {
            get { return m_isMarketingInfoAccepted; }
            set 
            {
                m_isMarketingInfoAccepted = value;
                RaisePropertyChanged(() => IsMarketingInfoAccepted);
            }
        }

        /// <summary>
        /// Reads the device state on every access with no exception handling, unlike
        /// InstructionsText, which is computed once with a fallback.
        /// </summary>
        public string RegisterMessage
        {
            get
            {
                if (Device.RegistrationState == CoreDeviceRegistrationState.Registered)
                {
                    return Resources.RegistrationIntroAssociated;
                }

                return Resources.RegistrationIntroNotAssociated;
            }
        }

        private string m_registrationEmail;
        public string RegistrationEmail
        {
            get
            {
                return m_registrationEmail;
            }
            set
            {
                m_registrationEmail = value;
                RaisePropertyChanged(() => RegistrationEmail);
                RaisePropertyChanged(() => CanRegister);
            }
        }
        public RegisterDeviceViewModel(IClientDeviceInfo device, IModalService modalService)
        {
            GLog.Info("RegisterDeviceViewModel loading");
            GAssert.ArgumentIsNotNull(() => device);
            GAssert.ArgumentIsNotNull(() => modalService);
            Device = device;
            m_modalService = modalService;
            SetViewModelProperties();

            m_emailRegex = new Regex(ExpressConstants.EmailRegex);
            RegistrationEmailLostFocusCommand = new RelayCommand(RegistrationEmailLostFocus);
            RegisterDeviceCommand = new RelayCommand(RegisterDevice);
            CloseRegisterDeviceCommand = new RelayCommand(OnCloseRegisterDevice);
            GLog.Info("RegisterDeviceViewModel loaded");
        }

        /// <summary>
        /// Raises the warning first so it is current even if the field never lost focus, and stops
        /// while the email is invalid. A null or empty email passes that check and is sent as a
        /// postponement rather than a registration. Settings are saved before the core call, so
        /// they persist even if it throws. Any exception is only logged, and the dialog closes
        /// either way.
        /// </summary>
        public void RegisterDevice()
        {
            RegistrationEmailLostFocus();

            if (IsShowingWarningMessage)
            {
                return;
            }

            GLog.Info("RegisterDeviceViewModel registering device");
            Settings.Default.RegistrationEmail = RegistrationEmail;
            Settings.Default.IsMarketingAccepted = IsMarketingInfoAccepted;
            Settings.Default.Save();

            try
            {
                RegisterContactForDevice(Device.UnitID, RegistrationEmail, string.IsNullOrEmpty(RegistrationEmail), IsMarketingInfoAccepted
                );
            }
            catch (Exception e)
            {
                GLog.Warning("RegisterContactForDevice threw an exception");
                GLog.Warning(string.Format("Exception message: {0}",e.Message));
            }

            m_modalService.GoBackward();
        }

        public void RegistrationEmailLostFocus()
        {
            RaisePropertyChanged(() => IsShowingWarningMessage);
        }

        /// <summary>
        /// Postponing ignores the email and opt-in and needs only the unit ID. Exceptions from
        /// either core call reach the caller.
        /// </summary>
        public void RegisterContactForDevice(long unitId, string email, bool isPostponed, bool isMarketingAccepted)
        {
            if (isPostponed)
            {
                CoreService.Instance.PostponeDeviceRegistration(unitId);
            }
            else
            {
                CoreService.Instance.RegisterContactForDevice(unitId, email, isMarketingAccepted);
            }
        }


        /// <summary>
        /// Called from the constructor, so the stored email and opt-in are already filled in when
        /// the dialog opens.
        /// </summary>
        private void SetViewModelProperties()
        {
            RegistrationEmail = Settings.Default.RegistrationEmail;
            IsMarketingInfoAccepted = Settings.Default.IsMarketingAccepted;

            bool isRegistered;
            try
            {
                isRegistered = Device.RegistrationState == CoreDeviceRegistrationState.Registered;
            }
            catch (Exception exception)
            {
                GLog.Warning("IsContactRegisteredForDevice threw an exception");
                GLog.Warning(string.Format("Exception message: {0}", exception.Message));
                isRegistered = true; //pretend it's registered and don't let the user re-register
            }

            InstructionsText = isRegistered
                ? Resources.RegistrationIntroAssociated
                : Resources.RegistrationIntroNotAssociated;
        }

        /// <summary>
        /// Closing always passes true for postponement, whatever the email holds. Only the three
        /// core exception types are caught and logged; any other exception propagates, and
        /// GoBackward is not reached.
        /// </summary>
        private void OnCloseRegisterDevice()
        {
            try
            {
                RegisterContactForDevice(Device.UnitID, RegistrationEmail, true, IsMarketingInfoAccepted);
            }
            catch (CoreServiceCallFailedException exception)
            {
                GLog.Error("Failed to postpone registration");
                GLog.Error(exception);
            }
            catch (CoreServiceUnavailableException exception)
            {
                GLog.Error("Failed to postpone registration");
                GLog.Error(exception);
            }
            catch (CoreException exception)
            {
                GLog.Error("Failed to postpone registration");
                GLog.Error(exception);
            }

            m_modalService.GoBackward();
        }
    }
}
