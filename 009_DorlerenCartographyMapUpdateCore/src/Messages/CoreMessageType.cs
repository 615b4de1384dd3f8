/*
 * Encodes each message as a category bit (256 for ComputerInstall, 512 for Tray) ORed with a small
 * subtype. For example, ComputerInstallProgress is 256 | 4 = 260.
 */
using System;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary.Messages
{
    [Flags]
    public enum CoreMessageType
    {
        None = 0,
        ComputerInstall = 1 << 8,
        ComputerInstallAvailable = ComputerInstall | (1 << 0),
        ComputerInstallAbort = ComputerInstall | (1 << 1),
        /// <summary>
        /// Subtype 3 sets both bits 1 and 2, so test subtypes with equality, not HasFlag.
        /// </summary>
        ComputerInstallStart = ComputerInstall | 3,
        ComputerInstallProgress = ComputerInstall | 4,
        ComputerInstallComplete = ComputerInstall | 5,
        Tray = 1 << 9,
        TrayShowBalloon = Tray | (1 << 0),
        TrayEnableBalloon = Tray | (1 << 1),
        TraySetLoggingOption = Tray | 3,
        TrayServiceStop = Tray | 4
    }
}
