/*
 * Names the kinds of messages the GUI can refer to, as plain enum values without explicit numbers.
 */
namespace GUI.Messages
{
    public enum Messages
    {
        TrialEnded,
        Format,
        Quality,
        Tags,
        Private,
        Subtitles,
        Playlist,
        LicenseExpired,
        CtrlCExtream,
        ByName,
        MP3Cutter,
        ConvertLocal,
        SpeedLimit
        
    }
}
