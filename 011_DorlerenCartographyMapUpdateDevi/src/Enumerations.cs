using System;
using System.ComponentModel;

namespace Dorleren.Cartography.MapUpdate.Device.DataTypes
{
	/// <summary>
	/// Enum representation of the supported FIT datatypes.
	/// </summary>
	public enum FitDataType
	{
		/// <summary>
		/// Invalid uses 0xFF rather than 0, so the default value of this enum (0) matches no named
		/// member.
		/// </summary>
		Invalid                 = 0xFF,
		Device                  = 1,
		Settings                = 2,
		Sports                  = 3,
		Activities              = 4,
		Workouts                = 5,
		Courses                 = 6,
		Schedules               = 7,
		Locations               = 8,
		Weight                  = 9,
		Totals                  = 10,      
		Goals                   = 11,
		Map                     = 12,
		Debug                   = 13,
        BloodPressure           = 14,
        Monitoring              = 15,
        BroadcastDefinitions    = 16,
        UIQuestionLibrary       = 17,
        UIActiveQuestion        = 18,
        UIResponse              = 19,
        ActivitySummary         = 20,
        Glucose                 = 21,
        TrackingRecords         = 22,
        TrackingEvents          = 23,
        /// <summary>
        /// The values are not contiguous, because 24, 26, 27 and 33 are unused. Code must not
        /// assume a dense range.
        /// </summary>
        Vector                  = 25,
        MonitoringDaily         = 28,
        PersonalRecords         = 29,
        DailyAlert              = 30,
        RawData                 = 31,
		
        FitFileMonitoringB      = 32,
        SegmentLeaders          = 34,

        UserProfile             = 240,
		IQApps                  = 241
	}

	public enum AppDataType
	{
		/// <summary>
		/// Invalid is 255 and the named values start at 1, so a default (0) AppDataType matches no
		/// named member.
		/// </summary>
		invalid = 255,

		widget = 1,
		/// <summary>
		/// The following values increment implicitly from widget = 1: watchface is 2, datafield is
		/// 3 and application is 4.
		/// </summary>
		watchface,
		datafield,
		application
	}

	/// <summary>
	/// Pairing status.
	/// </summary>
	[DefaultValue(PairingStatus.PairingNotNeeded)]
	public enum PairingStatus
	{
		/// <summary>
		/// Pairing explicitly turned off.
		/// </summary>
		PairingOff = 0,

		/// <summary>
		/// Pairing turned on.
		/// </summary>
		PairingOn = 1,
		
		/// <summary>
		/// Pairing not needed for this Dorleren device.
		/// </summary>
		PairingNotNeeded = 2,

		/// <summary>
		/// Pairing status unknown.
		/// </summary>
		PairingUnknown = 3,

		/// <summary>
		/// Device is paired: no pairing is needed.
		/// </summary>
		Paired = PairingNotNeeded,
	};

	/// <summary>
	/// Transfer direction types.
	/// </summary>
	[Flags]
	public enum TransferDirectionType
	{
		/// <summary>
		/// Unknown or undetermined direction.
		/// </summary>
		Unknown = 0,

		/// <summary>
		/// Deprecated. Use InputToUnit instead. 
		/// </summary>
		[Obsolete("Use InputToUnit instead.")]
		Input = 1,

		/// <summary>
		/// Deprecated. Use OutputFromUnit instead.
		/// </summary>
		[Obsolete("Use OutputFromUnit instead.")]
		Output = 2,

		/// <summary>
		/// Data being transferring to the unit. 
		/// </summary>
		InputToUnit = 1,

		/// <summary>
		/// Data being transfered from the unit.
		/// </summary>
		OutputFromUnit = 2,

		/// <summary>
		/// Describes pre-3.70 behavior only. Device support has been deprecated.
		/// </summary>
		InputOutput = InputToUnit | OutputFromUnit
	}
}
