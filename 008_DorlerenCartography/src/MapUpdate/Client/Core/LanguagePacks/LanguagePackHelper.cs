/*
 * Keeps track of which language packs a device has, stores them in a small text file on the device
 * and reports the list to the Core service. The file holds the primary locale, a colon, then the
 * other locales separated by commas, e.g. "en:de,fr". It lives under the first prom file's folder,
 * or under the default folder when there is none. The state sits in two static fields shared by
 * every caller and device: Add reads the file to refresh them, changes them and rewrites the file,
 * while Set resets them first. Set, Add and Clear report to CoreService only after their file step
 * succeeds; Get reports only when the device's list differs. Locale codes are normalized and given
 * display names through one lookup table.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dorleren.Cartography.MapUpdate.Client.Core.Device;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;
using Dorleren.Cartography.MapUpdate.Device.IO;
using Dorleren.Cartography.MapUpdate.GLib.Logging;

namespace Dorleren.Cartography.MapUpdate.Client.Core.LanguagePacks
{
	public static class LanguagePackHelper
	{
		/// <summary>
		/// Maps lowercase, underscore-separated locale codes to display names from resources.
		/// NormalizeLocale uses its keys to decide which codes are known, and GetFriendlyLocale
		/// uses its values. Both "pt" and "pt_pt" map to the same name.
		/// </summary>
		private static readonly Dictionary<string, string> s_localesToLanguage = new Dictionary<string, string>
		{
			{"af", Properties.Resources.LangAF},
			{"ar", Properties.Resources.LangAR},
			{"bg", Properties.Resources.LangBG},
			{"ca", Properties.Resources.LangCA},
			{"cs", Properties.Resources.LangCS},
			{"da", Properties.Resources.LangDA},
			{"de", Properties.Resources.LangDE},
			{"el", Properties.Resources.LangEL},
			{"en", Properties.Resources.LangEN},
			{"es", Properties.Resources.LangES},
			{"et", Properties.Resources.LangET},
			{"fa", Properties.Resources.LangFA},
			{"fi", Properties.Resources.LangFI},
			{"fr", Properties.Resources.LangFR},
			{"he", Properties.Resources.LangHE},
			{"hr", Properties.Resources.LangHR},
			{"hu", Properties.Resources.LangHU},
			{"id", Properties.Resources.LangID},
			{"is", Properties.Resources.LangIS},
			{"it", Properties.Resources.LangIT},
			{"ja", Properties.Resources.LangJA},
			{"ko", Properties.Resources.LangKO},
			{"lb", Properties.Resources.LangLB},
			{"lt", Properties.Resources.LangLT},
			{"lv", Properties.Resources.LangLV},
			{"ms", Properties.Resources.LangMS},
			{"nb", Properties.Resources.LangNB},
			{"nl", Properties.Resources.LangNL},
			{"nn", Properties.Resources.LangNN},
			{"no", Properties.Resources.LangNO},
			{"pl", Properties.Resources.LangPL},
			{"pt", Properties.Resources.LangPT},
			{"pt_br", Properties.Resources.LangPT_BR},
			{"pt_pt", Properties.Resources.LangPT},
			{"ro", Properties.Resources.LangRO},
			{"ru", Properties.Resources.LangRU},
			{"sk", Properties.Resources.LangSK},
			{"sl", Properties.Resources.LangSL},
			{"sr", Properties.Resources.LangSR},
			{"sv", Properties.Resources.LangSV},
			{"th", Properties.Resources.LangTH},
			{"tr", Properties.Resources.LangTR},
			{"zh_cn", Properties.Resources.LangZH_CN},
			{"zh_tw", Properties.Resources.LangZH_TW},
		};

		/// <summary>
		/// Fallback folder for the language pack file when no prom file with a path is found; it is
		/// combined with LPFileName.
		/// </summary>
		private const string DefaultLPFilePath = ".system";
		private const string LPFileName = "express_lang_packs";

		/// <summary>
		/// Shared by all devices. ReadLangPackFile replaces these only when it finds and reads a
		/// file, so values left from an earlier device can remain when no file exists.
		/// </summary>
		private static string s_primaryLocale;
		private static HashSet<string> s_locales = new HashSet<string>();

		public static void SetLanguagePack(IClientDevice device, IDeviceIO deviceIO, string locale)
		{
			// Starts from an empty set, so the written file is just the locale and a colon, e.g.
			// "de:". s_locales stays empty until the file is read back.
			s_locales.Clear();
			s_primaryLocale = locale;

			if (!WriteLangPackFile(device, deviceIO))
			{
				return;
			}

			try
			{
				// Reached only after a successful write; a Core service failure is logged and the
				// file stays written.
				CoreService.Instance.SetDeviceLanguagePacks(device.UnitID, new List<string> { locale });
			}
			catch (CoreException ex)
			{
				GLog.Error("AddLanguagePack: Failed to set language packs on Core Service");
				GLog.Error(ex);
			}
		}

		public static void AddLanguagePack(IClientDevice device, IDeviceIO deviceIO, string locale)
		{
			// Refreshes the static state from the device file so the new locale joins the packs
			// already there; adding a locale already present leaves the set unchanged.
			ReadLangPackFile(device, deviceIO);
			s_locales.Add(locale);

			if(!WriteLangPackFile(device, deviceIO))
			{
				return;
			}

			try
			{
				// Sends the whole set, primary included, e.g. {en, de, fr} after adding fr to a
				// file reading "en:de".
				CoreService.Instance.SetDeviceLanguagePacks(device.UnitID, s_locales.ToList());
			}
			catch (CoreException ex)
			{
				GLog.Error("AddLanguagePack: Failed to set language packs on Core Service");
				GLog.Error(ex);
			}
		}

		public static HashSet<string> GetLanguagePacks(IClientDevice device, IDeviceIO deviceIO)
		{
			ReadLangPackFile(device, deviceIO);
			// SequenceEqual compares in enumeration order, so the Core service is updated when the
			// device's list is null, has other entries, or lists the same entries in another
			// order.
			if (device.LanguagePacks == null || !s_locales.SequenceEqual(device.LanguagePacks))
			{
				try
				{
					CoreService.Instance.SetDeviceLanguagePacks(device.UnitID, s_locales.ToList());
				}
				catch (CoreException ex)
				{
					GLog.Error("GetLanguagePack: Failed to set language packs on Core Service");
					GLog.Error(ex);
				}
			}

			// Without a primary locale a new empty set is returned; otherwise the caller gets the
			// shared static set itself, which later calls may change or replace.
			return string.IsNullOrEmpty(s_primaryLocale) ? new HashSet<string>() : s_locales;
		}

		public static void ClearLanguagePacks(IClientDevice device, IDeviceIO deviceIo)
		{
			if (device.MountPoint == null)
			{
				GLog.Error("ClearLanguagePacks - MountPoint is null");
				return;
			}

			try
			{
				// A null location means no file exists in either place; nothing is deleted and the
				// state is still reset.
				var filePath = GetLanguagePackFileLocation(device, deviceIo);
				if (!string.IsNullOrWhiteSpace(filePath))
				{
					deviceIo.SafelyDeleteFileInternal(device.MountPoint, filePath);
				}
			}
			catch (IOException ex)
			{
				GLog.Error("Failed to delete the language pack file from the device");
				GLog.Error(ex);
				// On a failed delete, the static state and the Core service are left unchanged.
				return;
			}

			s_locales = new HashSet<string>();
			s_primaryLocale = null;

			try
			{
				CoreService.Instance.SetDeviceLanguagePacks(device.UnitID, new List<string>());
			}
			catch (CoreException ex)
			{
				GLog.Error("GetLanguagePack: Failed to clear language packs on Core Service");
				GLog.Error(ex);
			}
		}

		public static string NormalizeLocale(string fullLocale)
		{
			if (fullLocale != null)
			{
				// Dashes become underscores so culture names match the table's keys. The lookup
				// ignores case, but the returned string keeps the caller's casing, e.g. "zh-CN"
				// returns "zh_CN".
				fullLocale = fullLocale.Replace('-', '_');

				if (s_localesToLanguage.ContainsKey(fullLocale.ToLowerInvariant()))
				{
					return fullLocale;
				}

				// Unknown regional codes fall back to their two-letter language: "de-AT" becomes
				// "de_AT", misses the table, and returns "de". Anything still unknown, and null
				// input, yields null.
				if (fullLocale.Length > 2)
				{
					fullLocale = fullLocale.Substring(0, 2);
					if (s_localesToLanguage.ContainsKey(fullLocale.ToLowerInvariant()))
					{
						return fullLocale;
					}
				}
			}

			return null;
		}

		public static string GetFriendlyLocale(string value)
		{
			if (value == null)
			{
				return string.Empty;
			}

			string result;
			// The lookup ignores case, e.g. "PT_BR" finds pt_br; a code not in the table, such as
			// "xx", is returned unchanged.
			if (s_localesToLanguage.TryGetValue(value.ToLowerInvariant(), out result))
			{
				return result;
			}

			return value;
		}

		private static bool WriteLangPackFile(IClientDevice device, IDeviceIO deviceIO)
		{
			if (device.MountPoint == null)
			{
				GLog.Error("WriteLangPackFile - MountPoint is null");
				return false;
			}

			string langaugePackLocation = null;
			// The write location depends only on whether a prom file with a path exists, unlike
			// GetLanguagePackFileLocation, which also checks that the file is already there.
			var promFile = Utilities.GetPromFiles(device).FirstOrDefault();
			if (promFile != null && !string.IsNullOrWhiteSpace(promFile.FilePath))
			{
				langaugePackLocation = System.IO.Path.Combine(promFile.FilePath, LPFileName);
			}
			else
			{
				langaugePackLocation = System.IO.Path.Combine(DefaultLPFilePath, LPFileName);
			}

			try
			{
				// Removes the old file first; SafelyDeleteFileInternal ignores a missing file.
				deviceIO.SafelyDeleteFileInternal(device.MountPoint, langaugePackLocation);

				// The primary is dropped from the extras so it is not written twice: primary "en"
				// with set {en, de, fr} gives "en:de,fr".
				var extraLang = new HashSet<string>(s_locales);
				extraLang.Remove(s_primaryLocale);
				string lpBlock = string.Format("{0}:{1}", s_primaryLocale, string.Join(",", extraLang));

				var transObjLang = TransferObject.CreateDataTransferObject(lpBlock, langaugePackLocation, TransferObject.StorageLocation.Internal);
				deviceIO.TransferFileToDevice(device.MountPoint, transObjLang, null);
			}
			catch (IOException ex)
			{
				GLog.Error("Failed to write language packs to the device");
				GLog.Error(ex);
				// Returning false stops the callers from reporting to the Core service.
				return false;
			}

			return true;
		}

		private static void ReadLangPackFile(IClientDevice device, IDeviceIO deviceIO)
		{
			if (device.MountPoint == null)
			{
				GLog.Error("ReadLangPackFile - MountPoint is null");
				return;
			}

			var langaugePackLocation = GetLanguagePackFileLocation(device, deviceIO);
			if (langaugePackLocation == null)
			{
				return;
			}

			try
			{
				using (StreamReader rd = new StreamReader(deviceIO.ReadFileInternal(device.MountPoint, langaugePackLocation, null)))
				{
					var result = rd.ReadToEnd();
					// The set is replaced only after the whole file has been read, so a failed
					// read leaves the previous set in place.
					s_locales = new HashSet<string>();

					string locales;
					// With a colon, the first part is the primary and is added to the set. Without
					// one, the whole text is a comma list and s_primaryLocale keeps its earlier
					// value.
					if (result.Contains(':'))
					{
						var lpBlocks = result.Split(':');
						s_primaryLocale = lpBlocks[0];
						s_locales.Add(s_primaryLocale);
						locales = lpBlocks[1];
					}
					else
					{
						locales = result;
					}

					// RemoveEmptyEntries keeps a file such as "en:" from adding an empty locale.
					foreach (var locale in locales.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
					{
						s_locales.Add(locale);
					}
				}
			}
			catch (FileNotFoundException)
			{
				// FileNotFoundException derives from IOException, so it must be caught first; a
				// missing file is not an error and leaves the state alone.
				GLog.Info("No language packs previously installed on this device.");
				return;
			}
			catch (IOException ex)
			{
				GLog.Error("Failed to read the language packs from the device");
				GLog.Error(ex);

				try
				{
					// Any other read failure deletes the file so the next write starts fresh; a
					// failed delete is only logged.
					deviceIO.SafelyDeleteFileInternal(device.MountPoint, langaugePackLocation);
				}
				catch (IOException ex2)
				{
					GLog.Error("Failed to delete the language packs from the device");
					GLog.Error(ex2);
				}
			}
		}

		private static string GetLanguagePackFileLocation(IClientDevice device, IDeviceIO deviceIO)
		{
			if (device.MountPoint == null)
			{
				// Throws rather than returning null for a missing mount point, so callers either
				// check MountPoint first or catch IOException.
				throw new IOException("GetLanguagePackFileLocation - MountPoint is null");
			}

			// Prefers an existing file in the first prom file's folder, then an existing file in
			// the default folder. Returns null when neither exists.
			var firstPromFile = Utilities.GetPromFiles(device).FirstOrDefault();
			if (firstPromFile != null && !string.IsNullOrWhiteSpace(firstPromFile.FilePath))
			{
				var actualLangaugePackLocation = System.IO.Path.Combine(firstPromFile.FilePath, LPFileName);

				if (deviceIO.FileExistsInternal(device.MountPoint, actualLangaugePackLocation))
				{
					return actualLangaugePackLocation;
				}
			}

			var defaultLanguagePackLocation = System.IO.Path.Combine(DefaultLPFilePath, LPFileName);

			if (deviceIO.FileExistsInternal(device.MountPoint, defaultLanguagePackLocation))
			{
				return defaultLanguagePackLocation;
			}

			return null;
		}
	}

	internal static class DeviceIOExtensions
	{
		public static void SafelyDeleteFileInternal(this IDeviceIO deviceIO, DeviceMountPoint mp, string file)
		{
			try
			{
				// Only FileNotFoundException is swallowed, which makes deleting a missing file a
				// no-op; other exceptions reach the caller.
				deviceIO.DeleteFileInternal(mp, file);
			}
			catch (FileNotFoundException)
			{
			}
		}
	}

	/// <summary>
	/// Wraps a software update DTO as a language file. Key is copied once in the constructor, so
	/// assigning a different Dto later does not change Key.
	/// </summary>
	public class SoftwareLanguageFile : ILanguageFile
	{
		public SoftwareLanguageFile(Dorleren.Cartography.MapUpdate.CoreLibrary.CoreSoftwareUpdateDto dto)
		{
			Dto = dto;
			Key = dto.Key;
		}

		public LanguageFileState State { get; set; }

		public string Key { get; private set; }

		public CoreSoftwareUpdateDto Dto { get; set; }
	}
}
