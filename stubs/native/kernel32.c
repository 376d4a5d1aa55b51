/*
 * Stand-in for the Windows kernel32 module loader (LoadLibrary, GetProcAddress, FreeLibrary,
 * GetModuleHandle, SetDllDirectory) on Linux, over dlopen/dlsym/dlclose. Mono maps
 * "kernel32.dll" to this library through the dllmap in VocomDevices.dll.config.
 * Windows paths are accepted: every '\' becomes '/'.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <limits.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

#define ERROR_MOD_NOT_FOUND 126
#define ERROR_PROC_NOT_FOUND 127

static char dll_dir[PATH_MAX / 2];

static void to_unix(const char *in, char *out, size_t size)
{
    snprintf(out, size, "%s", in ? in : "");
    for (char *p = out; *p; p++)
        if (*p == '\\') *p = '/';
}

/* A name without a folder is looked up in the folder given to SetDllDirectory first. */
static void *open_module(const char *name, int flags)
{
    char path[PATH_MAX / 2], full[PATH_MAX];
    to_unix(name, path, sizeof path);
    if (!strchr(path, '/') && dll_dir[0]) {
        snprintf(full, sizeof full, "%s/%s", dll_dir, path);
        void *h = dlopen(full, flags);
        if (h) return h;
    }
    return dlopen(path, flags);
}

void *LoadLibrary(const char *name)
{
    void *h = open_module(name, RTLD_NOW | RTLD_LOCAL);
    if (!h) errno = ERROR_MOD_NOT_FOUND;
    return h;
}

/* Like Windows, this takes no reference: the handle of a loaded module, or NULL. */
void *GetModuleHandle(const char *name)
{
    void *h = open_module(name, RTLD_NOW | RTLD_NOLOAD);
    if (h) dlclose(h);
    else errno = ERROR_MOD_NOT_FOUND;
    return h;
}

void *GetProcAddress(void *module, const char *name)
{
    void *p = module ? dlsym(module, name) : NULL;
    if (!p) errno = ERROR_PROC_NOT_FOUND;
    return p;
}

int FreeLibrary(void *module)
{
    return module && dlclose(module) == 0;
}

int SetDllDirectory(const char *dir)
{
    struct stat st;
    char path[sizeof dll_dir];
    to_unix(dir, path, sizeof path);
    if (path[0] && (stat(path, &st) != 0 || !S_ISDIR(st.st_mode))) {
        errno = ENOENT;
        return 0;
    }
    snprintf(dll_dir, sizeof dll_dir, "%s", path);
    return 1;
}
