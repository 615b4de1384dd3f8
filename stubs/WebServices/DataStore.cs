// Stand-in for the maker's web servers: access to the server's data folder (layout in Program.cs).
// Reads the JSON files on every request, so a test may change them while the server runs, and
// writes back what the server learns. One lock guards all reads and writes of the JSON files.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json;

namespace Dorleren.Cartography.Stubs.WebServices
{
    internal sealed class DataStore
    {
        private static readonly JsonSerializerSettings s_settings = new JsonSerializerSettings
        {
            Formatting = Formatting.Indented,
            NullValueHandling = NullValueHandling.Ignore,
            // The protobuf DTOs reused in the data are reference contracts; no $id in our files.
            PreserveReferencesHandling = PreserveReferencesHandling.None,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
        };

        private readonly ConcurrentDictionary<string, Tuple<long, DateTime, string>> m_md5Cache = new ConcurrentDictionary<string, Tuple<long, DateTime, string>>();

        public readonly object Lock = new object();

        public string Root { get; private set; }

        /// <summary>http://127.0.0.1:port, the base of the URLs the server hands out.</summary>
        public string HttpBase { get; set; }

        public DataStore(string root)
        {
            Root = Path.GetFullPath(root);
            Directory.CreateDirectory(Path.Combine(Root, "files"));
        }

        /// <summary>A path below the data folder; refuses anything that leads out of it.</summary>
        public string PathOf(params string[] parts)
        {
            var full = Path.GetFullPath(Path.Combine(new[] { Root }.Concat(parts.Select(x => x.Replace('\\', '/').TrimStart('/'))).ToArray()));
            if (!full.StartsWith(Root + Path.DirectorySeparatorChar, StringComparison.Ordinal) && full != Root)
            {
                throw new UnauthorizedAccessException("Outside the data folder: " + string.Join("/", parts));
            }

            return full;
        }

        public T Read<T>(string relativePath) where T : class, new()
        {
            var path = PathOf(relativePath);
            return File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path), s_settings) ?? new T() : new T();
        }

        public T ReadOrNull<T>(string relativePath) where T : class
        {
            var path = PathOf(relativePath);
            return File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path), s_settings) : null;
        }

        public void Write(string relativePath, object value)
        {
            var path = PathOf(relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var temp = path + ".tmp";
            File.WriteAllText(temp, JsonConvert.SerializeObject(value, s_settings));
            if (File.Exists(path))
            {
                File.Delete(path);
            }

            File.Move(temp, path);
        }

        public static string ToJson(object value)
        {
            return JsonConvert.SerializeObject(value, s_settings);
        }

        public UnitData Unit(long unitId)
        {
            return ReadOrNull<UnitData>(string.Format(CultureInfo.InvariantCulture, "units/{0}.json", unitId));
        }

        public IEnumerable<UnitData> AllUnits()
        {
            var folder = PathOf("units");
            if (!Directory.Exists(folder))
            {
                return new UnitData[0];
            }

            return Directory.GetFiles(folder, "*.json").Select(x => ReadOrNull<UnitData>("units/" + Path.GetFileName(x))).Where(x => x != null).ToList();
        }

        public DeviceState Device(long unitId)
        {
            var state = Read<DeviceState>(DevicePath(unitId));
            state.UnitId = unitId;
            return state;
        }

        public void Save(DeviceState state)
        {
            Write(DevicePath(state.UnitId), state);
        }

        private static string DevicePath(long unitId)
        {
            return string.Format(CultureInfo.InvariantCulture, "devices/{0}.json", unitId);
        }

        public AccountsData Accounts()
        {
            return Read<AccountsData>("accounts.json");
        }

        public void Save(AccountsData accounts)
        {
            Write("accounts.json", accounts);
        }

        /// <summary>The full path of a file below files/, or null when there is none.</summary>
        public string ServedFile(string relativePath)
        {
            if (string.IsNullOrEmpty(relativePath))
            {
                return null;
            }

            var path = PathOf("files", relativePath);
            return File.Exists(path) ? path : null;
        }

        /// <summary>Size and lower-case hex MD5 of a file below files/; throws when it is missing.</summary>
        public Tuple<long, string> FileFacts(string relativePath)
        {
            var path = ServedFile(relativePath);
            if (path == null)
            {
                throw new FileNotFoundException("The data folder has no files/" + relativePath);
            }

            var info = new FileInfo(path);
            var cached = m_md5Cache.GetOrAdd(path, p => Tuple.Create(-1L, DateTime.MinValue, string.Empty));
            if (cached.Item1 != info.Length || cached.Item2 != info.LastWriteTimeUtc)
            {
                cached = Tuple.Create(info.Length, info.LastWriteTimeUtc, Md5(path));
                m_md5Cache[path] = cached;
            }

            return Tuple.Create(info.Length, cached.Item3);
        }

        public static string Md5(string path)
        {
            using (var md5 = MD5.Create())
            using (var stream = File.OpenRead(path))
            {
                return string.Concat(md5.ComputeHash(stream).Select(x => x.ToString("x2", CultureInfo.InvariantCulture)));
            }
        }

        /// <summary>Path of a file below files/ as a URL path, each segment escaped.</summary>
        public static string EscapePath(string relativePath)
        {
            return string.Join("/", relativePath.Replace('\\', '/').TrimStart('/').Split('/').Select(Uri.EscapeDataString));
        }

        /// <summary>Absolute URL of a file below files/, or null when none is named.</summary>
        public string FileUrl(string relativePath)
        {
            return string.IsNullOrEmpty(relativePath) ? null : HttpBase + "/files/" + EscapePath(relativePath);
        }

        /// <summary>A new number one above the highest in use.</summary>
        public static long NextId(IEnumerable<long> used, long first = 1)
        {
            var list = used.ToList();
            return list.Count == 0 ? first : Math.Max(first, list.Max() + 1);
        }

        public static string NewSecret()
        {
            var bytes = new byte[20];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(bytes);
            }

            return string.Concat(bytes.Select(x => x.ToString("x2", CultureInfo.InvariantCulture)));
        }
    }
}
