/*
 * Update pod kinds as bit flags, so they combine: Map | Software is 3.
 */
using System;

namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels
{
    [Flags]
    public enum UpdatePodType
    {
        None = 0,
        Map = 1 << 0,
        Software = 1 << 1,
        Purchasable = 1 << 2,
        Aviation = 1 << 3,
        Sync = 1 << 4,
        Apps = 1 << 5
    }
}
