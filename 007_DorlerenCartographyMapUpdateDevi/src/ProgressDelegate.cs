/*
 * Progress callback receiving the bytes sent so far and the total expected.
 */
namespace Dorleren.Cartography.MapUpdate.Device.IO
{
    public delegate void ProgressDelegate(long bytesSent, long total);
}
