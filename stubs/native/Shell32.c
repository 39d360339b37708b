/* Stand-in for Shell32.dll's SHFileOperation, which the file stores call to delete synced files
   and folders. Built as libShell32.so beside the assemblies; Mono finds it for
   DllImport("Shell32.dll"). FO_DELETE with FOF_ALLOWUNDO moves each path of the list into the
   desktop's trash ($XDG_DATA_HOME/Trash, else ~/.local/share/Trash, with its .trashinfo record);
   a path on another file system, like a file on a removable drive under Windows, or a delete
   without FOF_ALLOWUNDO is removed for good. Backslashes in the paths count as separators. The
   other operations are not called by the program and fail. */
#define _XOPEN_SOURCE 700
#include <errno.h>
#include <fcntl.h>
#include <ftw.h>
#include <limits.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

#define FO_DELETE 3
#define FOF_ALLOWUNDO 0x40

typedef struct
{
    void *hwnd;
    uint32_t wFunc;
    const uint16_t *pFrom;
    const uint16_t *pTo;
    uint16_t fFlags;
    int32_t fAnyOperationsAborted;
    void *hNameMappings;
    const uint16_t *lpszProgressTitle;
} SHFILEOPSTRUCTW;

/* One UTF-16 path of the list as UTF-8, backslashes turned into slashes; returns its length in
   UTF-16 units. */
static size_t path_from_utf16(const uint16_t *in, char *out, size_t size)
{
    size_t n = 0, o = 0;
    for (; in[n] != 0; n++)
    {
        uint32_t c = in[n];
        if (c >= 0xD800 && c < 0xDC00 && in[n + 1] >= 0xDC00 && in[n + 1] < 0xE000)
        {
            c = 0x10000 + ((c - 0xD800) << 10) + (in[++n] - 0xDC00);
        }
        char bytes[4];
        int len;
        if (c == '\\') { bytes[0] = '/'; len = 1; }
        else if (c < 0x80) { bytes[0] = (char)c; len = 1; }
        else if (c < 0x800) { bytes[0] = (char)(0xC0 | (c >> 6)); bytes[1] = (char)(0x80 | (c & 0x3F)); len = 2; }
        else if (c < 0x10000) { bytes[0] = (char)(0xE0 | (c >> 12)); bytes[1] = (char)(0x80 | ((c >> 6) & 0x3F)); bytes[2] = (char)(0x80 | (c & 0x3F)); len = 3; }
        else { bytes[0] = (char)(0xF0 | (c >> 18)); bytes[1] = (char)(0x80 | ((c >> 12) & 0x3F)); bytes[2] = (char)(0x80 | ((c >> 6) & 0x3F)); bytes[3] = (char)(0x80 | (c & 0x3F)); len = 4; }
        if (o + len < size)
        {
            memcpy(out + o, bytes, len);
            o += len;
        }
    }
    out[o] = 0;
    return n;
}

static int remove_entry(const char *path, const struct stat *st, int flag, struct FTW *ftw)
{
    (void)st; (void)flag; (void)ftw;
    return remove(path);
}

static int remove_tree(const char *path)
{
    return nftw(path, remove_entry, 16, FTW_DEPTH | FTW_PHYS);
}

static void make_dirs(char *path)
{
    for (char *p = path + 1; *p; p++)
    {
        if (*p == '/')
        {
            *p = 0;
            mkdir(path, 0700);
            *p = '/';
        }
    }
    mkdir(path, 0700);
}

/* Moves the path into the trash; fails (EXDEV) when the trash is on another file system. */
static int move_to_trash(const char *path)
{
    char trash[PATH_MAX], files[PATH_MAX], info[PATH_MAX], target[PATH_MAX], record[PATH_MAX], full[PATH_MAX];
    const char *data = getenv("XDG_DATA_HOME");
    if (data != NULL && data[0] != 0)
        snprintf(trash, sizeof trash, "%s/Trash", data);
    else
        snprintf(trash, sizeof trash, "%s/.local/share/Trash", getenv("HOME") ? getenv("HOME") : "/tmp");
    snprintf(files, sizeof files, "%s/files", trash);
    snprintf(info, sizeof info, "%s/info", trash);
    make_dirs(files);
    make_dirs(info);
    if (realpath(path, full) == NULL)
        return -1;
    const char *name = strrchr(full, '/') ? strrchr(full, '/') + 1 : full;
    FILE *f = NULL;
    for (int i = 1; f == NULL && i < 10000; i++)
    {
        if (i == 1)
            snprintf(target, sizeof target, "%s", name);
        else
            snprintf(target, sizeof target, "%s.%d", name, i);
        snprintf(record, sizeof record, "%s/%s.trashinfo", info, target);
        int fd = open(record, O_WRONLY | O_CREAT | O_EXCL, 0600);
        if (fd >= 0)
            f = fdopen(fd, "w");
    }
    if (f == NULL)
        return -1;
    char date[32];
    time_t now = time(NULL);
    strftime(date, sizeof date, "%Y-%m-%dT%H:%M:%S", localtime(&now));
    fprintf(f, "[Trash Info]\nPath=%s\nDeletionDate=%s\n", full, date);
    fclose(f);
    char moved[PATH_MAX];
    snprintf(moved, sizeof moved, "%s/%s", files, target);
    if (rename(full, moved) != 0)
    {
        int error = errno;
        unlink(record);
        errno = error;
        return -1;
    }
    return 0;
}

int SHFileOperationW(SHFILEOPSTRUCTW *op)
{
    if (op == NULL || op->wFunc != FO_DELETE || op->pFrom == NULL)
        return 0x7C; /* ERROR_INVALID_LEVEL: not a delete */
    op->fAnyOperationsAborted = 0;
    const uint16_t *from = op->pFrom;
    while (*from != 0)
    {
        char path[PATH_MAX * 2];
        from += path_from_utf16(from, path, sizeof path) + 1;
        struct stat st;
        if (lstat(path, &st) != 0)
            return 0x7C; /* the path does not exist */
        int result = -1;
        if (op->fFlags & FOF_ALLOWUNDO)
            result = move_to_trash(path);
        if (result != 0)
            result = S_ISDIR(st.st_mode) ? remove_tree(path) : unlink(path);
        if (result != 0)
            return errno != 0 ? errno : 1;
    }
    return 0;
}

int SHFileOperation(SHFILEOPSTRUCTW *op)
{
    return SHFileOperationW(op);
}

/* SHGetFolderPath, with which the ActiveSync plug-in finds the common application data folder
   (CSIDL_COMMON_APPDATA) that holds WiFiSync.state: %ProgramData% where it is set, else
   /usr/share, as Mono answers for that folder. The plug-in calls it as "shell32.dll", mapped to
   this library in its .dll.config. Other folders are not asked for and fail with E_INVALIDARG. */
#define CSIDL_COMMON_APPDATA 0x23
#define MAX_PATH 260

int32_t SHGetFolderPath(void *hwnd, int folder, void *token, uint32_t flags, char *path)
{
    (void)hwnd; (void)token; (void)flags;
    const char *programData = getenv("ProgramData");
    if ((folder & 0xff) != CSIDL_COMMON_APPDATA)
        return (int32_t)0x80070057;
    snprintf(path, MAX_PATH, "%s", programData != NULL && *programData ? programData : "/usr/share");
    return 0;
}
