/*
 * Given a downloader via Init, hands out the next resource location.
 */
namespace Dorleren.Cartography.MyDownloader.Core
{
    public interface IMirrorSelector
    {
        void Init(Downloader downloader);
        ResourceLocation GetNextResourceLocation();
    }
}
