// Stand-in for the maker's protobuf API (POST /Rce/ProtobufApi/<Service>/<Method>, protobuf-net
// bodies of the DTOs in part 015). Each call is answered from the data folder and the request's
// fields; a refused call gets HTTP 555 with a CustomServerError body, as the real API does.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Application;
using Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Application.Analytics;
using Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Common;
using Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Customer;
using Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.GCS;
using Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.MapUpdate;
using Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.SoftwareUpdate;
using Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Unit;

namespace Dorleren.Cartography.Stubs.WebServices
{
    /// <summary>A refusal the API reports as HTTP 555 with a CustomServerError body.</summary>
    internal sealed class ServerErrorException : Exception
    {
        public string Type { get; private set; }

        public ServerErrorException(string type, string message)
            : base(message)
        {
            Type = type;
        }
    }

    internal sealed class ProtobufApi
    {
        private readonly DataStore m_store;
        private readonly Dictionary<string, Tuple<Type, Func<object, object>>> m_methods;

        public ProtobufApi(DataStore store)
        {
            m_store = store;
            m_methods = new Dictionary<string, Tuple<Type, Func<object, object>>>(StringComparer.OrdinalIgnoreCase);
            Add<AllUnitSoftwareUpdatesRequest>("SoftwareUpdateService/GetAllUnitSoftwareUpdates", GetAllUnitSoftwareUpdates);
            Add<PreloadedMapUpdatesRequest>("MapUpdateService/GetPreloadedMapUpdates", GetPreloadedMapUpdates);
            Add<DownloadDetailsRequest>("MapUpdateService/GetDownloadDetails", GetDownloadDetails);
            Add<ActivateMapUpdateRequest>("MapUpdateService/ActivateMapUpdate", ActivateMapUpdate);
            Add<GarageContentRequest>("MapUpdateService/GetGarageContent", GetGarageContent);
            Add<BasicUnitServiceRequest>("UnitService/GetUnitDisplayInfo", GetUnitDisplayInfo);
            Add<BasicUnitServiceRequest>("UnitService/GetUnitManuals", GetUnitManuals);
            Add<BasicUnitServiceRequest>("UnitService/IsContactRegisteredForUnit", IsContactRegisteredForUnit);
            Add<ContactForUnitRequest>("UnitService/RegisterContactForUnit", RegisterContactForUnit);
            Add<AuthenticateLogInRequest>("CustomerService/AuthenticateLogIn", AuthenticateLogIn);
            Add<ApplicationUpdateRequest>("ApplicationService/GetApplicationUpdate", GetApplicationUpdate);
            Add<NotificationsRequest>("ApplicationService/GetNotifications", GetNotifications);
            Add<ExpressErrorEventRequest>("ApplicationService/ReportErrorEvent", r => KeepReport("error", r.ReferenceCode, r.ErrorData, r));
            Add<ClientHandledExceptionRequest>("ApplicationService/ReportHandledExceptionEvent", r => KeepReport("handled", null, r.HandledExceptionData, r));
            Add<ExpressSyncEventRequest>("ApplicationService/ReportSyncEvent", r => KeepEvent("sync", r));
            Add<ExpressAnalyticEventRequest>("ApplicationService/ReportAnalyticEvent", r => KeepEvent("analytic", r));
            Add<EphemerisRequest>("EphemerisService/GetEphemerisData", GetEphemerisData);
        }

        private void Add<TRequest>(string name, Func<TRequest, object> handler)
        {
            m_methods[name] = Tuple.Create(typeof(TRequest), (Func<object, object>)(x => handler((TRequest)x)));
        }

        public HttpResponse Handle(HttpRequest request, string method)
        {
            Tuple<Type, Func<object, object>> entry;
            if (request.Method != "POST" || !m_methods.TryGetValue(method, out entry))
            {
                return HttpResponse.NotFound("Protobuf method " + method);
            }

            object result;
            try
            {
                object dto;
                using (var body = new MemoryStream(request.Body))
                {
                    dto = ProtoBuf.Serializer.NonGeneric.Deserialize(entry.Item1, body);
                }

                lock (m_store.Lock)
                {
                    result = entry.Item2(dto);
                }
            }
            catch (ServerErrorException ex)
            {
                return Proto(555, new CustomServerError
                {
                    ExceptionType = ex.Type,
                    ExceptionMessage = ex.Message,
                    CustomServerErrorMessage = ex.Message,
                });
            }

            return result == null ? new HttpResponse() : Proto(200, result);
        }

        private static HttpResponse Proto(int status, object value)
        {
            using (var stream = new MemoryStream())
            {
                ProtoBuf.Serializer.NonGeneric.Serialize(stream, value);
                return new HttpResponse { Status = status, ContentType = "application/x-protobuf", Body = stream.ToArray() };
            }
        }

        private UnitData KnownUnit(long unitId)
        {
            var unit = m_store.Unit(unitId);
            if (unit == null)
            {
                throw new ServerErrorException("UnknownUnitException", string.Format(CultureInfo.InvariantCulture, "Unit {0} is not known.", unitId));
            }

            return unit;
        }

        /// <summary>The unit's map update to download or activate; a PurchaseNow one only once bought.</summary>
        private MapUpdateData KnownMapUpdate(UnitData unit, string partNumber)
        {
            var update = unit.MapUpdates.FirstOrDefault(x => string.Equals(x.PartNumber, partNumber, StringComparison.OrdinalIgnoreCase));
            if (update == null)
            {
                throw new ServerErrorException("UnknownUpdateException", string.Format(CultureInfo.InvariantCulture, "Unit {0} has no map update {1}.", unit.UnitId, partNumber));
            }

            if (update.UpdateType == MapUpdateType.PurchaseNow && !update.Purchased)
            {
                throw new ServerErrorException("NotPurchasedException", string.Format(CultureInfo.InvariantCulture, "Map update {1} has not been purchased for unit {0}.", unit.UnitId, partNumber));
            }

            return update;
        }

        private UrlDto FileUrlDto(string file, UrlTypeEnum type, bool relative)
        {
            var facts = m_store.FileFacts(file);
            return new UrlDto
            {
                Type = type,
                Url = relative ? "files/" + DataStore.EscapePath(file) : m_store.FileUrl(file),
                Md5 = facts.Item2,
                Size = facts.Item1,
                IsRelative = relative,
            };
        }

        #region Software and map updates

        /// <summary>
        /// The unit's software updates, read against the device XML it sent: an update older than
        /// the part's version on the unit is left out, the same version is offered as a reinstall.
        /// </summary>
        private object GetAllUnitSoftwareUpdates(AllUnitSoftwareUpdatesRequest request)
        {
            var device = DeviceXml.Parse(request.DorlerenDeviceXml);
            var unit = KnownUnit(device.UnitId);
            var options = new List<SoftwareUpdateOption>();
            foreach (var update in unit.SoftwareUpdates)
            {
                var offered = DeviceXml.ParseVersion(update.Version);
                int? current = device.VersionOf(update.PartNumber);
                if (current.HasValue && offered < current.Value)
                {
                    continue;
                }

                options.Add(new SoftwareUpdateOption
                {
                    DisplayName = update.DisplayName,
                    EulaUrl = update.EulaUrl,
                    Changes = update.Changes.ToList(),
                    FilePathOnUnit = update.FilePathOnUnit,
                    IsPrimaryFirmware = update.IsPrimaryFirmware,
                    IsRecommended = update.IsRecommended,
                    IsRestartRequired = update.IsRestartRequired,
                    PartNumber = update.PartNumber,
                    SoftwareVersion = update.Version,
                    Url = FileUrlDto(update.File, UrlTypeEnum.Bundle, false),
                    Locale = update.Locale,
                    IsReinstall = current.HasValue && offered == current.Value,
                    ChangeSeverity = update.ChangeSeverity,
                });
            }

            return new AllUnitSoftwareUpdatesResponse { SoftwareUpdateOptions = options };
        }

        private object GetPreloadedMapUpdates(PreloadedMapUpdatesRequest request)
        {
            var unit = KnownUnit(request.BasicUnitInfo.UnitId);
            return new PreloadedMapUpdatesResponse
            {
                AutoCheckSettings = unit.AutoCheck,
                MapUpdates = unit.MapUpdates.Select(MapUpdateInfoOf).ToList(),
                PurchasableProducts = new List<PurchasableProduct>(),
            };
        }

        private static MapUpdateInfo MapUpdateInfoOf(MapUpdateData update)
        {
            return new MapUpdateInfo
            {
                DisplayName = update.DisplayName,
                EulaUrl = update.EulaUrl,
                IsReinstall = update.IsReinstall,
                MajorVersion = update.MajorVersion,
                MinorVersion = update.MinorVersion,
                PartNumber = update.PartNumber,
                ProductGroup = update.ProductGroup,
                ProductKey = update.ProductKey,
                UpdateType = update.UpdateType,
                CanAutoStartDownload = update.CanAutoStartDownload,
                ReleaseNotes = update.ReleaseNotes,
            };
        }

        private object GetDownloadDetails(DownloadDetailsRequest request)
        {
            var unit = KnownUnit(request.FullUnitInfo.UnitId);
            var update = KnownMapUpdate(unit, request.PartNumber);
            return new DownloadDetailsResponse
            {
                AvailableContents = update.Contents.Select(x => ContentOf(unit, update, x)).ToList(),
                ComputerInstallUrl = update.ComputerInstallFiles.Any() ? ManifestUrl(unit, update, "computer") : null,
                FilesToRemove = update.FilesToRemove.ToList(),
                DownloadHosts = new DownloadHosts
                {
                    ForegroundPrimaryHost = m_store.HttpBase,
                    BackgroundPrimaryHost = m_store.HttpBase,
                    // The same server by its other name; the client reads this list without a null check.
                    FailoverHosts = new List<string> { m_store.HttpBase.Replace("127.0.0.1", "localhost") },
                },
            };
        }

        private string ManifestUrl(UnitData unit, MapUpdateData update, string which)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}/manifests/{1}/{2}/{3}.xml",
                m_store.HttpBase, unit.UnitId, Uri.EscapeDataString(update.PartNumber), Uri.EscapeDataString(which));
        }

        private DeliverableContent ContentOf(UnitData unit, MapUpdateData update, ContentData content)
        {
            var urls = new List<UrlDto>();
            if (content.UseManifest)
            {
                urls.Add(new UrlDto { Type = UrlTypeEnum.ManifestUrl, Url = ManifestUrl(unit, update, content.PartNumber), IsRelative = false });
            }
            else
            {
                urls.AddRange(content.Files.Select(x => FileUrlDto(x.File, content.IsPackage ? UrlTypeEnum.PreUnlock : UrlTypeEnum.Bundle, true)));
            }

            urls.AddRange(content.PreviewImages.Select(x => FileUrlDto(x, UrlTypeEnum.ImagePreview, false)));
            return new DeliverableContent
            {
                ContentType = content.ContentType,
                DisplayName = content.DisplayName,
                IsPackage = content.IsPackage,
                IsRecommended = content.IsRecommended,
                IsReinstallOnly = content.IsReinstallOnly,
                PartNumber = content.PartNumber,
                PartNumberToReplace = content.PartNumberToReplace,
                Locale = content.Locale,
                ContentToReplace = content.ContentToReplace,
                Urls = urls,
                AdditionalContent = content.AdditionalContent.Select(x => ContentOf(unit, update, x)).ToList(),
                SmallerContentOptions = content.SmallerContentOptions.Select(x => ContentOf(unit, update, x)).ToList(),
            };
        }

        /// <summary>All contents of an update, nested ones included.</summary>
        public static IEnumerable<ContentData> AllContents(IEnumerable<ContentData> contents)
        {
            foreach (var content in contents)
            {
                yield return content;
                foreach (var inner in AllContents(content.AdditionalContent.Concat(content.SmallerContentOptions)))
                {
                    yield return inner;
                }
            }
        }

        /// <summary>
        /// The download manifest of a content (or of the computer install, which = "computer"):
        /// one File element per file with RelativeDLPath, SourceUrl, MD5 and Size.
        /// </summary>
        public HttpResponse Manifest(long unitId, string updatePartNumber, string which)
        {
            List<InstallFileData> files;
            lock (m_store.Lock)
            {
                var unit = m_store.Unit(unitId);
                var update = unit == null ? null : unit.MapUpdates.FirstOrDefault(x => string.Equals(x.PartNumber, updatePartNumber, StringComparison.OrdinalIgnoreCase));
                if (update == null)
                {
                    return HttpResponse.NotFound("Update " + updatePartNumber);
                }

                var content = AllContents(update.Contents).FirstOrDefault(x => string.Equals(x.PartNumber, which, StringComparison.OrdinalIgnoreCase));
                files = which == "computer" ? update.ComputerInstallFiles : content == null ? null : content.Files;
            }

            if (files == null)
            {
                return HttpResponse.NotFound("Manifest " + which);
            }

            var xml = new XElement("Manifest", files.Select(x =>
            {
                var facts = m_store.FileFacts(x.File);
                return new XElement("File",
                    new XElement("RelativeDLPath", x.Path ?? string.Empty),
                    new XElement("SourceUrl", m_store.FileUrl(x.File)),
                    new XElement("MD5", facts.Item2),
                    new XElement("Size", facts.Item1.ToString(CultureInfo.InvariantCulture)));
            }));
            return HttpResponse.Text(200, new XDocument(xml).ToString(), "text/xml; charset=utf-8");
        }

        /// <summary>
        /// Unlocks the parts to install: the first is the primary unlock, the rest file unlocks.
        /// An unlock is the content's own code from the data, or one made from unit and part.
        /// The activation is kept with the unit.
        /// </summary>
        private object ActivateMapUpdate(ActivateMapUpdateRequest request)
        {
            var unit = KnownUnit(request.FullUnitInfo.UnitId);
            var update = KnownMapUpdate(unit, request.UpdateInfo.PartNumber);
            var parts = (request.PartNumbersToInstall ?? new List<string>()).ToList();
            var contents = AllContents(update.Contents).ToList();
            foreach (var part in parts.Where(p => !contents.Any(x => string.Equals(x.PartNumber, p, StringComparison.OrdinalIgnoreCase))))
            {
                throw new ServerErrorException("UnknownContentException", string.Format(CultureInfo.InvariantCulture, "Update {0} has no content {1}.", update.PartNumber, part));
            }

            Func<string, string> unlockOf = part =>
            {
                var content = contents.FirstOrDefault(x => string.Equals(x.PartNumber, part, StringComparison.OrdinalIgnoreCase));
                return content != null && !string.IsNullOrEmpty(content.UnlockCode) ? content.UnlockCode : MakeUnlock(unit.UnitId, part);
            };

            var device = m_store.Device(unit.UnitId);
            device.Activations.Add(new ActivationData { UpdatePartNumber = update.PartNumber, PartNumbers = parts, Activated = DateTime.UtcNow });
            m_store.Save(device);

            return new ActivateMapUpdateResponse
            {
                PrimaryUnlock = unlockOf(parts.Count > 0 ? parts[0] : update.PartNumber),
                FileUnlocks = parts.Skip(1).Select(x => new FileUnlockInfo { PartNumber = x, Unlock = unlockOf(x) }).ToList(),
            };
        }

        private static string MakeUnlock(long unitId, string partNumber)
        {
            using (var sha = SHA1.Create())
            {
                var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(unitId.ToString(CultureInfo.InvariantCulture) + ":" + partNumber));
                return string.Concat(hash.Select(x => x.ToString("X2", CultureInfo.InvariantCulture))).Substring(0, 25);
            }
        }

        private object GetGarageContent(GarageContentRequest request)
        {
            var items = m_store.Read<List<GarageData>>("garage.json");
            return new GarageContentResponse
            {
                Items = items.Select(x => new GarageContentItem
                {
                    Id = x.Id,
                    ContentType = x.ContentType,
                    DisplayName = x.DisplayName,
                    Description = x.Description,
                    LongDescription = x.LongDescription,
                    ContentUrl = FileUrlDto(x.File, UrlTypeEnum.Bundle, false),
                    PreviewUrls = x.PreviewImages.Select(p => FileUrlDto(p, UrlTypeEnum.ImagePreview, false)).ToList(),
                    IsFeatured = x.IsFeatured,
                    UpdatedDate = x.UpdatedDate,
                    RelatedKeys = x.RelatedKeys.ToList(),
                }).ToList(),
            };
        }

        #endregion

        #region Units and customers

        private object GetUnitDisplayInfo(BasicUnitServiceRequest request)
        {
            var unit = KnownUnit(request.BasicUnitInfo.UnitId);
            return new UnitDisplayInfoResponse
            {
                UnitId = unit.UnitId,
                SerialNumber = string.IsNullOrEmpty(unit.SerialNumber) ? request.BasicUnitInfo.SerialNumber : unit.SerialNumber,
                GraphicUrl = m_store.FileUrl(unit.Graphic),
                ExpansionType = unit.ExpansionType,
                SupportPageUrl = unit.SupportPageUrl,
                DeviceType = unit.DeviceType,
                MapStorageLocation = unit.MapStorageLocation,
                DeviceModel = unit.Model,
            };
        }

        private object GetUnitManuals(BasicUnitServiceRequest request)
        {
            var unit = KnownUnit(request.BasicUnitInfo.UnitId);
            return new UnitManualsResponse { Manuals = unit.Manuals.Select(x => new UnitManual { Name = x.Name, Url = m_store.FileUrl(x.File) }).ToList() };
        }

        private object IsContactRegisteredForUnit(BasicUnitServiceRequest request)
        {
            KnownUnit(request.BasicUnitInfo.UnitId);
            return new ContactRegisteredForUnitResponse { IsRegistered = m_store.Device(request.BasicUnitInfo.UnitId).Contacts.Any() };
        }

        private object RegisterContactForUnit(ContactForUnitRequest request)
        {
            KnownUnit(request.BasicUnitInfo.UnitId);
            if (string.IsNullOrWhiteSpace(request.EmailAddress) || !request.EmailAddress.Contains("@"))
            {
                throw new ServerErrorException("InvalidEmailException", "The e-mail address is not valid.");
            }

            var device = m_store.Device(request.BasicUnitInfo.UnitId);
            device.Contacts.RemoveAll(x => string.Equals(x.EmailAddress, request.EmailAddress, StringComparison.OrdinalIgnoreCase));
            device.Contacts.Add(new ContactData { EmailAddress = request.EmailAddress, DidOptIn = request.DidOptIn, Registered = DateTime.UtcNow });
            m_store.Save(device);
            return null;
        }

        /// <summary>The account the sign-on ticket was issued to.</summary>
        private object AuthenticateLogIn(AuthenticateLogInRequest request)
        {
            var accounts = m_store.Accounts();
            TicketData ticket;
            if (string.IsNullOrEmpty(request.ServiceTicket) || !accounts.Tickets.TryGetValue(request.ServiceTicket, out ticket))
            {
                throw new ServerErrorException("InvalidTicketException", "The sign-on ticket is not valid.");
            }

            var account = accounts.Accounts.First(x => x.UserId == ticket.UserId);
            return new AuthenticateLogInResponse
            {
                CustomerId = account.UserId.ToString(CultureInfo.InvariantCulture),
                DisplayName = account.DisplayName,
                Email = account.Email,
                CustomerGuid = new Guid(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(account.Username ?? string.Empty))).ToString(),
            };
        }

        #endregion

        #region Application

        /// <summary>The program's newer version from application-updates.json; an empty answer when there is none.</summary>
        private object GetApplicationUpdate(ApplicationUpdateRequest request)
        {
            var entry = m_store.Read<List<ApplicationUpdateData>>("application-updates.json")
                .FirstOrDefault(x => string.Equals(x.ApplicationName, request.ApplicationName, StringComparison.OrdinalIgnoreCase));
            Version offered, current;
            if (entry == null || !Version.TryParse(entry.Version, out offered) ||
                (Version.TryParse(request.CurrentVersion, out current) && offered <= current))
            {
                return new ApplicationUpdateResponse();
            }

            return new ApplicationUpdateResponse
            {
                VersionNumber = entry.Version,
                IsRequiredUpdate = entry.IsRequired,
                CanInstallSilently = entry.CanInstallSilently,
                FileUrl = FileUrlDto(entry.File, UrlTypeEnum.Bundle, false),
            };
        }

        /// <summary>notifications.json for everyone, plus each asked-for unit's own notifications.</summary>
        private object GetNotifications(NotificationsRequest request)
        {
            var messages = m_store.Read<List<NotificationMessage>>("notifications.json");
            foreach (var basic in request.Units ?? new List<BasicUnitInfo>())
            {
                var unit = m_store.Unit(basic.UnitId);
                if (unit == null)
                {
                    continue;
                }

                foreach (var message in unit.Notifications)
                {
                    message.Type = NotificationMessageType.Device;
                    message.UnitId = unit.UnitId;
                    messages.Add(message);
                }
            }

            return new NotificationsResponse { Messages = messages };
        }

        /// <summary>Keeps an error report: its zipped logs under uploads/logs/, the rest beside them as JSON.</summary>
        private object KeepReport(string kind, string referenceCode, byte[] data, object report)
        {
            var name = string.Format(CultureInfo.InvariantCulture, "{0:yyyyMMdd-HHmmss-fff}-{1}{2}", DateTime.UtcNow, kind,
                string.IsNullOrEmpty(referenceCode) ? string.Empty : "-" + string.Concat(referenceCode.Where(char.IsLetterOrDigit)));
            var zip = m_store.PathOf("uploads", "logs", name + ".zip");
            Directory.CreateDirectory(Path.GetDirectoryName(zip));
            File.WriteAllBytes(zip, data ?? new byte[0]);
            var json = Newtonsoft.Json.Linq.JObject.Parse(DataStore.ToJson(report));
            json.Remove("ErrorData");
            json.Remove("HandledExceptionData");
            json["StoredAs"] = "logs/" + name + ".zip";
            File.WriteAllText(m_store.PathOf("uploads", "logs", name + ".json"), json.ToString());
            return null;
        }

        /// <summary>Keeps a sync or analytic event as one JSON line in events/&lt;kind&gt;.jsonl.</summary>
        private object KeepEvent(string kind, object report)
        {
            var path = m_store.PathOf("events", kind + ".jsonl");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.AppendAllText(path, Newtonsoft.Json.JsonConvert.SerializeObject(report) + "\n");
            return null;
        }

        /// <summary>The unit's ephemeris file (or files/ephemeris.bin) in the number of segments asked for.</summary>
        private object GetEphemerisData(EphemerisRequest request)
        {
            var unit = KnownUnit(request.BasicUnitInfo.UnitId);
            var path = m_store.ServedFile(unit.Ephemeris ?? "ephemeris.bin");
            var response = new EphemerisResponse { Data = new List<byte[]>() };
            if (path == null)
            {
                return response;
            }

            var data = File.ReadAllBytes(path);
            int count = Math.Max(1, Math.Min(request.NumberOfSegmentsToRequest, data.Length));
            int size = (data.Length + count - 1) / Math.Max(1, count);
            for (int offset = 0; offset < data.Length; offset += size)
            {
                response.Data.Add(data.Skip(offset).Take(size).ToArray());
            }

            return response;
        }

        #endregion
    }

    /// <summary>What the server reads from a device XML: the unit id and the versions of its parts.</summary>
    internal sealed class DeviceXml
    {
        public long UnitId;
        public string ModelPartNumber;
        public readonly Dictionary<string, int> Versions = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        public static DeviceXml Parse(string xml)
        {
            XElement root;
            try
            {
                root = XElement.Parse(xml ?? string.Empty);
            }
            catch (System.Xml.XmlException ex)
            {
                throw new ServerErrorException("InvalidDeviceXmlException", ex.Message);
            }

            var result = new DeviceXml();
            var id = root.Elements().FirstOrDefault(x => x.Name.LocalName == "Id");
            if (id == null || !long.TryParse(id.Value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result.UnitId))
            {
                throw new ServerErrorException("InvalidDeviceXmlException", "The device XML has no unit id.");
            }

            var model = root.Elements().FirstOrDefault(x => x.Name.LocalName == "Model");
            if (model != null)
            {
                result.ModelPartNumber = Child(model, "PartNumber");
                int version;
                if (result.ModelPartNumber != null && int.TryParse(Child(model, "SoftwareVersion"), NumberStyles.Integer, CultureInfo.InvariantCulture, out version))
                {
                    result.Versions[result.ModelPartNumber] = version;
                }
            }

            foreach (var file in root.Descendants().Where(x => x.Name.LocalName == "UpdateFile"))
            {
                var part = Child(file, "PartNumber");
                var version = file.Elements().FirstOrDefault(x => x.Name.LocalName == "Version");
                int major, minor;
                if (part != null && version != null &&
                    int.TryParse(Child(version, "Major"), NumberStyles.Integer, CultureInfo.InvariantCulture, out major) &&
                    int.TryParse(Child(version, "Minor") ?? "0", NumberStyles.Integer, CultureInfo.InvariantCulture, out minor))
                {
                    result.Versions[part] = major * 100 + minor;
                }
            }

            return result;
        }

        private static string Child(XElement element, string name)
        {
            var child = element.Elements().FirstOrDefault(x => x.Name.LocalName == name);
            return child == null ? null : child.Value.Trim();
        }

        public int? VersionOf(string partNumber)
        {
            int version;
            return partNumber != null && Versions.TryGetValue(partNumber, out version) ? version : (int?)null;
        }

        /// <summary>"4.30" as 430, the form the device XML gives (major × 100 + minor).</summary>
        public static int ParseVersion(string version)
        {
            var parts = (version ?? "0").Split('.');
            int major, minor = 0;
            int.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out major);
            if (parts.Length > 1)
            {
                int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out minor);
            }

            return major * 100 + minor;
        }
    }
}
