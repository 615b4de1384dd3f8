using System.Globalization;
using System.Resources;

namespace Dorleren.Cartography.MapUpdate.Client.Core.Properties
{
    /// <summary>
    /// Strongly-typed access to the texts in Resources.resx, looked up for Culture (the current UI
    /// culture when null) and falling back to the neutral texts.
    /// </summary>
    public static class Resources
    {
        private static ResourceManager s_resourceManager;

        public static ResourceManager ResourceManager
        {
            get
            {
                if (s_resourceManager == null)
                {
                    s_resourceManager = new ResourceManager("Dorleren.Cartography.MapUpdate.Client.Core.Properties.Resources", typeof(Resources).Assembly);
                }
                return s_resourceManager;
            }
        }

        public static CultureInfo Culture { get; set; }

        /// <summary>Phase text while the device's files are backed up before an install.</summary>
        public static string BackingUp { get { return ResourceManager.GetString("BackingUp", Culture); } }

        /// <summary>Display name of a device backup operation.</summary>
        public static string Backup { get { return ResourceManager.GetString("Backup", Culture); } }

        /// <summary>Phase text while a map update is built.</summary>
        public static string Building { get { return ResourceManager.GetString("Building", Culture); } }

        /// <summary>The cancel button/link.</summary>
        public static string Cancel { get { return ResourceManager.GetString("Cancel", Culture); } }

        /// <summary>Phase text while an update is configured for the device.</summary>
        public static string Configuring { get { return ResourceManager.GetString("Configuring", Culture); } }

        /// <summary>Install location choice: maps on the computer only.</summary>
        public static string ComputerOnly { get { return ResourceManager.GetString("ComputerOnly", Culture); } }

        /// <summary>Install location choice: maps on the device and on the computer.</summary>
        public static string DeviceAndComputer { get { return ResourceManager.GetString("DeviceAndComputer", Culture); } }

        /// <summary>Message of DeviceDisconnectedException.</summary>
        public static string DeviceDisconnected { get { return ResourceManager.GetString("DeviceDisconnected", Culture); } }

        /// <summary>Install location choice: maps on the device only.</summary>
        public static string DeviceOnly { get { return ResourceManager.GetString("DeviceOnly", Culture); } }

        /// <summary>Phase text of an operation that finished.</summary>
        public static string Done { get { return ResourceManager.GetString("Done", Culture); } }

        /// <summary>Phase text while an update downloads.</summary>
        public static string Downloading { get { return ResourceManager.GetString("Downloading", Culture); } }

        /// <summary>Name of the card for a device with both kinds of card slot.</summary>
        public static string DualSDCard { get { return ResourceManager.GetString("DualSDCard", Culture); } }

        /// <summary>Phase text of an operation that failed.</summary>
        public static string Error { get { return ResourceManager.GetString("Error", Culture); } }

        /// <summary>Phase text while an operation finishes up.</summary>
        public static string Finalizing { get { return ResourceManager.GetString("Finalizing", Culture); } }

        /// <summary>Display name of a device firmware (software) update.</summary>
        public static string Firmware { get { return ResourceManager.GetString("Firmware", Culture); } }

        /// <summary>Install choice of the interrogator: free space on the device.</summary>
        public static string FreeSpaceInterrogatorOption { get { return ResourceManager.GetString("FreeSpaceInterrogatorOption", Culture); } }

        /// <summary>Phase text while an update is copied to the device.</summary>
        public static string Installing { get { return ResourceManager.GetString("Installing", Culture); } }

        /// <summary>Description line of a firmware update operation.</summary>
        public static string InstallingFirmware { get { return ResourceManager.GetString("InstallingFirmware", Culture); } }

        /// <summary>Message of InterrogatorFailedException and FirmwareValidationException.</summary>
        public static string InterrogatorFailed { get { return ResourceManager.GetString("InterrogatorFailed", Culture); } }

        /// <summary>Heading of the interrogator's first page, above what the install needs and the install choices.</summary>
        public static string InterrogatorIntro { get { return ResourceManager.GetString("InterrogatorIntro", Culture); } }

        /// <summary>Language code of this resource set, passed to the computer map installer as its LANG property.</summary>
        public static string Language { get { return ResourceManager.GetString("Language", Culture); } }

        /// <summary>Name of the language pack 'af'.</summary>
        public static string LangAF { get { return ResourceManager.GetString("LangAF", Culture); } }

        /// <summary>Name of the language pack 'ar'.</summary>
        public static string LangAR { get { return ResourceManager.GetString("LangAR", Culture); } }

        /// <summary>Name of the language pack 'bg'.</summary>
        public static string LangBG { get { return ResourceManager.GetString("LangBG", Culture); } }

        /// <summary>Name of the language pack 'ca'.</summary>
        public static string LangCA { get { return ResourceManager.GetString("LangCA", Culture); } }

        /// <summary>Name of the language pack 'cs'.</summary>
        public static string LangCS { get { return ResourceManager.GetString("LangCS", Culture); } }

        /// <summary>Name of the language pack 'da'.</summary>
        public static string LangDA { get { return ResourceManager.GetString("LangDA", Culture); } }

        /// <summary>Name of the language pack 'de'.</summary>
        public static string LangDE { get { return ResourceManager.GetString("LangDE", Culture); } }

        /// <summary>Name of the language pack 'el'.</summary>
        public static string LangEL { get { return ResourceManager.GetString("LangEL", Culture); } }

        /// <summary>Name of the language pack 'en'.</summary>
        public static string LangEN { get { return ResourceManager.GetString("LangEN", Culture); } }

        /// <summary>Name of the language pack 'es'.</summary>
        public static string LangES { get { return ResourceManager.GetString("LangES", Culture); } }

        /// <summary>Name of the language pack 'et'.</summary>
        public static string LangET { get { return ResourceManager.GetString("LangET", Culture); } }

        /// <summary>Name of the language pack 'fa'.</summary>
        public static string LangFA { get { return ResourceManager.GetString("LangFA", Culture); } }

        /// <summary>Name of the language pack 'fi'.</summary>
        public static string LangFI { get { return ResourceManager.GetString("LangFI", Culture); } }

        /// <summary>Name of the language pack 'fr'.</summary>
        public static string LangFR { get { return ResourceManager.GetString("LangFR", Culture); } }

        /// <summary>Name of the language pack 'he'.</summary>
        public static string LangHE { get { return ResourceManager.GetString("LangHE", Culture); } }

        /// <summary>Name of the language pack 'hr'.</summary>
        public static string LangHR { get { return ResourceManager.GetString("LangHR", Culture); } }

        /// <summary>Name of the language pack 'hu'.</summary>
        public static string LangHU { get { return ResourceManager.GetString("LangHU", Culture); } }

        /// <summary>Name of the language pack 'id'.</summary>
        public static string LangID { get { return ResourceManager.GetString("LangID", Culture); } }

        /// <summary>Name of the language pack 'is'.</summary>
        public static string LangIS { get { return ResourceManager.GetString("LangIS", Culture); } }

        /// <summary>Name of the language pack 'it'.</summary>
        public static string LangIT { get { return ResourceManager.GetString("LangIT", Culture); } }

        /// <summary>Name of the language pack 'ja'.</summary>
        public static string LangJA { get { return ResourceManager.GetString("LangJA", Culture); } }

        /// <summary>Name of the language pack 'ko'.</summary>
        public static string LangKO { get { return ResourceManager.GetString("LangKO", Culture); } }

        /// <summary>Name of the language pack 'lb'.</summary>
        public static string LangLB { get { return ResourceManager.GetString("LangLB", Culture); } }

        /// <summary>Name of the language pack 'lt'.</summary>
        public static string LangLT { get { return ResourceManager.GetString("LangLT", Culture); } }

        /// <summary>Name of the language pack 'lv'.</summary>
        public static string LangLV { get { return ResourceManager.GetString("LangLV", Culture); } }

        /// <summary>Name of the language pack 'ms'.</summary>
        public static string LangMS { get { return ResourceManager.GetString("LangMS", Culture); } }

        /// <summary>Name of the language pack 'nb'.</summary>
        public static string LangNB { get { return ResourceManager.GetString("LangNB", Culture); } }

        /// <summary>Name of the language pack 'nl'.</summary>
        public static string LangNL { get { return ResourceManager.GetString("LangNL", Culture); } }

        /// <summary>Name of the language pack 'nn'.</summary>
        public static string LangNN { get { return ResourceManager.GetString("LangNN", Culture); } }

        /// <summary>Name of the language pack 'no'.</summary>
        public static string LangNO { get { return ResourceManager.GetString("LangNO", Culture); } }

        /// <summary>Name of the language pack 'pl'.</summary>
        public static string LangPL { get { return ResourceManager.GetString("LangPL", Culture); } }

        /// <summary>Name of the language packs 'pt' and 'pt_pt'.</summary>
        public static string LangPT { get { return ResourceManager.GetString("LangPT", Culture); } }

        /// <summary>Name of the language pack 'pt_br'.</summary>
        public static string LangPT_BR { get { return ResourceManager.GetString("LangPT_BR", Culture); } }

        /// <summary>Name of the language pack 'ro'.</summary>
        public static string LangRO { get { return ResourceManager.GetString("LangRO", Culture); } }

        /// <summary>Name of the language pack 'ru'.</summary>
        public static string LangRU { get { return ResourceManager.GetString("LangRU", Culture); } }

        /// <summary>Name of the language pack 'sk'.</summary>
        public static string LangSK { get { return ResourceManager.GetString("LangSK", Culture); } }

        /// <summary>Name of the language pack 'sl'.</summary>
        public static string LangSL { get { return ResourceManager.GetString("LangSL", Culture); } }

        /// <summary>Name of the language pack 'sr'.</summary>
        public static string LangSR { get { return ResourceManager.GetString("LangSR", Culture); } }

        /// <summary>Name of the language pack 'sv'.</summary>
        public static string LangSV { get { return ResourceManager.GetString("LangSV", Culture); } }

        /// <summary>Name of the language pack 'th'.</summary>
        public static string LangTH { get { return ResourceManager.GetString("LangTH", Culture); } }

        /// <summary>Name of the language pack 'tr'.</summary>
        public static string LangTR { get { return ResourceManager.GetString("LangTR", Culture); } }

        /// <summary>Name of the language pack 'zh_cn'.</summary>
        public static string LangZH_CN { get { return ResourceManager.GetString("LangZH_CN", Culture); } }

        /// <summary>Name of the language pack 'zh_tw'.</summary>
        public static string LangZH_TW { get { return ResourceManager.GetString("LangZH_TW", Culture); } }

        /// <summary>Change note added to a map update when a software update that restarts the device goes with it.</summary>
        public static string MapUpdateChangeNotesRestartRequired { get { return ResourceManager.GetString("MapUpdateChangeNotesRestartRequired", Culture); } }

        /// <summary>Name of a microSD card.</summary>
        public static string MicroSDCard { get { return ResourceManager.GetString("MicroSDCard", Culture); } }

        /// <summary>Help text for a device with a microSD card slot.</summary>
        public static string MicroSdCardInfo { get { return ResourceManager.GetString("MicroSdCardInfo", Culture); } }

        /// <summary>Start of the sentence naming the one region to choose; the region and a period follow.</summary>
        public static string PleaseSelect { get { return ResourceManager.GetString("PleaseSelect", Culture); } }

        /// <summary>Prompt above the list of regions to choose from.</summary>
        public static string PleaseSelectOne { get { return ResourceManager.GetString("PleaseSelectOne", Culture); } }

        /// <summary>Install choice of the interrogator: choose another region.</summary>
        public static string RegionInterrogatorOption { get { return ResourceManager.GetString("RegionInterrogatorOption", Culture); } }

        /// <summary>Description line of the device restart operation.</summary>
        public static string RestartRequired { get { return ResourceManager.GetString("RestartRequired", Culture); } }

        /// <summary>Display name of the device restart operation.</summary>
        public static string RestartRequiredTitle { get { return ResourceManager.GetString("RestartRequiredTitle", Culture); } }

        /// <summary>Display name of a device restore operation.</summary>
        public static string Restore { get { return ResourceManager.GetString("Restore", Culture); } }

        /// <summary>Name of a full-size SD card.</summary>
        public static string SDCard { get { return ResourceManager.GetString("SDCard", Culture); } }

        /// <summary>Instructions for the map card: {0} is the card name, {1} the space needed in GB.</summary>
        public static string SDInstructions { get { return ResourceManager.GetString("SDInstructions", Culture); } }

        /// <summary>Introduction to the map card instructions: {0} is the card name.</summary>
        public static string SDInstructionsIntro { get { return ResourceManager.GetString("SDInstructionsIntro", Culture); } }

        /// <summary>Install choice for a memory card: {0} is the card name, {1} the minimum size in GB.</summary>
        public static string SDInterrogatorOption { get { return ResourceManager.GetString("SDInterrogatorOption", Culture); } }

        /// <summary>Space needed on the memory card: {0} is the size in GB.</summary>
        public static string SDRequiredSpace { get { return ResourceManager.GetString("SDRequiredSpace", Culture); } }

        /// <summary>Help text for a device with a full-size SD card slot.</summary>
        public static string SdCardInfo { get { return ResourceManager.GetString("SdCardInfo", Culture); } }

        /// <summary>Suggests a memory card: {0} is the region that does not fit.</summary>
        public static string SuggestingSd { get { return ResourceManager.GetString("SuggestingSd", Culture); } }

        /// <summary>Link text of the banner shown after a sync finished.</summary>
        public static string SyncCompleteLinkText { get { return ResourceManager.GetString("SyncCompleteLinkText", Culture); } }

        /// <summary>Banner shown after a sync finished.</summary>
        public static string SyncCompleteMessage { get { return ResourceManager.GetString("SyncCompleteMessage", Culture); } }

        /// <summary>Display name of a transfer from one device to another.</summary>
        public static string TransferHeader { get { return ResourceManager.GetString("TransferHeader", Culture); } }

        /// <summary>Banner shown after all updates finished.</summary>
        public static string UpdatesCompletedSuccessfully { get { return ResourceManager.GetString("UpdatesCompletedSuccessfully", Culture); } }

        /// <summary>Phase text while the operation waits for its device to be connected.</summary>
        public static string WaitingForDevice { get { return ResourceManager.GetString("WaitingForDevice", Culture); } }

        /// <summary>Phase text while the operation waits for other operations of the queue.</summary>
        public static string WaitingForOthers { get { return ResourceManager.GetString("WaitingForOthers", Culture); } }

    }
}
