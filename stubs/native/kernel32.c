/* Stand-in for kernel32.dll's CreateFile as the ActiveSync plug-in calls it: to open the client
   end of a named pipe, "\\.\pipe\NAME". Built as libkernel32.so; Mono sends every kernel32.dll
   call to its own few compatibility functions, so an assembly that calls this one maps
   kernel32.dll to it in its .dll.config. The pipe NAME is the Unix socket NAME in the temporary
   folder (TMPDIR, else /tmp), as Mono's IPC channels are; a pipe that no server holds fails as
   on Windows, with INVALID_HANDLE_VALUE and the error in errno (Marshal.GetLastWin32Error).
   The handle must work with Mono's FileStream, which knows only the handles that Mono opened:
   Mono opens /dev/null for reading and writing (System.IO.MonoIO.Open, through Mono's embedding
   API), and the connected socket takes the place of that file under the same descriptor. Other
   files are not opened by the program through this call and fail. */
#define _GNU_SOURCE
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/socket.h>
#include <sys/un.h>
#include <unistd.h>

typedef struct _MonoClass MonoClass;
typedef struct _MonoMethod MonoMethod;
typedef struct _MonoObject MonoObject;
typedef struct _MonoType MonoType;
extern void *mono_get_corlib(void);
extern void *mono_domain_get(void);
extern MonoClass *mono_class_from_name(void *image, const char *name_space, const char *name);
extern MonoMethod *mono_class_get_methods(MonoClass *klass, void **iter);
extern const char *mono_method_get_name(MonoMethod *method);
extern void *mono_method_signature(MonoMethod *method);
extern MonoType *mono_signature_get_params(void *signature, void **iter);
extern int mono_type_get_type(MonoType *type);
extern MonoObject *mono_runtime_invoke(MonoMethod *method, void *obj, void **params, MonoObject **exc);
extern void *mono_string_new(void *domain, const char *text);
extern void *mono_object_unbox(MonoObject *obj);

#define INVALID_HANDLE_VALUE ((intptr_t)-1)
#define MONO_TYPE_STRING 0x0e

/* A descriptor that Mono opened for reading and writing, -1 when it could not. */
static intptr_t mono_open_null(void)
{
    MonoClass *io = mono_class_from_name(mono_get_corlib(), "System.IO", "MonoIO");
    MonoMethod *method, *open = NULL;
    void *iter = NULL;
    while ((method = mono_class_get_methods(io, &iter)) != NULL)
    {
        void *params = NULL;
        if (strcmp(mono_method_get_name(method), "Open") == 0 &&
            mono_type_get_type(mono_signature_get_params(mono_method_signature(method), &params)) == MONO_TYPE_STRING)
        {
            open = method;
        }
    }
    if (open == NULL)
    {
        return -1;
    }
    int32_t mode = 3 /* Open */, access = 3 /* ReadWrite */, share = 3 /* ReadWrite */, options = 0, error = 0;
    void *args[6] = { mono_string_new(mono_domain_get(), "/dev/null"), &mode, &access, &share, &options, &error };
    MonoObject *exception = NULL;
    MonoObject *result = mono_runtime_invoke(open, NULL, args, &exception);
    if (exception != NULL || result == NULL)
    {
        return -1;
    }
    return *(intptr_t *)mono_object_unbox(result);
}

intptr_t CreateFile(const char *fileName, uint32_t desiredAccess, uint32_t shareMode, void *securityAttributes,
                    uint32_t creationDisposition, uint32_t flagsAndAttributes, void *templateFile)
{
    (void)desiredAccess; (void)shareMode; (void)securityAttributes; (void)creationDisposition;
    (void)flagsAndAttributes; (void)templateFile;
    if (strncasecmp(fileName, "\\\\.\\pipe\\", 9) != 0)
    {
        errno = ENOENT;
        return INVALID_HANDLE_VALUE;
    }
    const char *folder = getenv("TMPDIR");
    struct sockaddr_un address;
    memset(&address, 0, sizeof address);
    address.sun_family = AF_UNIX;
    snprintf(address.sun_path, sizeof address.sun_path, "%s/%s", folder != NULL && *folder ? folder : "/tmp", fileName + 9);
    int pipe = socket(AF_UNIX, SOCK_STREAM, 0);
    if (pipe < 0 || connect(pipe, (struct sockaddr *)&address, sizeof address) != 0)
    {
        int error = errno;
        if (pipe >= 0)
        {
            close(pipe);
        }
        errno = error;
        return INVALID_HANDLE_VALUE;
    }
    intptr_t handle = mono_open_null();
    if (handle < 0 || dup2(pipe, (int)handle) < 0)
    {
        close(pipe);
        errno = EMFILE;
        return INVALID_HANDLE_VALUE;
    }
    close(pipe);
    return handle;
}
