/*
 * Explicitly numbered enums for scroll speed, bonding state and audio source; the source values
 * skip numbers, e.g. FMMode is 2 and MP3 is 6.
 */
namespace App2
{
    public enum ScrollSpeedEnum
    {
        Normal = 0x00,
        Fast = 0x01
    }

    public enum BondingState
    {
        BONDING = 11,
        BONDED = 12,
        NOT_BONDED = 10
    }
    public enum AudioSourceSelection
    {
        NOSource=0,
        AMMode = 1,
        FMMode = 2,
        MP3 = 6,
        Bluetooth = 11
    }
}
