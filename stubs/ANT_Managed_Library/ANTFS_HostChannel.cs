// Stand-in for ANT_Managed_Library.ANTFS.ANTFS_HostChannel of the ANT managed library (not served
// by any registry): the ANT-FS host on one channel of an ANT USB stick. A channel comes only from
// an ANT_Device, which the stand-in never opens (no stick is attached), so every operation throws
// ANT_Exception.
using System;

namespace ANT_Managed_Library.ANTFS
{
    public class ANTFS_HostChannel : IDisposable
    {
        /// <summary>
        /// Responses the host channel reports through OnResponse.
        /// </summary>
        public enum Response
        {
            OK,
            INIT_PASS,
            CONNECT_SUCCESS,
            DISCONNECT_SUCCESS,
            CONNECTION_LOST,
            LINK_LAYER_FAILURE,
            OPERATION_CANCELLED,
            // The reply to Cancel(), the same response as OPERATION_CANCELLED.
            COMMAND_CANCELED = OPERATION_CANCELLED,
            AUTHENTICATION_ACCEPTED,
            AUTHENTICATION_FAILED,
            AUTHENTICATION_REJECTED,
            DOWNLOAD_REQUEST_RESPONSE,
            DOWNLOAD_RESPONSE_NO_DATA,
            DOWNLOAD_RESPONSE_NOT_READY,
            DOWNLOAD_RESPONSE_INCORRECT_FILE_INDEX,
            DOWNLOAD_RESPONSE_DATA_CORRUPT,
            DOWNLOAD_RESPONSE_GENERAL_ERROR,
            DOWNLOAD_RESPONSE_CERTIFICATE_ERROR,
            UPLOAD_COMPLETE,
            UPLOAD_IN_PROGRESS,
            UPLOAD_NEXT_SECTION,
            UPLOAD_RECOVERY_PROGRESS,
            UPLOAD_REQUEST_RECOVERY,
            UPLOAD_TO_ANOTHER_DIRECTORY,
            ERASE_COMPLETE,
            ERASE_FAILED,
            TRANSFER_CONTROL,
            TRANSFER_IN_PROGRESS,
            TRANSFER_COMPLETE
        }

        /// <summary>
        /// ANT-FS session layers, in order. Below LINK_LAYER (0) the channel is idle or searching.
        /// </summary>
        public enum State
        {
            LINK_LAYER = 1,
            AUTHENTICATION_LAYER = 2,
            TRANSPORT = 3
        }

        public event Action<Response> OnResponse;

        public ANTFS_HostChannel(ANT_Channel channel)
        {
            throw ANT_Exception.NoStick();
        }

        /// <summary>
        /// The stand-in holds no stick resources.
        /// </summary>
        public void Dispose()
        {
        }

        public State GetStatus() { throw ANT_Exception.NoStick(); }

        public ANTFS_SearchResults GetFoundDeviceParameters() { throw ANT_Exception.NoStick(); }

        public byte[] GetTransferData() { throw ANT_Exception.NoStick(); }

        public byte[] GetAuthResponse() { throw ANT_Exception.NoStick(); }

        public TransferStatus GetDownloadStatus() { throw ANT_Exception.NoStick(); }

        public TransferStatus GetUploadStatus() { throw ANT_Exception.NoStick(); }

        public void Cancel() { throw ANT_Exception.NoStick(); }

        public void Download(ushort fileIndex, uint dataOffset, uint maxDataSize) { throw ANT_Exception.NoStick(); }

        public void Upload(ushort fileIndex, byte[] data) { throw ANT_Exception.NoStick(); }

        public void EraseData(ushort fileIndex) { throw ANT_Exception.NoStick(); }

        public void ManualTransfer(ushort fileIndex, uint dataOffset, uint dataLength, byte[] data) { throw ANT_Exception.NoStick(); }

        public void Authenticate(AuthenticationType authType, string clientName, uint timeout) { throw ANT_Exception.NoStick(); }

        public void Authenticate(AuthenticationType authType, byte[] passkey, uint timeout) { throw ANT_Exception.NoStick(); }

        public void Disconnect(byte commandType, byte timeDuration, byte appSpecificDuration, byte reserved) { throw ANT_Exception.NoStick(); }

        public void EnablePing(bool enable) { throw ANT_Exception.NoStick(); }

        public void SetProximitySearch(byte searchThreshold) { throw ANT_Exception.NoStick(); }

        public void GetCurrentConfig(ref ANTFS_ConfigParameters config) { throw ANT_Exception.NoStick(); }

        public bool SetCurrentConfig(ref ANTFS_ConfigParameters config) { throw ANT_Exception.NoStick(); }

        public void ClearSearchDeviceList() { throw ANT_Exception.NoStick(); }

        public void AddSearchDevice(ref ANTFS_DeviceParameters searchMask, ref ANTFS_DeviceParameters searchParameters) { throw ANT_Exception.NoStick(); }

        public void ClearBlackoutList() { throw ANT_Exception.NoStick(); }

        public void Blackout(uint deviceID, ushort manufacturerID, ushort deviceType, ushort duration) { throw ANT_Exception.NoStick(); }

        public void SearchForDevice() { throw ANT_Exception.NoStick(); }
    }
}
