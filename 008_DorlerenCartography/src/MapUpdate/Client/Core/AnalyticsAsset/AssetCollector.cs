/*
 * Reads analytics asset files from a connected device's internal storage and uploads them to the
 * servers named in per-unit upload settings. CollectAssets first asks the server which data types
 * to collect, and may add a locally built error-shutdown-report type when the device lists one.
 * For each type it finds matching files, copies each one to a local temporary file, and uploads
 * it. Error shutdown reports go as a protobuf transaction; other types go through an upload
 * request to every listed location. Files are deleted from the device after at least one
 * successful upload when the type asks for it, and the local copy is always removed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.CoreLibrary.EventReporting.Requests;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;
using Dorleren.Cartography.MapUpdate.Device.IO;
using Dorleren.Cartography.MapUpdate.GLib.Logging;

namespace Dorleren.Cartography.MapUpdate.Client.Core.AnalyticsAsset
{
    public class AssetCollector
    {
        private readonly bool m_withPermission;
        private readonly IDeviceIO m_deviceIO;
        private readonly Device.IClientDevice m_device;
        /// <summary>
        /// Set from another thread by Cancel and read between data types in CollectAssets.
        /// </summary>
        private volatile bool m_cancelled;

        public AssetCollector(IDeviceIO deviceIO, Device.IClientDevice device, bool withPermission)
        {
            m_deviceIO = deviceIO;
            m_device = device;
            m_withPermission = withPermission;
        }

        /// <summary>
        /// Returns false when the device is disconnected, when no settings arrive, or when
        /// cancelled. Otherwise it returns false only if ReadAndSendAsset failed for some type; a
        /// type with no files counts as success.
        /// </summary>
        public bool CollectAssets()
        {
            if (!m_device.IsConnected)
            {
                GLog.Warning("Tried to collect assets on a device that isn't connected.");
                return false;
            }

            var settings = GetUnitUploadSettings();

            // Null when the request throws or PerformRequest returns nothing.
            if (settings == null)
            {
                // The device is either not supported or not authorized to send asset data.
                GLog.Warning("Unable to get unit settings from server.");
                return false;
            }

            var success = true;

            // The extra type is appended to the server's list, so it is processed after all
            // server-requested types.
            if (m_device.DataTypes.Contains("ErrorShutdownReports"))
            {
                settings.DataTypes.Add(GenerateErrorShutdownReportAsset());
            }

            foreach (var asset in settings.DataTypes)
            {
                if (m_cancelled) return false;

                GLog.Info("Looking for {0} assets", asset.DataTypeName);
                var files = FindAssetFiles(asset);
                if (files.Count == 0)
                {
                    GLog.Info("No asset files on device.");
                    continue;
                }

                if (!ReadAndSendAsset( files, asset ))
                {
                    success = false;
                }
            }

            return success;
        }

        public void Cancel()
        {
            m_cancelled = true;
        }

        /// <summary>
        /// Any exception from building or performing the request is logged and turned into a null
        /// result.
        /// </summary>
        private GetUnitUploadSettingsResponse GetUnitUploadSettings()
        {
            GetUnitUploadSettingsResponse settings = null;

            try
            {
                GLog.Log("Getting sync upload settings for device {0}", m_device.UnitID);
                var delegat = new GetUnitUploadSettingsDelegate(m_device);
                var request = new CoreServerRequest<GetUnitUploadSettingsResponse>(delegat);
                settings = request.PerformRequest();
            }
            catch (Exception ex)
            {
                GLog.Warning("Failed to get sync upload settings for device {0}", m_device.UnitID);
                GLog.Warning(ex);
            }

            return settings;
        }

        /// <summary>
        /// Builds an upload descriptor for error shutdown reports from the device's own data-type
        /// entries of that name. The descriptor has a single fixed upload location, and each
        /// matching device entry becomes one expected source with its extension, base name and
        /// path.
        /// </summary>
        private UploadSettingsDataType GenerateErrorShutdownReportAsset()
        {
            var dataType = new UploadSettingsDataType();

            dataType.DataTypeName = "ErrorShutdownReports";
            // ShouldDelete is true, so a report is removed from the device once it has been sent.
            dataType.ShouldDelete = true;
            dataType.UploadLocations = new List<UploadSettingsUploadLocation>();
            dataType.ExpectedSources = new List<UploadSettingsExpectedSource>();

            var uploadLocation = new UploadSettingsUploadLocation
            {
                RequiresAuthentication = false,
                RequiresUserConsent = false,
                Url = "http://reports.example/OBN/OBNServlet"
            };

            dataType.UploadLocations.Add(uploadLocation);

            var errorShutdownReports = m_device.DataTypes["ErrorShutdownReports"];
            foreach (var type in from x in errorShutdownReports
                where x.Name == "ErrorShutdownReports"
                select x)
            {
                var source = new UploadSettingsExpectedSource
                {
                    FileExtension = type.FileExtension,
                    BaseName = type.FileBase,
                    Path = type.FilePath
                };
                dataType.ExpectedSources.Add(source);
            }

            return dataType;
        }

        /// <summary>
        /// The device's data-type table is indexed by the server-supplied type name. Only entries
        /// that allow output from the unit are searched, and one failing folder does not stop the
        /// search of the others.
        /// </summary>
        private List<string> FindAssetFiles(UploadSettingsDataType asset)
        {
            var dataset = m_device.DataTypes[asset.DataTypeName];            
            var foundAssetFiles = new List<string>();

            // With no mount point the empty list is returned, and CollectAssets treats that as no
            // files for this type.
            if (m_device.MountPoint == null)
            {
                GLog.Warning("FindAssetFiles: MountPoint is null - exiting search");
                return foundAssetFiles;
            }

            foreach (var type in dataset)
            {
                if ((type.TransferDirection != TransferDirectionType.OutputFromUnit) &&
                    (type.TransferDirection != TransferDirectionType.InputOutput))
                {
                    GLog.Info("Skipping {0} asset because output transfers are not allowed.", type.Name);
                    continue;
                }

                GLog.Info("Collecting asset type: {0}", type.Name);
                if (type.TransferDirection == TransferDirectionType.InputToUnit) continue;

                var path = type.FilePath;
                try
                {
                    var files = m_deviceIO.EnumerateInternal(m_device.MountPoint, path, false);
                    foreach (var file in files)
                    {
                        // Names are matched by substring. For example, with FileBase "ESR" and
                        // FileExtension ".bin", "ESR_01.bin" is kept and "ESR_01.txt" is dropped.
                        // An entry with no extension matches nothing, while an entry with no base
                        // name accepts any name.
                        if (!string.IsNullOrEmpty(type.FileBase) && !file.Contains(type.FileBase)) continue;
                        if (string.IsNullOrEmpty(type.FileExtension) || !file.Contains(type.FileExtension)) continue;

                        GLog.Debug("Found asset file: {0}", file);
                        foundAssetFiles.Add(file);
                    }
                }
                catch (IOException ex)
                {
                    GLog.Warning("Unable to enumerate internal folder: {0}", path);
                    GLog.Warning(ex);
                }
                catch (UnauthorizedAccessException ex)
                {
                    GLog.Warning("Unable to enumerate internal folder: {0}", path);
                    GLog.Warning(ex);
                }
            }

            return foundAssetFiles;
        }

        /// <summary>
        /// Returns false only for an empty file list or an unusable local directory. Unreadable
        /// files and failed uploads are logged and skipped, and the method still returns true.
        /// </summary>
        private bool ReadAndSendAsset(List<string> files, UploadSettingsDataType asset)
        {
            if ((files == null) || (files.Count == 0))
            {
                return false;
            }

            //Build local path. All files will be in the same directory, so they'll generate the same local file path.
            var directory = Path.GetDirectoryName(files.FirstOrDefault());
            // Every device file shares one local path. For files under "Reports", this is
            // Reports/<UnitID>.lpt beneath CommonAppDataPath, so each file overwrites the previous
            // copy and must be sent before the next is read.
            string lptFilename = m_device.UnitID + ".lpt";
            if (!string.IsNullOrWhiteSpace(directory))
            {
                lptFilename = Path.Combine(directory, lptFilename);
            }

            foreach (var file in files)
            {
                var localFilepath = Path.Combine(CoreConstants.CommonAppDataPath, lptFilename);
                var localDirectory = Path.GetDirectoryName(localFilepath);
                if (!string.IsNullOrWhiteSpace(localDirectory))
                {
                    Directory.CreateDirectory(localDirectory);
                }
                else
                {
                    GLog.Warning("Error creating local asset file directory.");
                    return false;
                }

                GLog.Info("AssetCollector: Reading File {0}", file);
                var bytes = ReadAssetFileFromDevice(file);

                // A file that cannot be read or is empty is skipped without any upload or
                // deletion.
                if ((bytes == null) || (bytes.Length == 0))
                {
                    continue;
                }
                
                //Write the file to the PC
                File.WriteAllBytes(localFilepath, bytes);

                // Counts the successful uploads of this one file, so any single success is enough
                // to allow deletion below.
                var sentFiles = 0;
                if (asset.DataTypeName == "ErrorShutdownReports")
                {
                    // Timestamp errors are not caught here and would end the whole collection.
                    var timestamp = ReadTimeStampFromDevice(file);
                    bool sent;
                    try
                    {
                        sent = SendErrorShutdownReport(bytes, timestamp);
                    }
                    catch (WebException ex)
                    {
                        GLog.Warning(ex);
                        sent = false;
                    }

                    if (!sent)
                    {
                        GLog.Warning("Failed to send asset {0} to server.", file);
                        continue;
                    }

                    sentFiles++;
                }
                else
                {
                    //Upload to each location
                    foreach (var location in asset.UploadLocations)
                    {
                        // The local copy written above is uploaded, not the in-memory bytes, and
                        // each location is tried even after an earlier one fails.
                        if (!SendAssetToGcsServer(localFilepath, asset.DataTypeName, location.Url))
                        {
                            GLog.Warning("Failed to send asset {0} to server.", file);
                            continue;
                        }

                        sentFiles++;
                    }                    
                }

                if ((sentFiles > 0) && asset.ShouldDelete)
                {
                    /* Uploading to each location is serial so if there's an issue with uploading to any device locations we should not delete that file from the device.
                     * This means the file will be attempted to upload again but this reduces the chance that we're deleting a file that's needed by another device feature.
                     * Also this will throw an UnauthorizedAccessException/IOException if we're unable to delete the file from the device.
                     * If we attempt to resend the file in the future and not able to delete it from the device, the GCS server processes this as a duplicate file*/

                    try
                    {
                        m_deviceIO.DeleteFileInternal(m_device.MountPoint, file);
                    }
                    catch (IOException ex)
                    {
                        GLog.Warning("Error deleting the asset file: {0}", ex.ToString());
                    }
                }

                // Runs whether or not the upload succeeded, so no local copy is left behind after
                // a file is read.
                try
                {
                    File.Delete(localFilepath);
                }
                catch (Exception ex)
                {
                    GLog.Warning("Error deleting the local asset file: {0}", ex.ToString());
                }
            }
            return true;
        }

        /// <summary>
        /// Wraps the report bytes in nested protobuf messages (transaction, service request, device
        /// asset request, save request), POSTs them, and reads a protobuf TransactionResponse.
        /// Success requires OK status at the transaction, service and device-asset levels and a
        /// saved flag. Only the first service response is checked, and network errors propagate to
        /// the caller.
        /// </summary>
        private bool SendErrorShutdownReport(byte[] bytes, string timestamp)
        {
            var assetRequest = new DeviceAssetInfoRequest();
            assetRequest.asset_data = bytes;
            assetRequest.asset_type = AssetType.ErrorShutdownReports;
            assetRequest.datasource = "500";
            assetRequest.timestamp = timestamp;

            var deviceRequest = new DeviceAssetRequest();
            deviceRequest.save_asset_request = assetRequest;

            var service = new ServiceRequest();
            service.device_asset_request = deviceRequest;

            var transaction = new TransactionRequest();
            transaction.service_request.Add(service);

            string url = "http://reports.example/OBN/OBNServlet";

            var request = WebRequest.Create(url);
            request.Headers["appID"] = "Client Error Reporting";
            request.Headers["protocol"] = "proto";
            request.Method = "POST";
            request.ContentType = "application/octet-stream";
            // The timeout is in milliseconds, so this is 30 seconds.
            request.Timeout = 30000;

            using (var stream = request.GetRequestStream())
            {
                ProtoBuf.Serializer.Serialize(stream, transaction);
            }

            var response = request.GetResponse();
            TransactionResponse resp;
            using (var stream = response.GetResponseStream())
            {
                resp = ProtoBuf.Serializer.Deserialize<TransactionResponse>(stream);
            }

            if (resp == null || resp.transaction_status != TransactionStatus.OK)
            {
                GLog.Warning("Failed to send asset to server: TransactionState:{0}", resp.transaction_status);
                return false;
            }

            var sRes = resp.service_response.FirstOrDefault();
            if (sRes == null || sRes.service_status != ServiceStatus.OK)
            {
                if (sRes != null && !string.IsNullOrWhiteSpace(sRes.service_err_msg))
                {
                    GLog.Warning("Failed to send asset to server: {0}", sRes.service_err_msg);
                }
                return false;
            }

            var assetResponse = sRes.device_asset_response;
            if (assetResponse == null || assetResponse.device_asset_status != DeviceAssetStatus.OK)
            {
                return false;
            }

            var saveResponse = assetResponse.save_asset_response;
            if (saveResponse == null)
            {
                return false;
            }

            return saveResponse.asset_saved;
        }

        /// <summary>
        /// The request and its body come from UploadDelegate. A WebException is the only failure,
        /// and any other response, including 204 No Content, counts as sent. HandlesNoContent only
        /// decides whether the status is logged.
        /// </summary>
        private bool SendAssetToGcsServer(string path, string name, string url)
        {
            var delegat = new UploadDelegate(m_device, path, url);
            byte[] bootstrap;
            var webRequest = (HttpWebRequest)delegat.CreateRequest(out bootstrap);
            webRequest.Timeout = 30000;

            webRequest.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;

            webRequest.Headers.Add("appId", "Dorleren_Express");

            try
            {
                webRequest.ContentLength = bootstrap.Length;
                using (var stream = webRequest.GetRequestStream())
                {
                    stream.Write(bootstrap, 0, bootstrap.Length);
                }

                using (var httpWebResponse = (HttpWebResponse)webRequest.GetResponse())
                {
                    if (delegat.HandlesNoContent || httpWebResponse.StatusCode != HttpStatusCode.NoContent)
                    {
                        GLog.Info("Response: {0}", httpWebResponse.StatusCode);
                    }
                }
            }
            catch (WebException e)
            {
                // A WebException with no HTTP response, such as a timeout, is still a failure but
                // logs nothing here.
                var response = e.Response as HttpWebResponse;

                if (response != null)
                {
                    GLog.Warning("Server returned an error. Error code: {0}", (int)response.StatusCode);
                    GLog.Warning("webRequest Endpoint: {0}", webRequest.Address);
                    if (bootstrap != null)
                    {
                        GLog.Warning("webRequest Body: {0}", Encoding.Default.GetString(bootstrap));
                    }
                }

                return false;
            }

            GLog.Info("AssetCollector: Sent Asset to server {0}.", name);
            return true;
        }

        /// <summary>
        /// Returns null when the device read throws IOException or yields no stream. The stream is
        /// disposed once it has been copied into memory.
        /// </summary>
        private byte[] ReadAssetFileFromDevice(string path)
        {
            Stream fileStream = null;
            try 
	        { 
                fileStream = m_deviceIO.ReadFileInternal(m_device.MountPoint, path);
            }
	        catch (IOException ex)
	        {
                GLog.Warning("Error reading internal file: {0}", path);
                GLog.Warning("Exception: {0}", ex.ToString());
	        }

            if (fileStream == null) return null;
            using (fileStream)
            {
                return ReadStreamFully(fileStream);
            }
        }

        /// <summary>
        /// The timestamp sent is the file's creation time on the device, in seconds since
        /// 1970-01-01 UTC, and "0" only when the device gives no attributes for it. Read errors are
        /// not caught here.
        /// </summary>
        private string ReadTimeStampFromDevice(string path)
        {
            var timestamp = "0";
            var attributes = m_deviceIO.GetFileAttributesInternal(m_device.MountPoint, path);
            if (attributes != null)
            {
                // For example, a creation time of 00:00 UTC on 1970-01-02 gives "86400".
                // Fractional seconds are truncated by the cast to long.
                timestamp = ((long)(attributes.CreationDate.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds).ToString();
            }

            return timestamp;
        }

        /// <summary>
        /// Reads from the stream's current position to its end and returns the bytes as a new
        /// array.
        /// </summary>
        private byte[] ReadStreamFully(Stream input)
        {
            using (var ms = new MemoryStream())
            {
                input.CopyTo(ms);
                return ms.ToArray();
            }
        }
    }
}
