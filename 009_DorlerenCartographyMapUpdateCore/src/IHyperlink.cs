/*
 * Abstracts a link as a settable description string and URL string.
 */
namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    public interface IHyperlink
    {
        string Description { get; set; }

        string Url { get; set; }
    }
}
