/*
 * Gives callers one IDeviceIO surface over many devices. Every per-device call resolves its
 * DeviceMountPoint through GetAgent to an IDeviceAgent, then forwards its arguments and result
 * unchanged. Agents come from the injected factory and live in a static dictionary shared by all
 * instances, so two DeviceIO objects built with different factories reuse whichever agents were
 * cached first. Each read or write of that dictionary holds a lock on it, while the forwarded
 * agent calls run outside the lock. KeepAlive goes to the optional IAntManager, and SetRemountSD
 * reaches only agents already cached.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;

namespace Dorleren.Cartography.MapUpdate.Device.IO
{
    public sealed class DeviceIO : IDeviceIO
    {
        /// <summary>
        /// Static, so every DeviceIO instance shares one cache, created once for the type.
        /// </summary>
        private static Dictionary<DeviceMountPoint, IDeviceAgent> Agents { get; set; }

        static DeviceIO()
        {
            Agents = new Dictionary<DeviceMountPoint, IDeviceAgent>();
        }

        /// <summary>
        /// Builds an agent the first time a mount point is seen, or when a newer one replaces it;
        /// used only inside GetAgent.
        /// </summary>
        private readonly IDeviceAgentFactory m_factory;
        /// <summary>
        /// May be null, in which case KeepAlive does nothing; no other member uses it.
        /// </summary>
        private readonly IAntManager m_antManager;

        public DeviceIO(IDeviceAgentFactory factory, IAntManager antManager)
        {
            if (factory == null)
                throw new ArgumentNullException("factory");

            m_factory = factory;
            m_antManager = antManager;
        }

        #region Implementation of IDeviceIO

        public IEnumerable<string> EnumerateInternal(DeviceMountPoint mp, string path, bool recursive, ProgressDelegate progress = null)
        {
            var agent = GetAgent(mp);
            // A null progress is replaced by an empty delegate so the agent can invoke it without
            // a null check; ReadFileInternal instead passes its delegate through as given, null
            // included.
            return agent.EnumerateInternal(path, recursive, progress ?? (delegate { }));
        }

        public IEnumerable<string> EnumerateSD(DeviceMountPoint mp, string path, bool recursive)
        {
            var agent = GetAgent(mp);
            return agent.EnumerateSD(path, recursive);
        }

        public IEnumerable<string> EnumerateDirectoriesInternal(DeviceMountPoint mp, string path, bool recursive)
        {
            var agent = GetAgent(mp);
            return agent.EnumerateDirectoriesInternal(path, recursive);
        }

        public IEnumerable<string> EnumerateDirectoriesSD(DeviceMountPoint mp, string path, bool recursive)
        {
            var agent = GetAgent(mp);
            return agent.EnumerateDirectoriesSD(path, recursive);
        }

        public bool FileExistsInternal(DeviceMountPoint mp, string path)
        {
            var agent = GetAgent(mp);
            return agent.FileExistsInternal(path);
        }

        public bool FileExistsSD(DeviceMountPoint mp, string path)
        {
            var agent = GetAgent(mp);
            return agent.FileExistsSD(path);
        }

        public bool DirectoryExistsInternal(DeviceMountPoint mp, string path)
        {
            var agent = GetAgent(mp);
            return agent.DirectoryExistsInternal(path);
        }

        public bool DirectoryExistsSD(DeviceMountPoint mp, string path)
        {
            var agent = GetAgent(mp);
            return agent.DirectoryExistsSD(path);
        }

        public void RefreshSD(DeviceMountPoint mp)
        {
            var agent = GetAgent(mp);
            agent.RefreshSD();
        }

        public string TransferFileToDevice(DeviceMountPoint mp, TransferObject transferObject, ProgressDelegate progressDelegate)
        {
            var agent = GetAgent(mp);
            return agent.TransferFileToDevice(transferObject, progressDelegate);
        }

        public void TransferFilesToDevice(DeviceMountPoint mp, List<TransferObject> transferObjects, ProgressDelegate progressDelegate)
        {
            var agent = GetAgent(mp);
            agent.TransferFilesToDevice(transferObjects, progressDelegate);
        }

        public void DeleteFileInternal(DeviceMountPoint mp, string path)
        {
            var agent = GetAgent(mp);
            agent.DeleteFileInternal(path);
        }

        public void DeleteFileSD(DeviceMountPoint mp, string path)
        {
            var agent = GetAgent(mp);
            agent.DeleteFileSD(path);
        }

        public void DeleteDirectoryInternal(DeviceMountPoint mp, string path)
        {
            var agent = GetAgent(mp);
            agent.DeleteDirectoryInternal(path);
        }

        public void DeleteDirectorySD(DeviceMountPoint mp, string path)
        {
            var agent = GetAgent(mp);
            agent.DeleteDirectorySD(path);
        }

        public Stream ReadFileInternal(DeviceMountPoint mp, string path, ProgressDelegate progressDelegate = null)
        {
            var agent = GetAgent(mp);
            return agent.ReadFileInternal(path, progressDelegate);
        }

        public Stream ReadFileSD(DeviceMountPoint mp, string path)
        {
            var agent = GetAgent(mp);
            return agent.ReadFileSD(path);
        }

        public long TotalInternalCapacity(DeviceMountPoint mp)
        {
            var agent = GetAgent(mp);
            return agent.TotalInternalCapacity();
        }

        public long TotalSDCapacity(DeviceMountPoint mp)
        {
            var agent = GetAgent(mp);
            return agent.TotalSDCapacity();
        }

        public long FreeInternalSpace(DeviceMountPoint mp)
        {
            var agent = GetAgent(mp);
            return agent.FreeInternalSpace();
        }

        public long FreeSDSpace(DeviceMountPoint mp)
        {
            var agent = GetAgent(mp);
            return agent.FreeSDSpace();
        }

        public long FileSizeInternal(DeviceMountPoint mp, string path)
        {
            var agent = GetAgent(mp);
            return agent.FileSizeInternal(path);
        }

        public long FileSizeSD(DeviceMountPoint mp, string path)
        {
            var agent = GetAgent(mp);
            return agent.FileSizeSD(path);
        }

        public bool CanRestartDevice(DeviceMountPoint mp)
        {
            var agent = GetAgent(mp);
            return agent.CanRestartDevice();
        }

        public void RestartDevice(DeviceMountPoint mp)
        {
            var agent = GetAgent(mp);
            agent.RestartDevice();
        }

        public bool CanFactoryReset(DeviceMountPoint mp)
        {
            var agent = GetAgent(mp);
            return agent.CanFactoryReset();
        }



        public void FactoryReset(DeviceMountPoint mp)
        {
            var agent = GetAgent(mp);
            agent.FactoryReset();
        }

        public bool NeedsAuthentication(DeviceMountPoint mp)
        {
            var agent = GetAgent(mp);
            return agent.NeedsAuthentication();
        }

        public bool Authenticate(DeviceMountPoint mp, string clientName)
        {
            var agent = GetAgent(mp);
            return agent.Authenticate(clientName);
        }

        public IOFileAttributes GetFileAttributesInternal(DeviceMountPoint mp, string path)
        {
            var agent = GetAgent(mp);
            return agent.GetFileAttributesInternal(path);
        }

        public IOFileAttributes GetFileAttributesSD(DeviceMountPoint mp, string path)
        {
            var agent = GetAgent(mp);
            return agent.GetFileAttributesSD(path);
        }

        public void KeepAlive(bool enable)
        {
            if (m_antManager != null)
            {
                m_antManager.KeepAlive(enable);
            }
        }

        /// <summary>
        /// Sets the flag on each agent cached at this moment; an agent created later by GetAgent
        /// keeps whatever value the factory gave it, so calling this before a mount point's first
        /// use does not reach that device.
        /// </summary>
        public void SetRemountSD(bool remountSD)
        {
            // Locked because GetAgent can add or replace entries from another thread, which would
            // break this enumeration.
            lock (Agents)
            {
                foreach (IDeviceAgent agent in Agents.Values)
                {
                    agent.RemountSD = remountSD;
                }
            }
        }

        #endregion

        /// <summary>
        /// Returns the cached agent for a mount point unless the request carries a higher Id than
        /// the cached key; in that case a new agent is created and cached. Example: the dictionary
        /// holds a key with Id 3; an equal request with Id 3 or 2 reuses the agent, but one with Id
        /// 5 fails the Any test and gets a fresh agent stored under the Id 5 key. A null mount
        /// point throws ArgumentNullException before the lock is taken.
        /// </summary>
        private IDeviceAgent GetAgent(DeviceMountPoint mountPoint)
        {
            if (mountPoint == null)
                throw new ArgumentNullException("mountPoint");

            lock (Agents)
            {
                // Equals alone identifies the entry; the Id test adds that the stored key must be
                // at least as new as the requested one.
                if (Agents.Keys.Any(x => x.Equals(mountPoint) && x.Id >= mountPoint.Id))
                    return Agents[mountPoint];

                // Removing first makes the new mountPoint object the stored key. Assigning through
                // the indexer onto an existing key would keep the old key object and its older Id,
                // so the next call would fail the Id test again and create yet another agent.
                Agents.Remove(mountPoint);
                // The factory runs inside the lock, so concurrent callers for the same mount point
                // wait and then find this agent instead of creating a second one.
                var agent = m_factory.CreateDeviceAgent(mountPoint);
                Agents[mountPoint] = agent;
                return agent;
            }
        }
    }
}
