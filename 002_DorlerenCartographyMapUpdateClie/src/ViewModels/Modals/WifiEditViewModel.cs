/*
 * Drives the modal for adding or editing a Wi-Fi network, starting from nothing, from a scanned
 * access point or from a stored one. Each access-point constructor chains to the base one, which
 * sets up the modal service, the security type choices, the favorite checkbox state and the cancel
 * command, and then fills the fields from the given access point. OkPressed validates the SSID and
 * the password for the selected security type and shows a WifiErrorViewModel on failure. Otherwise
 * it converts the password to bytes and closes the modal with a (false, StoredAccessPoint) tuple,
 * while Cancel closes it with (true, null). The validators record the error texts, and whether a
 * WEP key is hex, in fields that OkPressed reads afterward.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Dorleren.Cartography.MapUpdate.Client.Core.Modal;
using Dorleren.Cartography.MapUpdate.Client.Core.Mvvm;
using Dorleren.Cartography.MapUpdate.Client.renu.FitnessProto;
using Dorleren.Cartography.MapUpdate.Client.renu.Properties;
using Dorleren.Cartography.MapUpdate.GLib.Testing;
using GalaSoft.MvvmLight.Command;

namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels.Modals
{
    public class WifiEditViewModel : NotifyOnUIThreadViewModelBase
    {
        #region Fields

        private readonly IModalService m_modalService;
        /// <summary>
        /// Set only by the scanned-access-point constructor; when present, OK builds a new stored
        /// entry that takes this scan's MAC address and SSID.
        /// </summary>
        private readonly ScannedAccessPoint m_scannedAccessPoint;

        /// <summary>
        /// Set by the stored-access-point constructor or by OK for a new network; when it comes
        /// from a stored entry, OK updates that same object in place.
        /// </summary>
        private StoredAccessPoint m_storedAccessPoint;
        /// <summary>
        /// The validators fill these two fields when they reject a password, and OkPressed then
        /// shows them in the error modal.
        /// </summary>
        private string m_passwordErrorHeader;
        private string m_passwordErrorBody;
        /// <summary>
        /// Set to true by the WEP validator when the key is read as hex; OkPressed uses it to
        /// choose hex decoding and copies it into password_is_hex.
        /// </summary>
        private bool m_isPasswordHex;

        private string m_ssid;
        private SecurityType m_selectedSecurityType;
        private bool m_hasSecurity;
        private bool m_isPreferredNetwork;

        #endregion Fields

        #region Properties

        public string MAC { get; private set; }

        public List<SecurityType> SecurityTypes { get; private set; }

        public bool IsKnownNetwork { get; private set; }

        public bool IsCheckboxEnabled { get; private set; }

        /// <summary>
        /// Holds only the prefilled text for an existing stored network; OkPressed takes the
        /// entered password as its argument instead.
        /// </summary>
        public string Password { get; private set; }

        public RelayCommand CancelCommand { get; private set; }

        public string PreferredNetworkText { get; private set; }

        public string SSID
        {
            get
            {
                return m_ssid;
            }
            set
            {
                m_ssid = value;
                RaisePropertyChanged(() => SSID);
            }
        }

        /// <summary>
        /// Changing the selection also recomputes HasSecurity, so HasSecurity is false only for
        /// OPEN.
        /// </summary>
        public SecurityType SelectedSecurtiyType
        {
            get
            {
                return m_selectedSecurityType;
            }
            set
            {
                m_selectedSecurityType = value;
                HasSecurity = (m_selectedSecurityType != SecurityType.OPEN);
                RaisePropertyChanged(() => SelectedSecurtiyType);
            }
        }

        public bool HasSecurity
        {
            get
            {
                return m_hasSecurity;
            }
            set
            {
                m_hasSecurity = value;
                RaisePropertyChanged(() => HasSecurity);
            }
        }

        public bool IsPreferredNetwork
        {
            get
            {
                return m_isPreferredNetwork;
            }
            set
            {
                m_isPreferredNetwork = value;
                RaisePropertyChanged(() => IsPreferredNetwork);
            }
        }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// The other two constructors chain to this one, and it runs first, so SecurityTypes and
        /// CancelCommand exist before they set the selected type. Used alone for a new network, it
        /// leaves MAC null and IsKnownNetwork false.
        /// </summary>
        public WifiEditViewModel(
            IModalService modalService,
            bool hasMaxedFavorites,
            int maxPreferred)
        {
            GAssert.ArgumentIsNotNull(() => modalService, "modalService");

            m_modalService = modalService;
            IsCheckboxEnabled = !hasMaxedFavorites;
            // The resource text is a format string that receives the maximum number of preferred
            // networks.
            PreferredNetworkText = string.Format(Resources.WifiPreferredExplanation, maxPreferred);

            SecurityTypes = new List<SecurityType>()
            {
                SecurityType.OPEN,
                SecurityType.WEP,
                SecurityType.WPA,
                SecurityType.WPA2
            };

            CancelCommand = new RelayCommand(Cancel);
        }

        public WifiEditViewModel(
            IModalService modalService,
            ScannedAccessPoint scannedAccessPoint,
            bool hasMaxedFavories,
            int maxPreferred)
            : this(modalService, hasMaxedFavories, maxPreferred)
        {
            GAssert.ArgumentIsNotNull(() => scannedAccessPoint, "scannedAccessPoint");

            m_scannedAccessPoint = scannedAccessPoint;

            SSID = m_scannedAccessPoint.ssid;
            // BitConverter yields uppercase hex pairs joined by dashes, which become colons; for
            // example, bytes 0x0A,0x1B give 0A:1B. A null address shows as empty.
            MAC = (m_scannedAccessPoint.mac_address == null) ? string.Empty : BitConverter.ToString(m_scannedAccessPoint.mac_address).Replace("-", ":");
            SelectedSecurtiyType = m_scannedAccessPoint.security_type;

            IsKnownNetwork = true;
        }

        public WifiEditViewModel(
                    IModalService modalService,
                    StoredAccessPoint storedAccessPoint,
                    bool hasMaxedFavorites,
                    int maxPreferred)
            : this(modalService, hasMaxedFavorites, maxPreferred)
        {
            GAssert.ArgumentIsNotNull(() => storedAccessPoint, "storedAccessPoint");

            m_storedAccessPoint = storedAccessPoint;

            SSID = m_storedAccessPoint.ssid;
            MAC = (m_storedAccessPoint.mac_address == null) ? string.Empty : BitConverter.ToString(m_storedAccessPoint.mac_address).Replace("-", ":");
            SelectedSecurtiyType = m_storedAccessPoint.security_type;
            IsPreferredNetwork = m_storedAccessPoint.favorite;

            // Fill in the password field.
            if (storedAccessPoint.password_is_hex)
            {
                // A hex key is shown as two lowercase hex digits per byte, so bytes 0x12,0xAB give
                // 12ab, and the capacity is twice the byte count.
                var hex = new StringBuilder(m_storedAccessPoint.password.Length * 2);

                foreach (byte b in m_storedAccessPoint.password)
                {
                    hex.AppendFormat("{0:x2}", b);
                }

                Password = hex.ToString();
            }
            else
            {
                // A non-hex password is kept as UTF-8 bytes, so it is decoded back the same way.
                Password = Encoding.UTF8.GetString(m_storedAccessPoint.password);
            }

            IsKnownNetwork = true;
            // Overrides the base setting so that a network that is already a favorite can still be
            // unchecked when the limit is reached; for example, hasMaxedFavorites true with
            // favorite true gives an enabled checkbox.
            IsCheckboxEnabled = !hasMaxedFavorites || IsPreferredNetwork;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// The password comes from the caller rather than the Password property. If the SSID or
        /// password fails, nothing is returned and this modal is not closed; the error modal is
        /// opened instead.
        /// </summary>
        public void OkPressed(string password)
        {
            if (string.IsNullOrWhiteSpace(m_ssid))
            {
                var viewModel = new WifiErrorViewModel(m_modalService, Resources.WifiInvalidSSID, string.Empty);
                m_modalService.NavigateTo(viewModel);
                return;
            }

            if (m_selectedSecurityType == SecurityType.OPEN)
            {
                // Any text typed for an open network is discarded, so the OPEN validator passes
                // here.
                password = string.Empty;
            }

            if (!ValidatePassword(m_selectedSecurityType, password))
            {
                var viewModel = new WifiErrorViewModel(m_modalService, m_passwordErrorHeader, m_passwordErrorBody);
                m_modalService.NavigateTo(viewModel);
                return;
            }

            // if password and WEP, use password_is_hex
            byte[] passwordAsBytes;
            if (m_selectedSecurityType == SecurityType.WEP && !string.IsNullOrWhiteSpace(password))
            {
                // The validator removed the '$' marker only in its own copy, so it is stripped
                // again before conversion; for example, $0a1b2c3d4e becomes 0a1b2c3d4e, which
                // HexStringToBytes turns into 5 bytes.
                if (password[0] == '$')
                {
                    password = password.Substring(1, password.Length - 1);
                }

                // A hex key becomes one byte per digit pair, and any other WEP key is stored as
                // its UTF-8 bytes.
                passwordAsBytes = m_isPasswordHex ? HexStringToBytes(password) : Encoding.UTF8.GetBytes(password);
            }
            else
            {
                passwordAsBytes = Encoding.UTF8.GetBytes(password);
            }

            // With neither access point, the network was typed in by hand, so the result has no
            // MAC address and uses the entered SSID.
            if (m_scannedAccessPoint == null && m_storedAccessPoint == null)
            {
                m_storedAccessPoint = new StoredAccessPoint()
                {
                    favorite = m_isPreferredNetwork,
                    password = passwordAsBytes,
                    password_is_hex = m_isPasswordHex,
                    password_len = passwordAsBytes.Length,
                    security_type = m_selectedSecurityType,
                    ssid = m_ssid
                };

                m_modalService.GoBackward(new Tuple<bool, StoredAccessPoint>(false, m_storedAccessPoint));
            }
            else if (m_scannedAccessPoint != null)
            {
                // A scanned network keeps its scanned SSID and MAC, and the SSID property is not
                // used here.
                m_storedAccessPoint = new StoredAccessPoint()
                {
                    favorite = m_isPreferredNetwork,
                    mac_address = m_scannedAccessPoint.mac_address,
                    password = passwordAsBytes,
                    password_is_hex = m_isPasswordHex,
                    password_len = passwordAsBytes.Length,
                    security_type = m_selectedSecurityType,
                    ssid = m_scannedAccessPoint.ssid
                };

                m_modalService.GoBackward(new Tuple<bool, StoredAccessPoint>(false, m_storedAccessPoint));
            }
            else if (m_storedAccessPoint != null)
            {
                // An existing entry is updated in place and returned as the same instance, with
                // its SSID and MAC left unchanged.
                m_storedAccessPoint.favorite = m_isPreferredNetwork;
                m_storedAccessPoint.password = passwordAsBytes;
                m_storedAccessPoint.password_is_hex = m_isPasswordHex;
                m_storedAccessPoint.password_len = passwordAsBytes.Length;
                m_storedAccessPoint.security_type = m_selectedSecurityType;

                m_modalService.GoBackward(new Tuple<bool, StoredAccessPoint>(false, m_storedAccessPoint));
            }
        }

        private void Cancel()
        {
            // The value true marks the result as cancelled, and WifiAccessPointItemViewModel
            // returns early on it.
            m_modalService.GoBackward(new Tuple<bool, StoredAccessPoint>(true, null));
        }

        /// <summary>
        /// Each validator returns false after setting the error header, and some also set the body.
        /// A type outside the four listed throws.
        /// </summary>
        private bool ValidatePassword(SecurityType security, string password)
        {
            switch (security)
            {
                case SecurityType.OPEN:
                    return ValidateOpenPassword(password);
                case SecurityType.WEP:
                    return ValidateWepPassword(password);
                case SecurityType.WPA:
                case SecurityType.WPA2:
                    return ValidateWpaPassword(password);
                default:
                    throw new Exception("Invalid WiFi security type.");
            }
        }

        private bool ValidateOpenPassword(string password)
        {
            if (string.IsNullOrWhiteSpace(password))
            {
                return true;
            }

            m_passwordErrorHeader = Resources.WifiPassError_PassNotNeeded;
            return false;
        }

        /// <summary>
        /// Accepts a WEP key in three forms: '$' followed by hex digits of a valid hex length, bare
        /// hex digits of a valid hex length, or text of a valid ASCII length. Hex lengths are
        /// checked first and never equal an ASCII length, so a 10-character key made of hex digits
        /// is read as hex.
        /// </summary>
        private bool ValidateWepPassword(string password)
        {
            if (string.IsNullOrWhiteSpace(password))
            {
                m_passwordErrorHeader = Resources.WifiPassError_CannotBeEmpty;
                return false;
            }

            // A leading '$' forces the hex reading; a '$' on its own leaves an empty string, which
            // fails the hex check.
            if (password[0] == '$')
            {
                // WEP Hex string
                string hexString = password.Substring(1, password.Length - 1);

                // If we know for certain the password is a hex string, this will let us know if its
                // a valid hex string.
                if (VerifyPasswordIsHex(hexString))
                {
                    bool lengthIsValid = ValidateWepPasswordLengthHex(hexString.Length);

                    if (lengthIsValid)
                    {
                        m_isPasswordHex = true;
                        return true;
                    }
                    else
                    {
                        m_passwordErrorHeader = Resources.WifiPassError_InvalidHexLength;
                        m_passwordErrorBody = Resources.WifiWepPasswordHelp;
                        return false;
                    }
                }
                else
                {
                    m_passwordErrorHeader = Resources.WifiPassError_InvalidHexPass;
                    m_passwordErrorBody = Resources.WifiWepPasswordHelp;
                    return false;
                }
            }
            else
            {
                // Since the password doesn't have the $ in the beginning, there are 2 possibilities.
                // The password could be 1) Ascii 2) Hex without the $
                // We start by checking if the length could be a hex.  If not, we check if its a valid
                // ascii string.  If all fails, we throw an invalid length error.
                if (ValidateWepPasswordLengthHex(password.Length))
                {
                    // A key with a hex length that contains a non-hex character is rejected rather
                    // than tried as ASCII, since no ASCII length matches a hex length.
                    bool passwordIsHex = VerifyPasswordIsHex(password);

                    if (passwordIsHex)
                    {
                        m_isPasswordHex = true;
                        return true;
                    }
                    else
                    {
                        m_passwordErrorHeader = Resources.WifiPassError_InvalidHexLength;
                        m_passwordErrorBody = Resources.WifiWepPasswordHelp;
                        return false;
                    }
                }
                else if (ValidateWepPasswordLengthAscii(password.Length))
                {
                    // Text of 5, 13, 16 or 29 characters is accepted as typed.
                    return true;
                }
                else
                {
                    m_passwordErrorHeader = Resources.WifiPassError_InvalidLength;
                    m_passwordErrorBody = Resources.WifiWepPasswordHelp;
                    return false;
                }
            }
        }

        private bool ValidateWpaPassword(string password)
        {
            if (string.IsNullOrWhiteSpace(password))
            {
                m_passwordErrorHeader = Resources.WifiPassError_CannotBeEmpty;
                return false;
            }

            // WPA and WPA2 passphrases must be 8 to 63 characters long, so keys of 7 or 64
            // characters are rejected.
            if (password.Length < 8 || password.Length > 63)
            {
                m_passwordErrorHeader = Resources.WifiPassError_InvalidHexLength;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Each valid hex length is twice an ASCII length below (10/5, 26/13, 32/16, 58/29), so a
        /// hex key converts to the same byte count as the matching ASCII key. All of them are even,
        /// so HexStringToBytes gets whole pairs.
        /// </summary>
        private bool ValidateWepPasswordLengthHex(int length)
        {
            switch (length)
            {
                case 10:
                case 26:
                case 32:
                case 58:
                    return true;
                default:
                    return false;
            }
        }

        private bool ValidateWepPasswordLengthAscii(int length)
        {
            switch (length)
            {
                case 5:
                case 13:
                case 16:
                case 29:
                    return true;
                default:
                    return false;
            }
        }

        private bool VerifyPasswordIsHex(string password)
        {
            // Matches only when the whole string is one or more hex digits, in either case.
            return Regex.IsMatch(password, @"\A\b[0-9a-fA-F]+\b\Z");
        }

        /// <summary>
        /// Uses each even position as the start of a two-digit pair and parses that pair in base
        /// 16; for example, 0a1b gives 0x0A,0x1B.
        /// </summary>
        private byte[] HexStringToBytes(string password)
        {
            return Enumerable.Range(0, password.Length)
                             .Where(x => x % 2 == 0)
                             .Select(x => Convert.ToByte(password.Substring(x, 2), 16))
                             .ToArray();
        }

        private string GetStringFromBytes(byte[] bytes)
        {
            var chars = new char[bytes.Length / sizeof(char)];
            System.Buffer.BlockCopy(bytes, 0, chars, 0, bytes.Length);
            return new string(chars);
        }

        #endregion Methods
    }
}
