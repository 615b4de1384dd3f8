/*
 * Supplies the property keys used to build and read WPD vendor-command parameter sets. Command
 * keys select the operation, and parameter keys carry the opcode, parameters, response and
 * transfer fields. Each key pairs a format GUID with a numeric pid, and two keys are equal only
 * when both parts match. The class holds only these static fields and no logic.
 */
using System;
using PortableDeviceApiLib;

namespace Dorleren.Cartography.MapUpdate.Device.PortableDeviceLib
{
	/// <summary>
	/// All keys but the last share one format GUID and differ only by pid, so a wrong pid silently
	/// names another command or property instead of failing to compile.
	/// </summary>
	internal class DorlerenPortablePKeys
	{
		/// <summary>
		/// Command keys take pids 11 to 18 in declaration order; for example, the data-to-read
		/// variant below is pid 13 and the end-transfer key is pid 17.
		/// </summary>
		public static _tagpropertykey WPD_COMMAND_GET_SUPPORTED_VENDOR_OPCODES = new _tagpropertykey
		{
			fmtid = new Guid("4D545058-1A2E-4106-A357-771E0819FC56"), 
			pid = 11
		};
		public static _tagpropertykey WPD_COMMAND_EXECUTE_COMMAND_WITHOUT_DATA_PHASE = new _tagpropertykey
		{
			fmtid = new Guid("4D545058-1A2E-4106-A357-771E0819FC56"), 
			pid = 12
		};
		public static _tagpropertykey WPD_COMMAND_EXECUTE_COMMAND_WITH_DATA_TO_READ = new _tagpropertykey
		{
			fmtid = new Guid("4D545058-1A2E-4106-A357-771E0819FC56"), 
			pid = 13
		};
		public static _tagpropertykey WPD_COMMAND_EXECUTE_COMMAND_WITH_DATA_TO_WRITE = new _tagpropertykey
		{
			fmtid = new Guid("4D545058-1A2E-4106-A357-771E0819FC56"), 
			pid = 14
		};
		public static _tagpropertykey WPD_COMMAND_READ_DATA = new _tagpropertykey
		{
			fmtid = new Guid("4D545058-1A2E-4106-A357-771E0819FC56"), 
			pid = 15
		};
		public static _tagpropertykey WPD_COMMAND_WRITE_DATA = new _tagpropertykey
		{
			fmtid = new Guid("4D545058-1A2E-4106-A357-771E0819FC56"), 
			pid = 16
		};
		public static _tagpropertykey WPD_COMMAND_END_DATA_TRANSFER = new _tagpropertykey
		{
			fmtid = new Guid("4D545058-1A2E-4106-A357-771E0819FC56"), 
			pid = 17
		};
		public static _tagpropertykey WPD_COMMAND_GET_VENDOR_EXTENSION_DESCRIPTION = new _tagpropertykey
		{
			fmtid = new Guid("4D545058-1A2E-4106-A357-771E0819FC56"), 
			pid = 18
		};
		/// <summary>
		/// Property keys sit at pids 1001 to 1014 under the same GUID as the command keys, so they
		/// never collide with the 11 to 18 command range.
		/// </summary>
		public static _tagpropertykey WPD_PROPERTY_OPERATION_CODE = new _tagpropertykey
		{
			fmtid = new Guid("4D545058-1A2E-4106-A357-771E0819FC56"), 
			pid = 1001
		};
		public static _tagpropertykey WPD_PROPERTY_OPERATION_PARAMS = new _tagpropertykey
		{
			fmtid = new Guid("4D545058-1A2E-4106-A357-771E0819FC56"), 
			pid = 1002
		};
		public static _tagpropertykey WPD_PROPERTY_RESPONSE_CODE = new _tagpropertykey
		{
			fmtid = new Guid("4D545058-1A2E-4106-A357-771E0819FC56"), 
			pid = 1003
		};
		public static _tagpropertykey WPD_PROPERTY_RESPONSE_PARAMS = new _tagpropertykey
		{
			fmtid = new Guid("4D545058-1A2E-4106-A357-771E0819FC56"), 
			pid = 1004
		};
		public static _tagpropertykey WPD_PROPERTY_VENDOR_OPERATION_CODES = new _tagpropertykey
		{
			fmtid = new Guid("4D545058-1A2E-4106-A357-771E0819FC56"), 
			pid = 1005
		};
		/// <summary>
		/// Transfer keys occupy pids 1006 to 1012, but 1012 is declared last, after 1013 and 1014,
		/// so declaration order does not follow pid order.
		/// </summary>
		public static _tagpropertykey WPD_PROPERTY_TRANSFER_CONTEXT = new _tagpropertykey
		{
			fmtid = new Guid("4D545058-1A2E-4106-A357-771E0819FC56"), 
			pid = 1006
		};
		public static _tagpropertykey WPD_PROPERTY_TRANSFER_TOTAL_DATA_SIZE = new _tagpropertykey
		{
			fmtid = new Guid("4D545058-1A2E-4106-A357-771E0819FC56"), 
			pid = 1007
		};
		public static _tagpropertykey WPD_PROPERTY_TRANSFER_NUM_BYTES_TO_READ = new _tagpropertykey
		{
			fmtid = new Guid("4D545058-1A2E-4106-A357-771E0819FC56"), 
			pid = 1008
		};
		public static _tagpropertykey WPD_PROPERTY_TRANSFER_NUM_BYTES_READ = new _tagpropertykey
		{
			fmtid = new Guid("4D545058-1A2E-4106-A357-771E0819FC56"), 
			pid = 1009
		};
		public static _tagpropertykey WPD_PROPERTY_TRANSFER_NUM_BYTES_TO_WRITE = new _tagpropertykey
		{
			fmtid = new Guid("4D545058-1A2E-4106-A357-771E0819FC56"), 
			pid = 1010
		};
		public static _tagpropertykey WPD_PROPERTY_TRANSFER_NUM_BYTES_WRITTEN = new _tagpropertykey
		{
			fmtid = new Guid("4D545058-1A2E-4106-A357-771E0819FC56"), 
			pid = 1011
		};
		public static _tagpropertykey WPD_PROPERTY_OPTIMAL_TRANSFER_BUFFER_SIZE = new _tagpropertykey
		{
			fmtid = new Guid("4D545058-1A2E-4106-A357-771E0819FC56"), 
			pid = 1013
		};
		public static _tagpropertykey WPD_PROPERTY_VENDOR_EXTENSION_DESCRIPTION = new _tagpropertykey
		{
			fmtid = new Guid("4D545058-1A2E-4106-A357-771E0819FC56"), 
			pid = 1014
		};
		/// <summary>
		/// Its pid 1012 falls between the bytes-written key (1011) and the buffer-size key (1013),
		/// even though it is declared after both.
		/// </summary>
		public static _tagpropertykey WPD_PROPERTY_TRANSFER_DATA = new _tagpropertykey
		{
			fmtid = new Guid("4D545058-1A2E-4106-A357-771E0819FC56"), 
			pid = 1012
		};
		/// <summary>
		/// This key uses a different format GUID from every other key here, so its pid 1011 does
		/// not clash with the bytes-written key, which also uses 1011.
		/// </summary>
		public static _tagpropertykey WPD_PROPERTY_EVENT_PARAMS = new _tagpropertykey
		{
			fmtid = new Guid("4D545058-EF88-4E4D-95C3-4F327F728A96"), 
			pid = 1011
		};
	}
}
