/*
 * Flag set with one bit per option, so options combine with |. None is 0, while Unspecified is a
 * real bit, 1.
 */
using System;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary.EventReporting
{
    [Flags]
    public enum CoreInterrogatorOptions
    {
        None = 0,
        Unspecified = 1,
        FreeUpSpace = 2,
        AddSdCard = 4,
        ChangeRegion = 8,
        AdditionalBackups = 16,
        MinimumSpaceRequired = 32,
        LowStoragePercentage = 64
    }
}
