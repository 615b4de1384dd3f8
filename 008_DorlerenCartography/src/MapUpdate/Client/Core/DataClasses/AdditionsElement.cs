namespace Dorleren.Cartography.MapUpdate.Client.Core.DataClasses
{
    /// <summary>
    /// A map add-on file on the computer: the add-on's identifier, the local file and the unlock
    /// code that goes with it.
    /// </summary>
    public class AdditionsElement
    {
        public string Identifier { get; set; }

        public string LocalFilePath { get; set; }

        public string UnlockCode { get; set; }
    }
}
