/*
 * Stand-in for the adapter's native locate library (registry value "Locate Dll"), the exports
 * BaseLocateAPI resolves: the list of the adapters that answer (from the device list file and
 * their state, see adapter.c), the device mapping (sections 1..8) and the log levels of the
 * adapter software, both kept in files of the state folder. Results: 0 success, 1 error,
 * 7 buffer too small.
 */
#define _GNU_SOURCE
#include "adapter.h"
#include <fcntl.h>
#include <limits.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/file.h>
#include <unistd.h>

#define EXPORT __attribute__((visibility("default")))
#define OK 0
#define FAILED 1
#define BUFFER_TOO_SMALL 7

EXPORT int GetDeviceList(MULTICAST *records, uint32_t *count)
{
    if (!count || (*count && !records)) return FAILED;
    adapter list[64];
    adapter_state s;
    uint32_t found = 0;
    int n = read_adapters(list, 64);
    for (int i = 0; i < n; i++) {
        int fd = state_open(&list[i], &s);
        if (fd < 0) continue;
        if (phase(&s) != PHASE_DOWN) {
            if (found < *count) fill_multicast(&list[i], &s, &records[found]);
            found++;
        }
        state_close(fd, &s, 0);
    }
    int rc = found > *count ? BUFFER_TOO_SMALL : OK;
    *count = found;
    return rc;
}

/* ---- settings files of the state folder, one "key;value..." line each */

#pragma pack(push, 1)
typedef struct {
    uint32_t SectionID;
    char Mode[16];
    char Object[32];
    char Name[65];
} INITINFORMATION;
#pragma pack(pop)

/* Opens and locks a settings file; its lines are read into lines (at most max). */
static FILE *open_settings(const char *name, char lines[][160], int max, int *n)
{
    char path[PATH_MAX];
    snprintf(path, sizeof path, "%s/%s", state_dir(), name);
    int fd = open(path, O_RDWR | O_CREAT, 0666);
    FILE *f = fd >= 0 ? fdopen(fd, "r+") : NULL;
    if (!f) return NULL;
    flock(fd, LOCK_EX);
    *n = 0;
    while (*n < max && fgets(lines[*n], 160, f)) {
        lines[*n][strcspn(lines[*n], "\r\n")] = 0;
        if (lines[*n][0]) (*n)++;
    }
    return f;
}

static void close_settings(FILE *f, char lines[][160], int n, int write)
{
    if (write) {
        rewind(f);
        if (ftruncate(fileno(f), 0) == 0)
            for (int i = 0; i < n; i++) fprintf(f, "%s\n", lines[i]);
    }
    fclose(f);
}

/* The line whose first field is key, or -1. */
static int find_line(char lines[][160], int n, const char *key)
{
    size_t len = strlen(key);
    for (int i = 0; i < n; i++)
        if (strncmp(lines[i], key, len) == 0 && lines[i][len] == ';') return i;
    return -1;
}

/* ---- device mapping: "section;mode;object;name"; an unset section maps section 1 to any
   adapter and the others to none, in mode AUTO. */

EXPORT int GetDeviceInformation(INITINFORMATION *item)
{
    if (!item || item->SectionID < 1 || item->SectionID > 8) return FAILED;
    char lines[16][160], key[8];
    int n;
    FILE *f = open_settings("mapping.txt", lines, 16, &n);
    if (!f) return FAILED;
    snprintf(key, sizeof key, "%u", item->SectionID);
    int i = find_line(lines, n, key);
    char *fields[4] = {key, "AUTO", item->SectionID == 1 ? "ANY" : "NO", ""};
    char *p = i >= 0 ? lines[i] : NULL;
    for (int k = 0; p && k < 4; k++) fields[k] = strsep(&p, ";");
    copy_str(item->Mode, sizeof item->Mode, fields[1]);
    copy_str(item->Object, sizeof item->Object, fields[2]);
    copy_str(item->Name, sizeof item->Name, fields[3] ? fields[3] : "");
    close_settings(f, lines, n, 0);
    return OK;
}

EXPORT int SetDeviceInformation(const INITINFORMATION *item)
{
    if (!item || item->SectionID < 1 || item->SectionID > 8) return FAILED;
    char mode[16], object[32], name[65], lines[16][160], key[8];
    copy_str(mode, sizeof mode, item->Mode);
    copy_str(object, sizeof object, item->Object);
    copy_str(name, sizeof name, item->Name);
    int sn = strncmp(object, "SN", 2) == 0 && object[2] && strspn(object + 2, "0123456789") == strlen(object + 2);
    if (strcmp(mode, "USB") && strcmp(mode, "WIRELESS") && strcmp(mode, "AUTO")) return FAILED;
    if (strcmp(object, "NO") && strcmp(object, "ANY") && !sn) return FAILED;
    if (strchr(name, ';') || strchr(name, '\n')) return FAILED;
    int n;
    FILE *f = open_settings("mapping.txt", lines, 16, &n);
    if (!f) return FAILED;
    snprintf(key, sizeof key, "%u", item->SectionID);
    int i = find_line(lines, n, key);
    if (i < 0) i = n++;
    snprintf(lines[i], 160, "%s;%s;%s;%s", key, mode, object, name);
    close_settings(f, lines, n, 1);
    return OK;
}

/* ---- log levels: "module;value"; a module logs errors only and streams without limit until
   set otherwise. "<module>_StreamSize" (or "_StreamSize" for all) is a byte count or INFINITE.
   Levels are the names of VocomLoggingDefines.VocomLoggingLevelEnum, which the logging page
   offers (also taken: DEBUG, INFO, WARNING, ERROR, NONE); the page also sets the configurator's
   and the monitor's own level. */

static const char *modules[] = {"J2534", "J2534-1", "RP1210C", "VocomConfiguration", "VocomLocate", "VocomService",
                                "VocomConfiguratorGUI", "VocomMonitor"};

/* 1 for a log level module, 2 for a stream size, 0 for an unknown name */
static int module_kind(const char *module)
{
    const char *suffix = module ? strstr(module, "_StreamSize") : NULL;
    size_t len = suffix && !suffix[11] ? (size_t)(suffix - module) : module ? strlen(module) : 0;
    if (suffix && !suffix[11] && len == 0) return 2;
    for (size_t i = 0; module && i < sizeof modules / sizeof modules[0]; i++)
        if (strlen(modules[i]) == len && strncmp(module, modules[i], len) == 0) return suffix && !suffix[11] ? 2 : 1;
    return 0;
}

EXPORT int GetLogLevel(const char *module, char *value, uint32_t *size)
{
    int kind = module_kind(module);
    if (!kind || !size) return FAILED;
    char lines[32][160];
    int n;
    FILE *f = open_settings("loglevels.txt", lines, 32, &n);
    if (!f) return FAILED;
    int i = find_line(lines, n, module);
    const char *level = i >= 0 ? lines[i] + strlen(module) + 1 : kind == 1 ? "ERROR_LEVEL" : "INFINITE";
    uint32_t needed = (uint32_t)strlen(level) + 1;
    int rc = needed > *size || !value ? BUFFER_TOO_SMALL : OK;
    if (rc == OK) copy_str(value, (int)*size, level);
    *size = needed;
    close_settings(f, lines, n, 0);
    return rc;
}

EXPORT int SetLogLevel(const char *module, const char *value)
{
    static const char *levels[] = {"ALL_LEVEL", "INFO_LEVEL", "WARN", "ERROR_LEVEL", "OFF",
                                   "DEBUG", "INFO", "WARNING", "ERROR", "NONE"};
    int kind = module_kind(module), valid = 0;
    if (!kind || !value) return FAILED;
    for (int i = 0; kind == 1 && i < 10; i++) valid |= strcmp(value, levels[i]) == 0;
    if (kind == 2)
        valid = strcmp(value, "INFINITE") == 0 || (*value && strspn(value, "0123456789") == strlen(value) && strlen(value) < 19);
    if (!valid) return FAILED;
    char lines[32][160];
    int n;
    FILE *f = open_settings("loglevels.txt", lines, 32, &n);
    if (!f) return FAILED;
    int i = find_line(lines, n, module);
    if (i < 0) i = n++;
    snprintf(lines[i], 160, "%s;%s", module, value);
    close_settings(f, lines, n, 1);
    return OK;
}
