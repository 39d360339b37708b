/*
 * Kinds of profile whose base names carry the same numbers as in PeerType, so PDA and PHONE share
 * 1 here as well.
 */
namespace Plugin
{
    public enum ProfileType
    {
        ANDROID = 9,
        DESKTOP = 3,
        DISK = 5,
        GOOGLE = 6,
        LAPTOP = 3,
        NETWORKDRIVE = 7,
        PDA = 1,
        PHONE = 1,
        UNDEFINED = 0xff,
        WINDOWSMOBILE = 8,
        Android = ANDROID,
        Google = GOOGLE,
        ACTIVESYNC = WINDOWSMOBILE,
        ACTIVESYNC_MOBILE = WINDOWSMOBILE
    }
}
