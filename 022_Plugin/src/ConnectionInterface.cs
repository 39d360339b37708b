/*
 * Ways a peer or profile is reached. Many names share a number, such as WIFI, NETWORKDRIVE and
 * Internet, which all equal 4, and USB and USBDISK, which both equal 1, so a stored value cannot
 * tell them apart.
 */
namespace Plugin
{
    public enum ConnectionInterface
    {
        BLUETOOTH = 3,
        GOOGLE = 4,
        NETWORKDRIVE = 4,
        UNDEFINED = 0xff,
        USB = 1,
        USBDISK = 1,
        WIFI = 4,
        Wifi = WIFI,
        ConnectionInterface_ADDP = WIFI,
        Network = GOOGLE,
        Internet = GOOGLE,
        UNKNOWN = UNDEFINED
    }
}
