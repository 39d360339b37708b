/* Stand-in for the Windows wininet.dll function that the Google plug-in calls through P/Invoke.
   Built as libwininet.so; Mono finds it for DllImport("wininet.dll"). */
#include <ifaddrs.h>
#include <net/if.h>
#include <stddef.h>

#define INTERNET_CONNECTION_LAN 0x02

/* Connected when a network interface other than the loopback one is up and has an address,
   as Windows reports a LAN connection. */
int InternetGetConnectedState(int *description, int reserved)
{
    struct ifaddrs *list, *entry;
    int connected = 0;
    (void)reserved;
    if (getifaddrs(&list) != 0)
        list = NULL;
    for (entry = list; entry != NULL; entry = entry->ifa_next)
    {
        if (entry->ifa_addr != NULL && (entry->ifa_flags & IFF_UP) && (entry->ifa_flags & IFF_RUNNING)
            && !(entry->ifa_flags & IFF_LOOPBACK))
            connected = 1;
    }
    if (list != NULL)
        freeifaddrs(list);
    if (description != NULL)
        *description = connected ? INTERNET_CONNECTION_LAN : 0;
    return connected;
}
