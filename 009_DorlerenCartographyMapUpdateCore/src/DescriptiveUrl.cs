namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    /// <summary>
    /// A hyperlink made of its display text and its target, for example a device manual.
    /// </summary>
    public class DescriptiveUrl : IHyperlink
    {
        public DescriptiveUrl(string description, string url)
        {
            Description = description;
            Url = url;
        }

        public string Description { get; set; }

        public string Url { get; set; }

        public override string ToString()
        {
            return Description;
        }
    }
}
