/*
 * Abstract root of update DTOs. Subclasses supply Type, Key and ContentKey, and equality and
 * hashing go only through Key, so updates with the same Key count as equal whatever their other
 * fields hold. ExtensionData keeps members the contract does not declare across serialization
 * round trips. The KnownType entries let the serializer accept the listed subclasses where this
 * type is declared.
 */
using System;
using System.Runtime.Serialization;
using Dorleren.Cartography.MapUpdate.GLib.Logging;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    [DataContract]
    [KnownType(typeof(CoreAppsUpdateDto))]
    [KnownType(typeof(CoreApplicationUpdateDto))]
    [KnownType(typeof(CoreDeviceUpdateDto))]
    [KnownType(typeof(CoreGarageUpdateDto))]
    public abstract class CoreUpdateDto : IEquatable<CoreUpdateDto>, IGLoggable, IExtensibleDataObject
    {
        private ExtensionDataObject m_extensionDataObjectValue;

        public abstract CoreUpdateType Type { get; }

        /// <summary>
        /// A string value that can be used as a key to uniquely
        /// identify a specific update. Also allows Dictionaries
        /// to be serialized.
        /// </summary>
        public abstract string Key { get; }

        public abstract string ContentKey { get; }

        public ExtensionDataObject ExtensionData
        {
            get { return m_extensionDataObjectValue; }
            set { m_extensionDataObjectValue = value; }
        }

        public CoreUpdateDto() { }

        /// <summary>
        /// False for null; otherwise an ordinal string comparison of the two Keys.
        /// </summary>
        public bool Equals(CoreUpdateDto other)
        {
            return null != other
              && Key == other.Key;
        }

        /// <summary>
        /// Anything that is not a CoreUpdateDto gives false; otherwise the other object's Equals is
        /// called with this one, which gives the same result since both compare Key.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is CoreUpdateDto
              && ((CoreUpdateDto)obj).Equals(this);
        }

        /// <summary>
        /// Yields 31 + Key.GetHashCode(), which stays consistent with Equals; a null Key throws
        /// here.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 31;
            int result = 1;
            result = hash * result + Key.GetHashCode();

            return result;
        }

        public virtual void Log(GLogWriter writer)
        {
            writer.Log(Type, "Type");
            writer.Log(Key, "Key");
            writer.Log(ContentKey, "ContentKey");
        }
    }
}
