/*
 * Delegate shapes for the start, progress and end callbacks of an elevated installation. All three
 * take the same update key string, and the end callback adds a success flag, an exception and a
 * list of messages.
 */
using System;
using System.Collections.Generic;

namespace Dorleren.Cartography.MapUpdate.Client.Core.MapUpdate
{
    public delegate void ElevatedInstallationEndedEventHandler(string updateKey, bool success, Exception error, List<string> messages);
    public delegate void ElevatedInstallationProgressEventHandler(string updateKey, int progress);
    public delegate void ElevatedInstallationStartedEventHandler(string updateKey);
}
