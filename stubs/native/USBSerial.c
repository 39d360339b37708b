/* Stand-in for the kernel32 serial-port calls (and user32's PostMessage) with which USBServer's
   MyPort talks to a phone over its USB serial port, and for QueryDosDevice, which lists the
   ports. Built as libUSBSerial.so; USBServer.dll.config and USBAndroid.dll.config map
   kernel32.dll and "user32.dll " to it.
   A serial port is a Unix-domain socket named after the port (COM7) in the folder $EVRELIN_USB
   (default /tmp/EvreLinUSB): a phone plugged in by USB makes it and listens there, and removes
   it when unplugged. CreateFile connects to it; WaitCommEvent reports received data (EV_RXCHAR)
   or, when the phone hung up, a DSR change (EV_DSR) by signalling the OVERLAPPED's event from a
   watcher thread; ReadFile and WriteFile move the bytes at once. Events are flags under one lock.
   A failed call leaves its Windows error code both for GetLastError and in errno, where Mono's
   Marshal.GetLastWin32Error finds it after an import declared with SetLastError. */
#include <dirent.h>
#include <errno.h>
#include <poll.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/ioctl.h>
#include <sys/socket.h>
#include <sys/stat.h>
#include <sys/un.h>
#include <time.h>
#include <unistd.h>

#define MAX_HANDLES 512
#define INFINITE 0xFFFFFFFFu
#define WAIT_TIMEOUT 0x102u
#define WAIT_FAILED 0xFFFFFFFFu
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_HANDLE 6
#define ERROR_BROKEN_PIPE 109
#define ERROR_IO_PENDING 997
#define EV_RXCHAR 0x0001
#define EV_DSR 0x0010

typedef struct { uintptr_t Internal, InternalHigh; uint32_t Offset, OffsetHigh; void *hEvent; } OVERLAPPED;
typedef struct { uint32_t Flags, cbInQue, cbOutQue; } COMSTAT;

typedef struct {
    int is_port;       /* a port (socket) or an event */
    int fd;
    uint32_t mask;     /* SetCommMask; 0 stops a waiting WaitCommEvent */
    int signaled, manual;
} Object;

static Object *objects[MAX_HANDLES];
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t changed = PTHREAD_COND_INITIALIZER;
static __thread int last_error;

static const char *folder(void)
{
    const char *dir = getenv("EVRELIN_USB");
    return dir && *dir ? dir : "/tmp/EvreLinUSB";
}

static void *new_handle(Object *o)
{
    pthread_mutex_lock(&lock);
    for (int i = 0; i < MAX_HANDLES; i++) {
        if (!objects[i]) {
            objects[i] = o;
            pthread_mutex_unlock(&lock);
            return (void *)(intptr_t)(i + 1);
        }
    }
    pthread_mutex_unlock(&lock);
    free(o);
    return (void *)(intptr_t)-1;
}

static Object *object(void *h)
{
    intptr_t i = (intptr_t)h - 1;
    return i >= 0 && i < MAX_HANDLES ? objects[i] : NULL;
}

int GetLastError(void) { return last_error; }

/* "\\.\COM7" (UTF-16) is the socket COM7 of the folder. */
void *CreateFileW(const uint16_t *name, uint32_t access, uint32_t share, void *security, uint32_t disposition, uint32_t flags, void *template_file)
{
    char port[256];
    size_t n = 0;
    for (; name[n] && n < sizeof port - 1; n++) port[n] = (char)name[n];
    port[n] = 0;
    const char *base = strrchr(port, '\\') ? strrchr(port, '\\') + 1 : port;
    struct sockaddr_un addr = { .sun_family = AF_UNIX };
    snprintf(addr.sun_path, sizeof addr.sun_path, "%s/%s", folder(), base);
    int fd = socket(AF_UNIX, SOCK_STREAM, 0);
    if (fd < 0 || connect(fd, (struct sockaddr *)&addr, sizeof addr) != 0) {
        if (fd >= 0) close(fd);
        errno = last_error = ERROR_FILE_NOT_FOUND;
        return (void *)(intptr_t)-1;
    }
    Object *o = calloc(1, sizeof *o);
    o->is_port = 1;
    o->fd = fd;
    return new_handle(o);
}
void *CreateFile(const uint16_t *name, uint32_t access, uint32_t share, void *security, uint32_t disposition, uint32_t flags, void *template_file)
{
    return CreateFileW(name, access, share, security, disposition, flags, template_file);
}

int CloseHandle(void *h)
{
    pthread_mutex_lock(&lock);
    Object *o = object(h);
    if (o) objects[(intptr_t)h - 1] = NULL;
    pthread_cond_broadcast(&changed);
    pthread_mutex_unlock(&lock);
    if (!o) { errno = last_error = ERROR_INVALID_HANDLE; return 0; }
    if (o->is_port) close(o->fd);
    free(o);
    return 1;
}

void *CreateEvent(void *security, int manual, int initial, const char *name)
{
    Object *o = calloc(1, sizeof *o);
    o->manual = manual;
    o->signaled = initial;
    return new_handle(o);
}
void *CreateEventA(void *security, int manual, int initial, const char *name) { return CreateEvent(security, manual, initial, name); }

static void *set_event(void *h, int value)
{
    pthread_mutex_lock(&lock);
    Object *o = object(h);
    if (o) o->signaled = value;
    pthread_cond_broadcast(&changed);
    pthread_mutex_unlock(&lock);
    return o ? h : NULL;
}
void *SetEvent(void *h) { return set_event(h, 1); }
void *ResetEvent(void *h) { return set_event(h, 0); }

uint32_t WaitForMultipleObjects(uint32_t count, void **handles, int wait_all, uint32_t ms)
{
    struct timespec until;
    clock_gettime(CLOCK_REALTIME, &until);
    until.tv_sec += ms / 1000;
    until.tv_nsec += (long)(ms % 1000) * 1000000;
    if (until.tv_nsec >= 1000000000) { until.tv_sec++; until.tv_nsec -= 1000000000; }
    pthread_mutex_lock(&lock);
    for (;;) {
        for (uint32_t i = 0; i < count; i++) {
            Object *o = object(handles[i]);
            if (!o) { pthread_mutex_unlock(&lock); errno = last_error = ERROR_INVALID_HANDLE; return WAIT_FAILED; }
            if (o->signaled) {
                if (!o->manual) o->signaled = 0;
                pthread_mutex_unlock(&lock);
                return i;
            }
        }
        if (ms == INFINITE) pthread_cond_wait(&changed, &lock);
        else if (pthread_cond_timedwait(&changed, &lock, &until) == ETIMEDOUT) {
            pthread_mutex_unlock(&lock);
            return WAIT_TIMEOUT;
        }
    }
}
uint32_t WaitForSingleObject(void *h, uint32_t ms) { return WaitForMultipleObjects(1, &h, 0, ms); }

int PurgeComm(void *h, uint32_t flags) { return object(h) != NULL; }
int GetCommTimeouts(void *h, void *timeouts) { return object(h) != NULL; }
int SetCommTimeouts(void *h, void *timeouts) { return object(h) != NULL; }
int GetCommState(void *h, void *dcb) { return object(h) != NULL; }
int SetCommState(void *h, void *dcb) { return object(h) != NULL; }

int SetCommMask(void *h, uint32_t mask)
{
    Object *o = object(h);
    if (!o) { errno = last_error = ERROR_INVALID_HANDLE; return 0; }
    o->mask = mask;
    return 1;
}

int ClearCommError(void *h, uint32_t *errors, COMSTAT *stat)
{
    Object *o = object(h);
    int available = 0;
    if (!o || !o->is_port) { errno = last_error = ERROR_INVALID_HANDLE; return 0; }
    ioctl(o->fd, FIONREAD, &available);
    if (errors) *errors = 0;
    if (stat) { stat->Flags = 0; stat->cbInQue = (uint32_t)available; stat->cbOutQue = 0; }
    return 1;
}

typedef struct { void *h; uint32_t *mask; void *event; } Watch;

/* Waits until the port has data or its phone hung up, then sets the mask and the event. */
static void *watch(void *arg)
{
    Watch w = *(Watch *)arg;
    free(arg);
    for (;;) {
        pthread_mutex_lock(&lock);
        Object *o = object(w.h);
        int fd = o && o->mask ? o->fd : -1;
        pthread_mutex_unlock(&lock);
        if (fd < 0) return NULL;
        struct pollfd p = { .fd = fd, .events = POLLIN };
        if (poll(&p, 1, 200) > 0) {
            char c;
            ssize_t n = recv(fd, &c, 1, MSG_PEEK | MSG_DONTWAIT);
            *w.mask = n > 0 ? EV_RXCHAR : EV_DSR;
            SetEvent(w.event);
            return NULL;
        }
    }
}

int WaitCommEvent(void *h, uint32_t *mask, OVERLAPPED *overlapped)
{
    if (!object(h)) { errno = last_error = ERROR_INVALID_HANDLE; return 0; }
    Watch *w = malloc(sizeof *w);
    w->h = h;
    w->mask = mask;
    w->event = overlapped->hEvent;
    pthread_t t;
    pthread_create(&t, NULL, watch, w);
    pthread_detach(t);
    errno = last_error = ERROR_IO_PENDING;
    return 0;
}

int ReadFile(void *h, uint8_t *buffer, int count, int *read, OVERLAPPED *overlapped)
{
    Object *o = object(h);
    if (!o || !o->is_port) { errno = last_error = ERROR_INVALID_HANDLE; return 0; }
    ssize_t n = count > 0 ? recv(o->fd, buffer, (size_t)count, MSG_WAITALL) : 0;
    if (n < count) { errno = last_error = ERROR_BROKEN_PIPE; return 0; }
    *read = (int)n;
    return 1;
}

int WriteFile(void *h, const uint8_t *buffer, int count, int *written, OVERLAPPED *overlapped)
{
    Object *o = object(h);
    if (!o || !o->is_port) { errno = last_error = ERROR_INVALID_HANDLE; return 0; }
    for (int done = 0; done < count; ) {
        ssize_t n = send(o->fd, buffer + done, (size_t)(count - done), MSG_NOSIGNAL);
        if (n <= 0) { errno = last_error = ERROR_BROKEN_PIPE; return 0; }
        done += (int)n;
    }
    *written = count;
    return 1;
}

int GetOverlappedResult(void *h, OVERLAPPED *overlapped, int *transferred, int wait) { return object(h) != NULL; }

/* No window takes the port's notices here. */
void *PostMessage(void *hwnd, int msg, void *wparam, void *lparam) { return (void *)1; }
void *PostMessageW(void *hwnd, int msg, void *wparam, void *lparam) { return (void *)1; }

/* With no name: the ports there are, each ended by a NUL, then a NUL; with a name: its device. */
uint32_t QueryDosDeviceW(const uint16_t *name, uint16_t *target, uint32_t max)
{
    uint32_t at = 0;
    if (name) {
        char port[256];
        size_t n = 0;
        struct stat st;
        for (; name[n] && n < sizeof port - 1; n++) port[n] = (char)name[n];
        port[n] = 0;
        char path[512], device[600];
        snprintf(path, sizeof path, "%s/%s", folder(), port);
        if (stat(path, &st) != 0 || !S_ISSOCK(st.st_mode)) { errno = last_error = ERROR_FILE_NOT_FOUND; return 0; }
        snprintf(device, sizeof device, "\\Device\\EvreLinUSB\\%s", port);
        for (size_t i = 0; device[i] && at + 2 < max; i++) target[at++] = (uint16_t)device[i];
        target[at++] = 0;
        target[at++] = 0;
        return at;
    }
    DIR *dir = opendir(folder());
    if (dir) {
        struct dirent *e;
        while ((e = readdir(dir)) != NULL) {
            char path[512];
            struct stat st;
            snprintf(path, sizeof path, "%s/%s", folder(), e->d_name);
            if (stat(path, &st) != 0 || !S_ISSOCK(st.st_mode) || strlen(e->d_name) + at + 2 > max) continue;
            for (size_t i = 0; e->d_name[i]; i++) target[at++] = (uint16_t)e->d_name[i];
            target[at++] = 0;
        }
        closedir(dir);
    }
    if (at < max) target[at++] = 0;
    return at;
}
uint32_t QueryDosDevice(const uint16_t *name, uint16_t *target, uint32_t max) { return QueryDosDeviceW(name, target, max); }
