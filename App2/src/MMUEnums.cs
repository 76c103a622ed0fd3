/*
 * Enumerations for MMU messaging: a send state, UDS frame-type codes, command names and numeric
 * message IDs. The send states and command names are numbered implicitly from zero, while the
 * frame codes and message IDs carry fixed hex values.
 */
namespace App2
{
    /// <summary>
    /// Values are 0, 1 and 2 in declaration order, so inserting a member shifts the later ones.
    /// </summary>
    public enum MMU_DataSendStat
    {
        idle,
        waitForResponse,
        responseRecived
    };
    
    /// <summary>
    /// Each value uses only the upper four bits of a byte, stepping by 0x10 from 0x00 to 0x30.
    /// </summary>
    public enum UDS_Frame_t
    {
        UDS_SingleFrame = 0x00,
        UDS_FirstFrame = 0x10,
        UDS_ConsecutiveFrame = 0x20,
        UDS_FlowControl = 0x30
    };

    /// <summary>
    /// Members count up from zero (MMU_DUMMY 0, MMU_ExtDiagSession 1, MMU_SOURCE_AM 2), so
    /// reordering renumbers every later one.
    /// </summary>
    public enum MMMU_Command_t
    {
        MMU_DUMMY,
        MMU_ExtDiagSession,
        MMU_SOURCE_AM,
        MMU_SOURCE_FM,
        MMU_SOURCE_MP3,
        MMU_SOURCE_BT,
        MMU_Volume_Up,
        MMU_Volume_Down,
        MMU_Volume_Mute,
        MMU_Volume_SetValue,
        MMU_MP3_Play,
        MMU_MP3_Pause,
        MMU_MP3_next,
        MMU_MP3_prev,
        MMU_MP3_shuffle_on,
        MMU_MP3_shuffle_off,
        MMU_MP3_repeat_on,
        MMU_MP3_repeat_off,
        MMU_BT_Play,
        MMU_BT_Pause,
        MMU_BT_next,
        MMU_BT_prev,
        MMU_BT_shuffle_on,
        MMU_BT_shuffle_off,
        MMU_BT_repeat_on,
        MMU_BT_repeat_off,
        MMU_FM_tuneUp,
        MMU_FM_tuneDown,
        MMU_AM_tuneUp,
        MMU_AM_tuneDown,
        MMU_GetVersionData,
        MMU_GetOpData,
        MMU_GetAMRDSData,
        MMU_GetFMRDSData,
        MMU_GetMP3Data,
        MMU_GetBTData,
        MMU_GetPresentFMStationNames,
        MMU_GetPresentFMStationFrequencies,
        MMU_CallFMPresetStation,
        MMU_StoreFMPresetStation,
        MMU_RemoveFMPresetStation,
        MMU_GetPresentAMStationFrequencies,
        MMU_CallAMPresetStation,
        MMU_StoreAMPresetStation,
        MMU_RemoveAMPresetStation,
        MMU_GetEQ_BASS,
        MMU_SetEQ_BASS,
        MMU_GetEQ_MIDDLE,
        MMU_SetEQ_MIDDLE,
        MMU_GetEQ_HIGH,
        MMU_SetEQ_HIGH,
        MMU_GetEQ_LOUD,
        MMU_SetEQ_LOUD,
        MMU_GetEQ_BALANCE_FADER,
        MMU_SetEQ_BALANCE_FADER
    };

    /// <summary>
    /// This enum has no access modifier, so it is internal, and its largest value is 0xF104.
    /// </summary>
    enum MMU_MsgIDs // MMU -> MOST
    {
        AudioSourceControl = 0x1111,
        VolumeControl = 0x1112,
        BTPlayerControl = 0x1114,
        MP3PlayerControl = 0x1115,
        FMTunerControl = 0x1116,
        AMTunerControl = 0x1117,
        VersionData = 0x212,  // MOST -> MMU
        MainOPData = 0x2a0,  // MOST -> MMU
        RDSStationName = 0x2a4,  // MOST -> MMU
        MP3PlayerData = 0x2b0,  // MOST -> MMU
        BTPlayerData = 0x2c0,  // MOST -> MMU
        PresentFMStationNames = 0x140,
        PresentFMStationFrequencies = 0x145,
        CallFMPresetStation = 0x1630,
        PresentAMStationFrequencies = 0x150,
        CallAMPresetStation = 0x1730,
        /// <summary>
        /// The five equalizer IDs fill 0xF100 to 0xF104 but are declared out of numeric order.
        /// </summary>
        Balance_Fader = 0xF100,
        EQ_BASS = 0xF102,
        EQ_MIDDLE = 0xF103,
        EQ_HIGH = 0xF104,
        EQ_LOUD = 0xF101
    }

}
