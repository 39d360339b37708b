/*
 * Pairing state of a peer: CONNECTED equals NO, while PAIRED and LINKED equal YES.
 */
namespace Plugin
{
    public enum Paired
    {
        NA = 0,
        NO = 1,
        YES = 2,
        PAIRED = YES,
        LINKED = YES,
        CONNECTED = NO,
        Paired = YES,
        NotApplicable = NA
    }
}
