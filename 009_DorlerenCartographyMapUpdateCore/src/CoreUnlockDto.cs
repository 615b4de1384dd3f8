/*
 * Holds a part number, its unlock code and a byte array for transfer as a data contract.
 * IExtensibleDataObject keeps members this class does not declare across a read and write. The
 * copy constructor clones the byte array, and Log hides both secrets.
 */
using System;
using System.Diagnostics.Contracts;
using System.Runtime.Serialization;
using Dorleren.Cartography.MapUpdate.GLib;
using Dorleren.Cartography.MapUpdate.GLib.Logging;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
  [DataContract]
  public class CoreUnlockDto : IGLoggable , IExtensibleDataObject
  {
    [DataMember]
    public String PartNumber { get; set; }

    [DataMember]
    public String UnlockCode { get; set; }

    [DataMember]
    public Byte[] Gma { get; set; }

    /// <summary>
    /// Stores members the serializer reads but cannot map, so they are written out again.
    /// </summary>
    private ExtensionDataObject m_extensionDataObjectValue;

    #region IExtensibleDataObject Members
    // Summary:
    //     Product extra persisted data with version roundtrip support in WCF services.
    public ExtensionDataObject ExtensionData
      {
      get { return m_extensionDataObjectValue; }
      set { m_extensionDataObjectValue = value; }
      }
    #endregion

    public CoreUnlockDto()
      {
      PartNumber = String.Empty;
      UnlockCode = String.Empty;
      // An empty array rather than null lets the copy constructor clone the bytes of a
      // default-built object.
      Gma = new byte[0];
      }

    public CoreUnlockDto(CoreUnlockDto other)
      {
      PartNumber = other.PartNumber;
      UnlockCode = other.UnlockCode;
      // Clone gives a separate array, so changing one object's bytes leaves the other's unchanged.
      Gma = (Byte[])other.Gma.Clone();
      }

    #region IGLoggable implementation
    /// <summary>
    ///   Logs this object using the specified GLogWriter object
    /// </summary>
    /// <param name="writer">The log writer.</param>
    public void Log(GLogWriter writer)
      {
      writer.Log(PartNumber, "PartNumber");
      // Only presence is logged: "****" when a code is set, empty text when it is null or empty.
      writer.Log(String.IsNullOrEmpty(UnlockCode) ? String.Empty : "****", "PrimaryUnlockCode");
      writer.Log(Gma == null || Gma.Length == 0 ? String.Empty : "****", "PrimaryGma");
      }
    #endregion
  }
}
