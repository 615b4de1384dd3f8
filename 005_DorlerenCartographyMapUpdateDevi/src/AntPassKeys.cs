/*
 * Stores one DPAPI-encrypted passkey file per device ID in a program-data folder, at machine scope
 * with extra entropy. SetPassKey encrypts and then writes. GetPassKey reads and then decrypts.
 * ContainsPassKey and ClearPassKey build the same path from the ID. Caught crypto and IO
 * exceptions are logged as warnings, not rethrown.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Dorleren.Cartography.MapUpdate.GLib.IO;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using System.Text;
using System.Globalization;

namespace Dorleren.Cartography.MapUpdate.Device.PortableDeviceLib
{
    public class AntPassKeys
    {
        /// <summary>
        /// Asks for the passkey folder to exist before any key is written into it.
        /// </summary>
        public AntPassKeys()
        {
            GDirectory.EnsureExists(PathType.Program, PasskeyPath);
        }

        /// <summary>
        /// The file name is the ID in invariant culture, so ID 4660 maps to a file named "4660". An
        /// existing file for that ID is overwritten.
        /// </summary>
        public void SetPassKey(uint deviceID, ref byte[] passkey)
        {
            byte[] data;
            try
            {
                data = ProtectedData.Protect(passkey, MoreEntropy,
                                             DataProtectionScope.LocalMachine);
            }
            catch (CryptographicException e)
            {
                GLog.Warning("Failed to encrpyt passkey for unit {0}. Exception: {1}", deviceID, e);
                return;
            }

            try
            {
                File.WriteAllBytes(Path.Combine(PasskeyPath, deviceID.ToString(CultureInfo.InvariantCulture)), data);
                // Only reached after both encryption and the write succeed. On either failure the
                // caller's array reference keeps its value.
                passkey = null;
            }
            catch (IOException e)
            {
                GLog.Warning("Failed to save pass key: {0}", e.ToString());
            }
        }

        /// <summary>
        /// Returns null when the file is missing, when reading throws an IOException, or when
        /// decryption fails. Callers cannot tell these cases apart.
        /// </summary>
        public byte[] GetPassKey(uint deviceID)
        {
            string passKeyFilePath = Path.Combine(PasskeyPath, deviceID.ToString(CultureInfo.InvariantCulture));

            if (!File.Exists(passKeyFilePath))
            {
                return null;
            }
            byte[] encryptedData = null;
            try
            {
                encryptedData = File.ReadAllBytes(passKeyFilePath);
            }
            catch (IOException e)
            {
                GLog.Warning("Failed to read pass key: {0}", e.ToString());
            }
            byte[] decryptedData;

            if (encryptedData != null)
            {
                try
                {
                    decryptedData = ProtectedData.Unprotect(encryptedData, MoreEntropy,
                                                            DataProtectionScope.LocalMachine);
                }
                catch (CryptographicException e)
                {
                    GLog.Warning("Failed to decrypt passkey for unit {0}. Exception: {1}", deviceID, e);
                    decryptedData = null;
                }
            }
            else
            {
                return null;
            }
            return decryptedData;
        }

        public bool ContainsPassKey(uint deviceID)
        {
            // Does a full read and decrypt, so a file that cannot be read or decrypted counts as
            // no key.
            return GetPassKey(deviceID) != null;
        }

        public void ClearPassKey(uint deviceID)
        {
            string passKeyFilePath = Path.Combine(PasskeyPath, deviceID.ToString(CultureInfo.InvariantCulture));

            if (!File.Exists(passKeyFilePath))
            {
                return;
            }

            try
            {
                File.Delete(passKeyFilePath);
            }
            catch (IOException e)
            {
                GLog.Warning("Failed to delete pass key: {0}", e.ToString());
            }
        }

        /// <summary>
        /// Protect and Unprotect both use these bytes, so changing them makes previously stored
        /// keys fail to decrypt.
        /// </summary>
        private static readonly byte[] MoreEntropy = new UTF8Encoding().GetBytes("ENTROPY_PLACEHOLDER");
        private static readonly string PasskeyPath = GPath.SafeCombine(GPath.ProgramDataPath, "Passkeys");
    }
}
