/*
 * Keeps OAuth tokens per device unit id in a process-wide dictionary. Each token is also written
 * to a hidden per-user SSO folder under application data, serialized with protobuf and encrypted
 * with Windows DPAPI for the current user. StoreOAuth updates both the dictionary and the file.
 * RetrieveOAuth checks memory first, then reads and decrypts the unit's file, and returns false
 * only when neither has an entry. Both methods take the same lock, so all token reads and writes
 * in the process run one at a time.
 */
using System.IO;
using System.Security.Cryptography;
using Dorleren.Cartography.MapUpdate.CoreLibrary.OAuth;
using Dorleren.Cartography.MapUpdate.GLib.IO;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;
using System.Collections.Generic;
using System.ServiceModel;

namespace Dorleren.Cartography.MapUpdate.CoreService.Util
{
	// We have temporary in memory storage of OAuth until server stabilizes a solution
	// We also are using this class for persisting OAuth data.
    internal static class OAuthUtilities
    {
        // Garage personal entropy
        private static byte[] Entropy = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        /// <summary>
        /// Keyed by unit id; storing again for a unit replaces its entry.
        /// </summary>
        private static Dictionary<long, CoreOAuthDto> OAuthDtos = new Dictionary<long,CoreOAuthDto>();
        /// <summary>
        /// A single lock guards both the dictionary and the files for every unit.
        /// </summary>
        private static object s_lock = new object();

        public static void StoreOAuth(long unitId, CoreOAuthDto oauth)
        {
            lock (s_lock)
            {
                // Memory is updated before serialization and the file write, so if either throws,
                // the new token is still returned from memory for this unit.
                OAuthDtos[unitId] = oauth;
                byte[] data;
                using (var stream = new MemoryStream())
                {
                    ProtoBuf.Serializer.Serialize<CoreOAuthDto>(stream, oauth);
                    data = stream.ToArray();
                }
                var directory = GPath.MakeAppDataPath("SSO");
                if (!Directory.Exists(directory))
                {
                    DirectoryInfo di = Directory.CreateDirectory(directory);
                    // The hidden attribute is applied only when the folder is created here; an
                    // existing folder keeps its attributes.
                    di.Attributes = FileAttributes.Hidden | FileAttributes.Directory;
                }
                // One file per unit, named by its id, for example "12345"; a new store overwrites
                // that file.
                var filePath = GPath.SafeCombine(directory, unitId.ToString());
                // CurrentUser scope means only the same Windows account can decrypt the file
                // later.
                var protectedData = ProtectedData.Protect(data, Entropy, DataProtectionScope.CurrentUser);
                File.WriteAllBytes(filePath, protectedData);
            }
        }

        public static bool RetrieveOAuth(long unitId, out CoreOAuthDto oauth)
        {
            lock(s_lock)
            {
                // A token read from disk below is returned without being added to OAuthDtos, so
                // later calls for that unit read the file again.
                if (OAuthDtos.ContainsKey(unitId))
                {
                    oauth = OAuthDtos[unitId];
                    return true;
                }
                var directory = GPath.MakeAppDataPath("SSO");
                var filePath = GPath.SafeCombine(directory, unitId.ToString());
                // A missing file means the unit was never stored for this user; oauth is set to
                // null and false is returned.
                if (!File.Exists(filePath))
                {
                    oauth = null;
                    return false;
                }

                var protectedData = File.ReadAllBytes(filePath);
                // Unprotect throws if the file was written by another account or is damaged; the
                // exception is not caught here and reaches the caller.
                var data = ProtectedData.Unprotect(protectedData, Entropy, DataProtectionScope.CurrentUser);
                using (var stream = new MemoryStream(data))
                {
                    oauth = ProtoBuf.Serializer.Deserialize<CoreOAuthDto>(stream);
                }

                return true;
            }
        }
    }
}
