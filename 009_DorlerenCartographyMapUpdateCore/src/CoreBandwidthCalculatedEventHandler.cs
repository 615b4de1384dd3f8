/*
 * Handler signature that receives a calculated bandwidth as a double.
 */
namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    public delegate void CoreBandwidthCalculatedEventHandler(double bandwidth);
}
