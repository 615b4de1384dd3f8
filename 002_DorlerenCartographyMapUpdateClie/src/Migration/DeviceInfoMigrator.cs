/*
 * Moves device records left by earlier installs into CoreService, each public method reading one
 * legacy source. Lifetime-uninstall folders, a pre-2.3 Express config file, and Express Fit USB
 * and ANT Agent device folders are read, and each device is handed to CoreService. Per-device
 * failures are logged and skipped, so one bad device does not stop the rest. The first two sources
 * are deleted after the pass. The last two are guarded by saved settings flags so they run once.
 * Devices that have a stored OAuth token are also registered and have account and profile data
 * requested.
 */
namespace Dorleren.Cartography.MapUpdate.Client.renu.Migration
{
	#region Using Directives

	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Xml.Linq;
	using Dorleren.Cartography.MapUpdate.Client.Core;
	using Dorleren.Cartography.MapUpdate.CoreLibrary;
	using Dorleren.Cartography.MapUpdate.CoreLibrary.OAuth;
	using Dorleren.Cartography.MapUpdate.CoreLibrary.Sync;
	using Dorleren.Cartography.MapUpdate.Device.DataTypes;
	using Dorleren.Cartography.MapUpdate.GLib;
	using Dorleren.Cartography.MapUpdate.GLib.IO;
	using Dorleren.Cartography.MapUpdate.GLib.Logging;

	using Express = global::Dorleren.Cartography.MapUpdate.Client.Core;

	#endregion Using Directives

	public static class DeviceInfoMigrator
	{
		/// <summary>
		/// Reads a "unitId,name" friendly-name file into a map, then migrates each device folder's
		/// XML, attaching the mapped name when one exists.
		/// </summary>
		public static void MigrateLifetimeDevices()
		{
			if (!Directory.Exists(Express::Constants.LifetimeConfigPath))
			{
				return;
			}

			GLog.Info("Migrating devices from lifetime uninstall.");
			var nameMap = new Dictionary<string, string>();
			if (File.Exists(Express::Constants.LifetimeFriendlyNameFile))
			{
				try
				{
					var lines = File.ReadAllLines(Express::Constants.LifetimeFriendlyNameFile);
					foreach (var line in lines)
					{
						// A name containing a comma splits into more than two items, so that line
						// is logged and skipped. For example, "1234,Bike,Left" gives three items.
						var items = line.Split(new[] { ',' });
						if (items.Length == 2)
						{
							// A repeated unit id keeps the last name listed for it.
							nameMap[items[0]] = items[1];
						}
						else
						{
							GLog.Warning("Unable to parse friendly name from lifetime config file: {0}", line);
						}
					}
				}
				catch (IOException ex)
				{
					GLog.Warning("Unable to parse friendly names from lifetime config file: {0}", Express::Constants.LifetimeFriendlyNameFile);
					GLog.Warning(ex);
				}
			}
			else
			{
				GLog.Warning("Lifetime friendly name file does not exist: {0}. Skipping.", Express::Constants.LifetimeFriendlyNameFile);
			}

			var deviceDirectories = Directory.GetDirectories(Express::Constants.LifetimeConfigPath);
			foreach (var deviceDirectory in deviceDirectories)
			{
				var configFile = Path.Combine(deviceDirectory, "Dorleren\\DorlerenDevice.xml");
				try
				{
					var deviceXml = XElement.Load(configFile);
					// Takes the first element named Id anywhere in the XML, case-insensitively. If
					// there is none, First throws and the catch below logs and skips the device.
					var unitId = deviceXml.Descendants().First(x => x.Name.LocalName.EqualsIgnoreCase("Id")).ParseValue<long>();
					string name;
					// Keys are matched as decimal text, so "1234" matches but "01234" does not.
					// With no match, name stays null.
					nameMap.TryGetValue(unitId.ToString(), out name);

					CoreService.Instance.MigrateXmlDevice(unitId, deviceXml.ToString(), name, CoreDeviceRegistrationState.Unknown);
				}
				catch (Exception ex)
				{
					GLog.Warning("Unable to migrate lifetime device: {0}", configFile);
					GLog.Warning(ex);
				}
			}

			// Now that the devices have been migrated we can delete the lifetime config directory
			try
			{
				// Deletes recursively even when some devices failed above, so those devices are
				// not attempted again on a later run.
				Directory.Delete(Express::Constants.LifetimeConfigPath, true);
			}
			catch (IOException ex)
			{
				GLog.Warning("Unable to delete lifetime uninstall config directory: {0}", Express::Constants.LifetimeConfigPath);
				GLog.Warning(ex);
			}
		}

		/// <summary>
		/// Reads Device elements from the old config file. Each becomes a device with no XML and a
		/// registration state derived from its email and marketing flags.
		/// </summary>
		public static void MigrateExpressDevicesFromPreV2_3()
		{
			var configFile = Express::Constants.ConfigFilePath;

			if (!File.Exists(configFile))
			{
				return;
			}

			GLog.Info("Migrating devices from pre-2.3 Express configuration.");

			IEnumerable<XElement> deviceElements;

			try
			{
				var doc = XElement.Load(configFile);
				// The filter is lazy over the already-loaded tree, so only the Load call itself
				// can throw here.
				deviceElements = doc.Descendants().Where(x => x.Name.LocalName.EqualsIgnoreCase("Device"));
			}
			catch (Exception ex)
			{
				GLog.Warning("Unable to load pre-2.3 Express configuration file: {0}", configFile);
				GLog.Warning(ex);
				return;
			}

			foreach (var deviceElement in deviceElements)
			{
				var unitId = deviceElement.ParseElementAnyNS<long>("UnitId");
				var friendlyName = deviceElement.ParseElementAnyNS<string>("FriendlyName");
				var regEmail = deviceElement.ParseElementAnyNS<string>("RegistrationEmail");
				var mktgInfo = deviceElement.ParseElementAnyNS<bool>("MarketingInfoAccepted");
				// Only an empty email with marketing not accepted gives Postponed; an email
				// or accepted marketing info gives Registered.
				var regState = string.IsNullOrEmpty(regEmail) && !mktgInfo ? CoreDeviceRegistrationState.Postponed : CoreDeviceRegistrationState.Registered;

				try
				{
					// No device XML exists in this format, so null is passed and only the id, name
					// and state carry over.
					CoreService.Instance.MigrateXmlDevice(unitId, null, friendlyName, regState);
				}
				catch (Exception ex)
				{
					GLog.Warning("Unable to migrate pre-2.3 Express device: {0}", unitId);
					GLog.Warning(ex);
				}
			}

			try
			{
				// The file is removed even if some devices failed, so this migration runs at most
				// once per file.
				File.Delete(configFile);
			}
			catch (IOException ex)
			{
				GLog.Warning("Unable to delete pre-2.3 Express configuration file: {0}", configFile);
				GLog.Warning(ex);
			}
		}

		/// <summary>
		/// USB devices are migrated before ANT devices. Each path is skipped when its folder is
		/// absent.
		/// </summary>
		public static void MigrateAntAgentExpressFitDevices()
		{
			var expressFitUsbDevicesPath = Express::Constants.ExpressFitDeviceDirectory;
			if (Directory.Exists(expressFitUsbDevicesPath))
			{
				MigrateExpressFitUsbDevices(expressFitUsbDevicesPath);
			}

			var antAgentDevicesPath = Express::Constants.AntAgentDeviceDirectory;
			if (Directory.Exists(antAgentDevicesPath))
			{
				MigrateExpressFitAntDevices(antAgentDevicesPath);
			}
		}

		/// <summary>
		/// Migrates only USB device folders whose XML lists a FIT data type. Token migration and
		/// Connect registration run only when a token file exists and is non-empty.
		/// </summary>
		private static void MigrateExpressFitUsbDevices(string usbDevicesPath)
		{
			if (Properties.Settings.Default.IsGEFMigrated)
			{
				return;
			}

			// Set this setting now so we don't create a loop with the CoreLibrary logic that recreates these deleted devices
			Properties.Settings.Default.IsGEFMigrated = true;
			Properties.Settings.Default.Save();

			GLog.Info("Migrating USB devices from Express Fit.");

			var usbDevicesRoot = new DirectoryInfo(usbDevicesPath);
			foreach (var deviceDirectory in usbDevicesRoot.EnumerateDirectories())
			{
				var deviceXmlPath = GPath.SafeCombine(deviceDirectory.FullName, "DorlerenDevice.xml");
				if (!File.Exists(deviceXmlPath))
				{
					GLog.Info(@"No device xml exists at path {0}. Skipping migration...", deviceXmlPath);
					continue;
				}

				XElement deviceXml;
				try
				{
					deviceXml = XElement.Load(deviceXmlPath);
				}
				catch (Exception ex)
				{
					GLog.Warning("Unable to load device xml file: {0}", deviceDirectory.FullName);
					GLog.Warning(ex);
					continue;
				}

				// Devices without a FIT_TYPE_ entry under MassStorageMode are left unmigrated.
				if (!HasFitDataType(deviceXml))
				{
					continue;
				}

				var unitId = deviceXml.ParseElementAnyNS<long>("Id");
				var displayName = deviceXml.ParseElementAnyNS<string>("DisplayName");

				var oauthTokenPath = GPath.SafeCombine(deviceDirectory.FullName, "GCAuthorizationToken.bin");
				var jsonOauthToken = string.Empty;
				if (File.Exists(oauthTokenPath))
				{
					// NUL characters are trimmed from both ends of the token text, so a file
					// holding only padding is treated as empty.
					jsonOauthToken = File.ReadAllText(oauthTokenPath).Trim('\0');
				}

				try
				{
					var coreService = CoreService.Instance;
					coreService.MigrateXmlDevice(unitId, deviceXml.ToString(), displayName, CoreDeviceRegistrationState.Unknown);
					// A device with no token is still migrated but is not registered with Connect.
					if (string.IsNullOrEmpty(jsonOauthToken))
					{
						continue;
					}

					// The legacy JSON token is converted first. The result is stored for the unit
					// before registration and the account and profile requests, which use that
					// unit id.
					var newOauthToken = coreService.MigrateOAuthToken(jsonOauthToken);
					coreService.SetOAuthData(unitId, newOauthToken);
					coreService.BeginRegisterDeviceWithConnect(unitId);
					coreService.GetConnectAccount(unitId);
					coreService.BeginRetrievingSocialProfileFromServer(unitId);
				}
				catch (Exception ex)
				{
					GLog.Warning("Unable to migrate Express Fit USB device: {0}", unitId);
					GLog.Warning(ex);
				}
			}
		}

		/// <summary>
		/// Migrates ANT devices, choosing a storage type and capability source per device, and
		/// needs ANTDeviceKey.bin for each one. The OAuth steps run only after the device itself
		/// was migrated.
		/// </summary>
		private static void MigrateExpressFitAntDevices(string antDevicesPath)
		{
			if (Properties.Settings.Default.IsGAAMigrated)
			{
				return;
			}

			// Set this setting now so we don't create a loop with the CoreLibrary logic that recreates these deleted devices
			Properties.Settings.Default.IsGAAMigrated = true;
			Properties.Settings.Default.Save();

			GLog.Info("Migrating ANT devices from ANT Agent/Express Fit.");

			var antDevicesRoot = new DirectoryInfo(antDevicesPath);
			foreach (var deviceDirectory in antDevicesRoot.EnumerateDirectories())
			{
				var deviceXmlPath = GPath.SafeCombine(deviceDirectory.FullName, "DorlerenDevice.xml");
				if (!File.Exists(deviceXmlPath))
				{
					GLog.Info(@"No device xml exists at path {0}. Skipping migration...", deviceXmlPath);
					continue;
				}

				XElement document;
				try
				{
					document = XElement.Load(deviceXmlPath);
				}
				catch (Exception ex)
				{
					GLog.Warning("Unable to load device information file: {0}", deviceDirectory.FullName);
					GLog.Warning(ex);
					continue;
				}

				var unitId = document.ParseElementAnyNS<long>("Id");
				var displayName = document.ParseElementAnyNS<string>("DisplayName");

				// Check if this device supports fit files
				var supportsFit = HasFitDataType(document);
				string capabilitiesPath = null;
				DeviceMountPoint.StorageType storageType;
				// FIT-capable devices use ConnectIQ storage with bytes from
				// DeviceCapabilities.FIT. Otherwise a DorlerenMode section selects DorlerenModeAnt
				// with the XML file's own bytes. Anything else is skipped.
				if (supportsFit)
				{
					storageType = DeviceMountPoint.StorageType.ConnectIQ;
					capabilitiesPath = GPath.SafeCombine(deviceDirectory.FullName, "DeviceCapabilities.FIT");
					if (!File.Exists(capabilitiesPath))
					{
						GLog.Info("No fit file exists for unit id {0}. Skipping migration...", unitId);
						continue;
					}
				}
				else if (HasDorlerenModeSection(document))
				{
					storageType = DeviceMountPoint.StorageType.DorlerenModeAnt;
					capabilitiesPath = deviceXmlPath;
				}
				else
				{
					// This device cannot function on Express so there is no need to migrate it
					continue;
				}

				try
				{
					// A missing capabilities or key file throws here, and the catch skips the
					// device along with its token.
					var capabilitiesBytes = File.ReadAllBytes(capabilitiesPath);
					var antKeyPath = GPath.SafeCombine(deviceDirectory.FullName, "ANTDeviceKey.bin");
					var antKeyBytes = File.ReadAllBytes(antKeyPath);

					CoreService.Instance.MigrateAntDevice(unitId, storageType, capabilitiesBytes, antKeyBytes, displayName, CoreDeviceRegistrationState.Unknown);
				}
				catch (Exception ex)
				{
					GLog.Warning("Unable to migrate ANT device: {0}", unitId);
					GLog.Warning(ex);
					// Skipping here keeps OAuth data from being set for a unit that was never
					// migrated.
					continue;
				}

				var oauthTokenPath = GPath.SafeCombine(deviceDirectory.FullName, "GCAuthorizationToken.bin");
				var jsonOauthToken = string.Empty;
				if (File.Exists(oauthTokenPath))
				{
					jsonOauthToken = File.ReadAllText(oauthTokenPath).Trim('\0');
				}

				if (string.IsNullOrEmpty(jsonOauthToken))
				{
					continue;
				}

				try
				{
					var coreService = CoreService.Instance;
					var newOauthToken = coreService.MigrateOAuthToken(jsonOauthToken);
					coreService.SetOAuthData(unitId, newOauthToken);
					coreService.BeginRegisterDeviceWithConnect(unitId);
					coreService.GetConnectAccount(unitId);
					coreService.BeginRetrievingSocialProfileFromServer(unitId);
				}
				catch (Exception ex)
				{
					GLog.Warning("Unable to migrate Express Fit USB device: {0}", unitId);
					GLog.Warning(ex);
				}
			}
		}

		private static bool HasDorlerenModeSection(XElement deviceXml)
		{
			// Presence is enough: an empty DorlerenMode element still counts.
			var dorlerenModeElement = deviceXml.ElementAnyNS("DorlerenMode");
			return dorlerenModeElement != null;
		}

		private static bool HasFitDataType(XElement deviceXml)
		{
			// Looks at each direct child of MassStorageMode for a Name child with a case-sensitive
			// FIT_TYPE_ prefix. For example, MassStorageMode > DataType > Name "FIT_TYPE_4" gives
			// true. A missing MassStorageMode gives false.
			var massStorageElement = deviceXml.ElementAnyNS("MassStorageMode");
			return massStorageElement != null &&
					massStorageElement.Elements().Select(x => x.ElementAnyNS("Name")).Any(x => x != null && x.Value.StartsWith("FIT_TYPE_"));
		}
	}
}
