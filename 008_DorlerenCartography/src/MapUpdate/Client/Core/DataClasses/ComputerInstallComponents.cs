namespace Dorleren.Cartography.MapUpdate.Client.Core.DataClasses
{
    /// <summary>
    /// What installing maps on the computer needs: the installer (MsiPath) and map index
    /// (TdbPath) downloaded, the bundle's name, where it goes, the installer's language, and
    /// whether Dorleren software is installed (then the bundle gets its own folder).
    /// </summary>
    public class ComputerInstallComponents
    {
        public string MsiPath { get; set; }

        public string TdbPath { get; set; }

        public string BundleName { get; set; }

        public string ComputerInstallPath { get; set; }

        public string Language { get; set; }

        public bool IsDorlerenSoftwareInstalled { get; set; }
    }
}
