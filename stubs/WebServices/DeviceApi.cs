// Stand-in for the maker's device and upload services: the upload settings of a unit
// (UploadConfigurationService/…), device registration, settings and messages (device-service/…),
// the activity search used to skip files already sent (activity-search-service-1.2/…) and the
// upload service that keeps what units send (upload-service/…). All but the upload settings and
// the part-support question want a user's OAuth token.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Dorleren.Cartography.MapUpdate.CoreLibrary.EventReporting.Requests;
using Dynastream.Fit;
using DateTime = System.DateTime;
using Newtonsoft.Json.Linq;

namespace Dorleren.Cartography.Stubs.WebServices
{
    internal sealed class DeviceApi
    {
        private readonly DataStore m_store;
        private readonly AccountApi m_accounts;

        public DeviceApi(DataStore store, AccountApi accounts)
        {
            m_store = store;
            m_accounts = accounts;
        }

        /// <summary>Answers the paths of this service, or returns null for any other path.</summary>
        public HttpResponse Handle(HttpRequest request, string path)
        {
            var segments = path.Trim('/').Split('/');
            long id;
            bool hasId = long.TryParse(segments.Last(), NumberStyles.Integer, CultureInfo.InvariantCulture, out id);

            if (path.StartsWith("/UploadConfigurationService/UnitUploadSettings/", StringComparison.Ordinal) && hasId)
            {
                return UploadSettings(id);
            }

            if (path.StartsWith("/upload-service/upload/status/", StringComparison.Ordinal) && hasId)
            {
                return UploadStatus(id);
            }

            if (path.StartsWith("/upload-service/upload", StringComparison.Ordinal) && request.Method == "POST")
            {
                return Upload(request, segments.Skip(2).ToArray());
            }

            if (path == "/activity-search-service-1.2/json/matchesByDeviceId")
            {
                return Matches(request);
            }

            if (path.StartsWith("/device-service/deviceregistration/device/support/", StringComparison.Ordinal))
            {
                var part = segments.Last();
                return HttpResponse.Json(m_store.AllUnits().Any(x => string.Equals(x.PartNumber, part, StringComparison.OrdinalIgnoreCase)));
            }

            if (path == "/device-service/deviceregistration/device" && request.Method == "POST")
            {
                return Register(request);
            }

            if (path.StartsWith("/device-service/deviceregistration/device/status/", StringComparison.Ordinal) && hasId)
            {
                return WithDevice(request, id, (account, device) =>
                {
                    device.Status = (string)JObject.Parse(request.BodyText)["deviceStatus"] ?? device.Status;
                    return HttpResponse.Json(new JObject { ["activeInd"] = device.Status == "active" ? 1 : 0, ["deviceStatus"] = device.Status });
                });
            }

            if (path.StartsWith("/device-service/deviceregistration/device/", StringComparison.Ordinal) && hasId)
            {
                return WithDevice(request, id, (account, device) =>
                {
                    if (request.Method == "DELETE")
                    {
                        device.OwnerUserId = null;
                        device.WifiSetup = false;
                        device.Consumer = null;
                        device.Token = null;
                    }
                    else
                    {
                        device.WifiSetup = (bool?)JObject.Parse(request.BodyText)["wifiSetup"] ?? device.WifiSetup;
                    }

                    return HttpResponse.Json(true);
                });
            }

            if (path.StartsWith("/device-service/deviceservice/device-info/", StringComparison.Ordinal) && path.EndsWith("/setting/language", StringComparison.Ordinal) &&
                long.TryParse(segments[3], NumberStyles.Integer, CultureInfo.InvariantCulture, out id))
            {
                return WithDevice(request, id, (account, device) =>
                {
                    device.Language = int.Parse(request.BodyText.Trim(), CultureInfo.InvariantCulture);
                    return HttpResponse.Json(device.Language);
                });
            }

            if (path == "/device-service/softwareupdate/device" && request.Method == "POST")
            {
                long unitId = DeviceXml.Parse(request.BodyText).UnitId;
                return WithDevice(request, unitId, (account, device) =>
                {
                    device.DeviceXml = request.BodyText;
                    return HttpResponse.Json(true);
                });
            }

            if (path == "/device-service/devicemessage/messages")
            {
                long unitId;
                long.TryParse(request.Query["device_id"], NumberStyles.Integer, CultureInfo.InvariantCulture, out unitId);
                return WithDevice(request, unitId, (account, device) => Messages(device));
            }

            if (path.StartsWith("/device-service/devicemessage/message/", StringComparison.Ordinal) && hasId)
            {
                return WithMessage(request, (int)id, (device, message) =>
                {
                    message.Status = request.Query["status"] ?? "received";
                    return HttpResponse.Json(new JObject { ["messageId"] = message.MessageId, ["messageStatus"] = message.Status });
                });
            }

            if (path.StartsWith("/device-service/devicemessage/file/", StringComparison.Ordinal) && hasId)
            {
                return WithMessage(request, (int)id, (device, message) => FileHost.Serve(request, m_store.ServedFile(message.File)));
            }

            if (path.StartsWith("/device-service/deviceservice/all-settings/fit/", StringComparison.Ordinal) && hasId)
            {
                return WithDevice(request, id, (account, device) =>
                    FileHost.Serve(request, m_store.ServedFile(string.Format(CultureInfo.InvariantCulture, "settings/{0}.fit", id))));
            }

            if (path.StartsWith("/wellness-service/wellness/wellness-sport-settings/fit/", StringComparison.Ordinal))
            {
                return m_accounts.WithAccount(request, (accounts, account) =>
                    FileHost.Serve(request, m_store.ServedFile("settings/sport-" + segments.Last() + ".fit")));
            }

            return null;
        }

        /// <summary>
        /// Runs the answer for the unit with the account of the request's token and saves the unit's
        /// state. A unit registered to another account is refused.
        /// </summary>
        private HttpResponse WithDevice(HttpRequest request, long unitId, Func<AccountData, DeviceState, HttpResponse> answer)
        {
            return m_accounts.WithAccount(request, (accounts, account) =>
            {
                var device = m_store.Device(unitId);
                if (device.OwnerUserId.HasValue && device.OwnerUserId != account.UserId)
                {
                    return HttpResponse.Text(403, "The unit belongs to another account.");
                }

                var response = answer(account, device);
                m_store.Save(device);
                return response;
            });
        }

        private HttpResponse WithMessage(HttpRequest request, int messageId, Func<DeviceState, MessageData, HttpResponse> answer)
        {
            DeviceState owner = null;
            lock (m_store.Lock)
            {
                var folder = m_store.PathOf("devices");
                var files = Directory.Exists(folder) ? Directory.GetFiles(folder, "*.json") : new string[0];
                foreach (var file in files)
                {
                    long unitId;
                    if (long.TryParse(Path.GetFileNameWithoutExtension(file), NumberStyles.Integer, CultureInfo.InvariantCulture, out unitId) &&
                        m_store.Device(unitId).Messages.Any(x => x.MessageId == messageId))
                    {
                        owner = m_store.Device(unitId);
                        break;
                    }
                }
            }

            if (owner == null)
            {
                return HttpResponse.NotFound("Message " + messageId);
            }

            return WithDevice(request, owner.UnitId, (account, device) => answer(device, device.Messages.First(x => x.MessageId == messageId)));
        }

        #region Registration and messages

        /// <summary>
        /// Registers the unit of the posted device XML to the token's account and hands the unit
        /// its own OAuth credentials. A unit of another account needs the Override header (1 add
        /// as active, 2 add as inactive); without it the answer is 409 with the overrides allowed.
        /// </summary>
        private HttpResponse Register(HttpRequest request)
        {
            var xml = DeviceXml.Parse(request.BodyText);
            return m_accounts.WithAccount(request, (accounts, account) =>
            {
                var device = m_store.Device(xml.UnitId);
                var overrideOption = request.Header("Override");
                if (device.OwnerUserId.HasValue && device.OwnerUserId != account.UserId && string.IsNullOrEmpty(overrideOption))
                {
                    return HttpResponse.Json(new JObject
                    {
                        ["error"] = new JObject
                        {
                            ["code"] = 409,
                            ["message"] = "The unit is registered to another account.",
                            ["type"] = "DeviceAssociatedWithOtherUserException",
                            ["overrides"] = new JArray(1, 2),
                        }
                    }, 409);
                }

                device.DeviceXml = request.BodyText;
                if (device.Status == "retired" && string.IsNullOrEmpty(overrideOption))
                {
                    m_store.Save(device);
                    return HttpResponse.Json(new JObject { ["deviceStatus"] = device.Status, ["hybrid"] = false });
                }

                device.OwnerUserId = account.UserId;
                device.Status = overrideOption == "2" ? "inactive" : "active";
                var consumerKey = "unit-" + xml.UnitId.ToString(CultureInfo.InvariantCulture);
                accounts.Consumers[consumerKey] = DataStore.NewSecret();
                if (device.Token != null)
                {
                    accounts.Tokens.Remove(device.Token);
                }

                device.Consumer = consumerKey;
                device.Token = DataStore.NewSecret();
                accounts.Tokens[device.Token] = new TokenData { Secret = DataStore.NewSecret(), UserId = account.UserId, Issued = DateTime.UtcNow };
                m_store.Save(device);
                return HttpResponse.Json(new JObject
                {
                    ["consumer"] = consumerKey,
                    ["secret"] = accounts.Consumers[consumerKey],
                    ["oauthToken"] = device.Token,
                    ["oauthTokenSecret"] = accounts.Tokens[device.Token].Secret,
                    ["deviceStatus"] = device.Status,
                    ["hybrid"] = false,
                });
            });
        }

        /// <summary>The unit's messages not yet received, each pointing at its file on this server.</summary>
        private HttpResponse Messages(DeviceState device)
        {
            var unit = m_store.Unit(device.UnitId);
            var messages = device.Messages.Where(x => x.Status != "received").Select(x => new JObject
            {
                ["messageId"] = x.MessageId,
                ["messageType"] = x.MessageType,
                ["messageStatus"] = x.Status,
                ["deviceId"] = device.UnitId,
                ["deviceName"] = unit == null ? string.Empty : unit.Model,
                ["wifiSetup"] = device.WifiSetup,
                ["deviceXmlDataType"] = x.DeviceXmlDataType,
                ["metaData"] = new JObject
                {
                    ["fileType"] = x.FileType,
                    ["messageUrl"] = string.Format(CultureInfo.InvariantCulture, "device-service/devicemessage/file/{0}", x.MessageId),
                    ["absolute"] = false,
                    ["messageName"] = x.MessageName,
                    ["groupName"] = x.GroupName,
                    ["priority"] = x.Priority,
                    ["metaDataId"] = x.MessageId,
                },
            });
            return HttpResponse.Json(new JObject { ["serviceHost"] = m_store.HttpBase, ["messages"] = new JArray(messages) });
        }

        /// <summary>Queues a file for the unit's next sync; used by the app store.</summary>
        public MessageData AddMessage(DeviceState device, MessageData message)
        {
            var folder = m_store.PathOf("devices");
            var used = Directory.Exists(folder)
                ? Directory.GetFiles(folder, "*.json").SelectMany(x => m_store.Read<DeviceState>("devices/" + Path.GetFileName(x)).Messages).Select(x => (long)x.MessageId)
                : new long[0];
            message.MessageId = (int)DataStore.NextId(used.Concat(device.Messages.Select(x => (long)x.MessageId)));
            device.Messages.Add(message);
            return message;
        }

        #endregion

        #region Uploads

        /// <summary>What the unit's data says it uploads, each data type to this server's upload service.</summary>
        private HttpResponse UploadSettings(long unitId)
        {
            var unit = m_store.Unit(unitId);
            if (unit == null)
            {
                return HttpResponse.NotFound("Unit " + unitId);
            }

            var response = new GetUnitUploadSettingsResponse
            {
                AuthenticationServiceUrl = m_store.HttpBase + "/oauth-service/oauth/preauthorized",
                DataTypes = unit.UploadDataTypes.Select(x => new UploadSettingsDataType
                {
                    DataTypeName = x.Name,
                    ShouldDelete = x.ShouldDelete,
                    ExpectedSources = x.ExpectedSources,
                    UploadLocations = new List<UploadSettingsUploadLocation>
                    {
                        new UploadSettingsUploadLocation
                        {
                            Url = string.Format(CultureInfo.InvariantCulture, "{0}/upload-service/upload/{1}/{2}", m_store.HttpBase, unitId, Uri.EscapeDataString(x.Name)),
                            RequiresAuthentication = x.RequiresAuthentication,
                            RequiresUserConsent = x.RequiresUserConsent,
                        }
                    },
                }).ToList(),
            };
            return HttpResponse.Text(200, Newtonsoft.Json.JsonConvert.SerializeObject(response), "application/json; charset=utf-8");
        }

        /// <summary>
        /// Keeps the posted file as uploads/&lt;unitId&gt;/&lt;uploadId&gt;_&lt;dataType&gt;.fit with its
        /// record in the unit's state. A file the unit already sent (same MD5) is refused with 409.
        /// A signed request must be signed right; an unsigned one is taken only where the unit's
        /// upload settings do not ask for authentication.
        /// </summary>
        private HttpResponse Upload(HttpRequest request, string[] rest)
        {
            long unitId = 0;
            if (rest.Length > 0)
            {
                long.TryParse(rest[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out unitId);
            }

            var dataType = rest.Length > 1 ? Uri.UnescapeDataString(rest[1]) : "unknown";
            lock (m_store.Lock)
            {
                var accounts = m_store.Accounts();
                long? owner = null;
                if (request.Header("Authorization") != null)
                {
                    var check = AccountApi.Verify(request, accounts, true);
                    if (!check.Ok)
                    {
                        return AccountApi.Unauthorized(check);
                    }

                    owner = check.Token.UserId;
                }
                else
                {
                    var unit = m_store.Unit(unitId);
                    var type = unit == null ? null : unit.UploadDataTypes.FirstOrDefault(x => x.Name == dataType);
                    if (type == null || type.RequiresAuthentication)
                    {
                        return AccountApi.Unauthorized(new OAuthResult { Error = "This upload needs a user's token." });
                    }
                }

                var device = m_store.Device(unitId);
                owner = owner ?? device.OwnerUserId;
                var md5 = string.Concat(System.Security.Cryptography.MD5.Create().ComputeHash(request.Body).Select(x => x.ToString("x2", CultureInfo.InvariantCulture)));
                var startTime = FitStartTime(request.Body);
                var duplicate = device.Uploads.FirstOrDefault(x => x.Md5 == md5);
                if (duplicate != null)
                {
                    return HttpResponse.Json(ImportResult(duplicate, request, false), 409);
                }

                var record = new UploadRecord
                {
                    UploadId = DataStore.NextId(device.Uploads.Select(x => x.UploadId)),
                    DataType = dataType,
                    Md5 = md5,
                    Size = request.Body.Length,
                    StartTime = startTime,
                    Owner = owner,
                    Received = DateTime.UtcNow,
                };
                record.StoredAs = string.Format(CultureInfo.InvariantCulture, "{0}/{1}_{2}.fit", unitId, record.UploadId, string.Concat(dataType.Where(char.IsLetterOrDigit)));
                var path = m_store.PathOf("uploads", record.StoredAs);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                System.IO.File.WriteAllBytes(path, request.Body);
                device.Uploads.Add(record);
                m_store.Save(device);

                var response = HttpResponse.Json(ImportResult(record, request, true), 201);
                response.Headers["Location"] = string.Format(CultureInfo.InvariantCulture, "{0}/upload-service/upload/status/{1}{2:D6}", m_store.HttpBase, unitId, record.UploadId);
                return response;
            }
        }

        private static JObject ImportResult(UploadRecord record, HttpRequest request, bool success)
        {
            var outcome = new JObject
            {
                ["internalId"] = record.UploadId,
                ["externalId"] = record.StartTime,
                ["messages"] = success ? new JArray() : new JArray(new JObject { ["code"] = 202, ["content"] = "Duplicate activity." }),
            };
            return new JObject
            {
                ["detailedImportResult"] = new JObject
                {
                    ["uploadId"] = record.UploadId,
                    ["owner"] = record.Owner,
                    ["processingTime"] = 0,
                    ["ipAddress"] = request.RemoteAddress,
                    ["fileName"] = record.StoredAs,
                    ["successes"] = success ? new JArray(outcome) : new JArray(),
                    ["failures"] = success ? new JArray() : new JArray(outcome),
                }
            };
        }

        /// <summary>status/&lt;unitId&gt;&lt;uploadId as 6 digits&gt;, as handed out in the upload's Location.</summary>
        private HttpResponse UploadStatus(long statusId)
        {
            lock (m_store.Lock)
            {
                var device = m_store.Device(statusId / 1000000);
                var record = device.Uploads.FirstOrDefault(x => x.UploadId == statusId % 1000000);
                if (record == null)
                {
                    return HttpResponse.NotFound("Upload " + statusId);
                }

                var result = ImportResult(record, new HttpRequest(), true);
                result["status"] = "SUCCESS";
                return HttpResponse.Json(result);
            }
        }

        /// <summary>The FIT file_id time_created as the client gives it (a FIT timestamp number), or null.</summary>
        private static string FitStartTime(byte[] data)
        {
            string startTime = null;
            try
            {
                using (var stream = new MemoryStream(data))
                {
                    var decoder = new Decode();
                    var broadcaster = new MesgBroadcaster();
                    decoder.MesgEvent += broadcaster.OnMesg;
                    decoder.MesgDefinitionEvent += broadcaster.OnMesgDefinition;
                    broadcaster.FileIdMesgEvent += (sender, e) => startTime = ((FileIdMesg)e.mesg).GetTimeCreated().GetTimeStamp().ToString(CultureInfo.InvariantCulture);
                    if (decoder.IsFIT(stream) && decoder.CheckIntegrity(stream))
                    {
                        decoder.Read(stream);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Not a readable FIT file: {0}", ex.Message);
            }

            return startTime;
        }

        /// <summary>
        /// Form deviceId and externalIds (start times); for each, the unit's upload with that start
        /// time as {"match": {"activityId": …}}, or {} for a new one.
        /// </summary>
        private HttpResponse Matches(HttpRequest request)
        {
            var form = request.Form;
            long unitId;
            long.TryParse(form["deviceId"], NumberStyles.Integer, CultureInfo.InvariantCulture, out unitId);
            return WithDevice(request, unitId, (account, device) =>
            {
                var matches = new JObject();
                foreach (var externalId in form.GetValues("externalIds") ?? new string[0])
                {
                    var upload = device.Uploads.FirstOrDefault(x => x.StartTime == externalId);
                    matches[externalId] = upload == null ? new JObject() : new JObject { ["match"] = new JObject { ["activityId"] = upload.UploadId } };
                }

                return HttpResponse.Json(new JObject { ["matches"] = matches });
            });
        }

        #endregion
    }
}
