/*
 * Wraps a failed device call as an IOException that keeps the HRESULT, and sorts that code into
 * retry, disconnect and reset groups through three flags.
 */
using System.IO;
using System.Runtime.InteropServices;

namespace Dorleren.Cartography.MapUpdate.Device.PortableDeviceLib
{
	public class MTPException : IOException
	{
		private const uint ERROR_BUSY = 2147942570u;

		private const uint ERROR_DEVICE_IN_USE = 2147944804u;

		private const uint ERROR_DEVICE_NOT_CONNECTED = 2147943567u;

		private const uint ERROR_FILE_NOT_FOUND = 2147942402u;

		private const uint ERROR_GEN_FAILURE = 2147942431u;

		private const uint ERROR_SEM_TIMEOUT = 2147942521u;

		private const uint ERROR_TIMEOUT = 2147943860u;

		private const uint ERROR_IO_DEVICE = 2147943517u;

		private const uint E_WPD_DEVICE_IS_HUNG = 2150236166u;

		public bool CanRetry
		{
			get
			{
				// Each literal is the signed form of a uint constant above; for example,
				// 2147942570 minus 2^32 gives -2147024726, which is ERROR_BUSY.
				return this.HResult == -2147024726 || this.HResult == -2147022492;
			}
		}

		public bool IsDisconnected
		{
			get
			{
				return this.HResult == -2147023729 || this.HResult == -2147024894;
			}
		}

		public bool NeedsReset
		{
			get
			{
				return this.HResult == -2147024865 || this.HResult == -2147024775 || this.HResult == -2147023436 || this.HResult == -2147023779 || this.HResult == -2144731130;
			}
		}

		/// <summary>
		/// Copies the COM error code into HResult so the flags can classify it; the message-only
		/// constructor leaves HResult as IOException sets it.
		/// </summary>
		public MTPException(string message, COMException ex) : base(message, ex)
		{
			this.HResult = ex.ErrorCode;
		}

		public MTPException(string message, int resultCode) : base(message)
		{
			this.HResult = resultCode;
		}

		public MTPException(string message) : base(message)
		{
		}
	}
}
