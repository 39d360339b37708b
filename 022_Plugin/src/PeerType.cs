/*
 * Kinds of peer device. Several names share a number, such as DESKTOP and LAPTOP, which are both
 * 3, so a stored value cannot tell them apart.
 */
namespace Plugin
{
    public enum PeerType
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
        Phone = PHONE,
        PeerType_Android = ANDROID,
        PeerType_iPhone = PHONE,
        Camera = 2,
        General = GOOGLE
    }
}
