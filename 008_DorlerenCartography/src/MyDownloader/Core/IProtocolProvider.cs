/*
 * Abstracts one transfer protocol. Initialize binds a downloader, and CreateStream opens a byte
 * range of a resource. The GetFileInfo overloads report remote file details, optionally through a
 * proxy or with an opened stream.
 */
using System.IO;
using Dorleren.Cartography.MyDownloader.Core.Protocols;

namespace Dorleren.Cartography.MyDownloader.Core
{
    public interface IProtocolProvider
    {
        void Initialize(Downloader downloader);
        Stream CreateStream(ResourceLocation rl, long initialPosition, long endPosition);
        RemoteFileInfo GetFileInfo(ResourceLocation rl);
        RemoteFileInfo GetFileInfo(ResourceLocation rl, IHttpFtpProxySettings proxy);
        RemoteFileInfo GetFileInfo(ResourceLocation rl, out Stream stream);
        RemoteFileInfo GetFileInfo(ResourceLocation rl, IHttpFtpProxySettings proxy, out Stream stream);
    }
}
