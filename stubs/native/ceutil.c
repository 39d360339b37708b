/* Stand-in for ActiveSync's ceutil.dll: CeGetDeviceId, the id of the Windows Mobile device that
   ActiveSync has connected, 0 when none is. Built as libceutil.so; Mono finds it for
   DllImport("ceutil.dll"). The connected device is the RAPI stand-in's phone: the folder named by
   RAPI_DEVICE_FOLDER, connected while it exists; its id is the folder's inode number. */
#include <stdint.h>
#include <stdlib.h>
#include <sys/stat.h>

uint32_t CeGetDeviceId(void)
{
    const char *folder = getenv("RAPI_DEVICE_FOLDER");
    struct stat status;
    if (folder == NULL || stat(folder, &status) != 0 || !S_ISDIR(status.st_mode))
    {
        return 0;
    }
    return (uint32_t)status.st_ino ? (uint32_t)status.st_ino : 1;
}
