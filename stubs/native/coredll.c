/* Stand-in for the Windows CE coredll.dll functions that the device programs' libraries call
   through P/Invoke. Built as libcoredll.so beside the assemblies.
   Named mutexes are POSIX named semaphores, so they lock across processes as on the phone;
   there are no phone windows here, so FindWindow finds none and SetCursor changes nothing.
   GlobalMemoryStatus reports this machine's memory in the phone's 32-bit fields, each at most
   2 GB - 1, the most that the programs' signed reading of them holds. */
#include <fcntl.h>
#include <semaphore.h>
#include <stdio.h>
#include <string.h>
#include <time.h>
#include <errno.h>
#include <stdint.h>
#include <sys/sysinfo.h>

#define WAIT_OBJECT_0 0
#define WAIT_TIMEOUT 0x102
#define WAIT_FAILED 0xFFFFFFFF

void *CreateMutex(void *attributes, int initialOwner, const char *name)
{
    char semName[256];
    sem_t *sem;
    (void)attributes;
    snprintf(semName, sizeof semName, "/coredll-%s", name ? name : "unnamed");
    for (char *p = semName + 1; *p; p++)
        if (*p == '/')
            *p = '_';
    sem = sem_open(semName, O_CREAT, 0600, 1);
    if (sem == SEM_FAILED)
        return NULL;
    if (initialOwner)
        sem_wait(sem);
    return sem;
}

int WaitForSingleObject(void *handle, int milliseconds)
{
    struct timespec until;
    int rc;
    if (handle == NULL)
        return (int)WAIT_FAILED;
    clock_gettime(CLOCK_REALTIME, &until);
    until.tv_sec += milliseconds / 1000;
    until.tv_nsec += (long)(milliseconds % 1000) * 1000000L;
    if (until.tv_nsec >= 1000000000L) {
        until.tv_sec++;
        until.tv_nsec -= 1000000000L;
    }
    while ((rc = sem_timedwait((sem_t *)handle, &until)) == -1 && errno == EINTR)
        ;
    return rc == 0 ? WAIT_OBJECT_0 : WAIT_TIMEOUT;
}

int ReleaseMutex(void *handle)
{
    return handle != NULL && sem_post((sem_t *)handle) == 0;
}

int CloseHandle(void *handle)
{
    return handle != NULL && sem_close((sem_t *)handle) == 0;
}

void *FindWindowW(const void *className, const void *windowName)
{
    (void)className;
    (void)windowName;
    return NULL;
}

int PostMessageW(void *window, int message, int wParam, int lParam)
{
    (void)window;
    (void)message;
    (void)wParam;
    (void)lParam;
    return 0;
}

void *SetCursor(void *cursor)
{
    (void)cursor;
    return NULL;
}

typedef struct {
    uint32_t length, memoryLoad, totalPhys, availPhys, totalPageFile, availPageFile, totalVirtual, availVirtual;
} MEMORYSTATUS;

static uint32_t Capped(unsigned long long bytes)
{
    return bytes > INT32_MAX ? INT32_MAX : (uint32_t)bytes;
}

void GlobalMemoryStatus(MEMORYSTATUS *status)
{
    struct sysinfo info;
    if (status == NULL || sysinfo(&info) != 0)
        return;
    status->length = sizeof *status;
    status->memoryLoad = info.totalram ? (uint32_t)(100 - 100ULL * info.freeram / info.totalram) : 0;
    status->totalPhys = Capped((unsigned long long)info.totalram * info.mem_unit);
    status->availPhys = Capped((unsigned long long)(info.freeram + info.bufferram) * info.mem_unit);
    status->totalPageFile = Capped((unsigned long long)info.totalswap * info.mem_unit);
    status->availPageFile = Capped((unsigned long long)info.freeswap * info.mem_unit);
    status->totalVirtual = Capped((unsigned long long)(info.totalram + info.totalswap) * info.mem_unit);
    status->availVirtual = Capped((unsigned long long)(info.freeram + info.freeswap) * info.mem_unit);
}
