/*
 * Declares a parameterless save callback type plus integer-backed enums that name preference keys
 * and value kinds.
 */
namespace SquidShared
{
    /// <summary>
    /// It takes no arguments and returns nothing, so any state the save needs must be captured by
    /// the target.
    /// </summary>
    public delegate void SaveMethodDelegate();

    /// <summary>
    /// Each key carries an explicit value from 0 to 32, so adding or reordering members leaves
    /// existing numbers unchanged.
    /// </summary>
    public enum PreferenceItem : int
    {
        Key_Interface_Language = 0,
        Key_Map_Coordinate_Format = 1,
        Key_Variable_Wind_Speed = 2,
        Key_Variable_Pressure_Unit = 3,
        Key_GPS_SpeedUnit = 4,
        Key_ShowMeridians = 5,
        Key_TimeSteps = 6,
        Key_Variable_Temp = 7,
        Key_VectorMap = 8,
        Key_EarthColor = 9,
        Key_SeaColor = 10,
        Key_Variable_Distance = 11,
        Key_CapitalOnly = 12,
        Key_EnableIridium = 13,
        Key_IridiumLogin = 14,
        Key_IridiumPasswd = 15,
        Key_Variable_Height = 16,
        Key_Empty_Old = 17,
        Key_AutoDownload = 18,
        Key_AutoDownloadMaxSize = 19,
        Key_AutoDownloadCenteredOnGPS = 20,
        Key_AutoDownloadArea = 21,
        Key_TimeMode = 22,
        Key_GPSActive = 23,
        Key_RecordTrace = 24,
        Key_EnableNMEA = 25,
        Key_NMEAIP = 26,
        Key_NMEAPort = 27,
        Key_Tracked = 28,
        Key_RoseActive = 29,
        Key_SelectedSteps = 30,
        Key_MailCompression = 31,
        Key_NMEAAIS = 32,
    }

    /// <summary>
    /// Explicit numbering keeps each value kind's integer fixed regardless of member order.
    /// </summary>
    public enum PreferenceType : int
    {
        TString = 0,
        TBool = 1,
        TColor = 2,
        TEnterString = 3,
    }
}
