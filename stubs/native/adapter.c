/*
 * Stand-in for the adapters themselves, shared by the stand-in config and locate libraries:
 * reads the simulated adapters from the device list file and keeps each adapter's state
 * (configuration, pairing, reboot, error memory, trace) in files of a state folder.
 *
 * VOCOM_STUB_DEVICES  device list file; default devices.txt beside the library
 * VOCOM_STUB_STATE    state folder; default the device list path plus ".state"
 * VOCOM_STUB_REBOOT_MS  length of a reboot (default 4000): the first half the adapter is
 *                       gone, the second half it reports BOOTING
 * What the adapter measures (supply, ignition, pin 8, temperature) is read from its vehicle side.
 */
#define _GNU_SOURCE
#include "adapter.h"
#include <arpa/inet.h>
#include <dlfcn.h>
#include <errno.h>
#include <fcntl.h>
#include <limits.h>
#include <signal.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/file.h>
#include <sys/stat.h>
#include <sys/time.h>
#include <time.h>
#include <unistd.h>

int64_t now_ms(void)
{
    struct timeval tv;
    gettimeofday(&tv, NULL);
    return (int64_t)tv.tv_sec * 1000 + tv.tv_usec / 1000;
}

/* Sleeps the whole time: the runtime's signals (e.g. its garbage collector's) cut usleep short. */
void sleep_ms(int ms)
{
    struct timespec left = {ms / 1000, (ms % 1000) * 1000000L};
    while (nanosleep(&left, &left) == -1 && errno == EINTR)
        ;
}

void copy_str(char *dst, int size, const char *src)
{
    snprintf(dst, size, "%s", src ? src : "");
}

/* "2024-05-01 12:34:56.123456": the 26 characters an error memory line starts with */
void timestamp(char out[27])
{
    struct timeval tv;
    struct tm tm;
    gettimeofday(&tv, NULL);
    localtime_r(&tv.tv_sec, &tm);
    strftime(out, 20, "%Y-%m-%d %H:%M:%S", &tm);
    snprintf(out + 19, 8, ".%06ld", (long)tv.tv_usec);
}

static const char *devices_path(void)
{
    static char path[PATH_MAX];
    const char *env = getenv("VOCOM_STUB_DEVICES");
    if (env && *env) return env;
    Dl_info info;
    if (!path[0] && dladdr((void *)devices_path, &info) && info.dli_fname) {
        const char *slash = strrchr(info.dli_fname, '/');
        int dir = slash ? (int)(slash + 1 - info.dli_fname) : 0;
        snprintf(path, sizeof path, "%.*sdevices.txt", dir, info.dli_fname);
    }
    return path;
}

const char *state_dir(void)
{
    static __thread char dir[PATH_MAX];
    const char *env = getenv("VOCOM_STUB_STATE");
    if (env && *env) copy_str(dir, sizeof dir, env);
    else snprintf(dir, sizeof dir, "%s.state", devices_path());
    mkdir(dir, 0777);
    return dir;
}

void state_file(const adapter *a, const char *ext, char *path, int size)
{
    snprintf(path, size, "%s/%s.%s", a->dir, a->serial, ext);
}

static char *trim(char *s)
{
    while (*s == ' ' || *s == '\t') s++;
    char *end = s + strlen(s);
    while (end > s && strchr(" \t\r\n", end[-1])) *--end = 0;
    return s;
}

int read_adapters(adapter *list, int max)
{
    FILE *f = fopen(devices_path(), "r");
    if (!f) return 0;
    char line[512];
    int n = 0;
    while (n < max && fgets(line, sizeof line, f)) {
        char *fields[4] = {0}, *p = trim(line);
        if (!*p || *p == '#') continue;
        for (int i = 0; i < 4 && p; i++) {
            fields[i] = trim(strsep(&p, ";"));
        }
        if (!fields[3] || !*fields[0] || strlen(fields[0]) > 9) continue;
        adapter *a = &list[n++];
        copy_str(a->serial, sizeof a->serial, fields[0]);
        copy_str(a->name, sizeof a->name, fields[1]);
        a->variant = (uint8_t)atoi(fields[2]);
        copy_str(a->connection, sizeof a->connection, fields[3]);
        copy_str(a->dir, sizeof a->dir, state_dir());
    }
    fclose(f);
    return n;
}

/* Adapters on USB answer on an IPv6 link-local address of their own interface, the others on
   an IPv4 address; both are made from the serial number. */
static int is_usb(const adapter *a) { return strcmp(a->connection, "USB") == 0; }

static void address_of(const adapter *a, char *ip, int size, uint32_t *index)
{
    unsigned long n = strtoul(a->serial, NULL, 10);
    if (is_usb(a)) {
        snprintf(ip, size, "fe80::%lx:%lx", (n >> 16) & 0xffff, n & 0xffff);
        *index = 2 + n % 64;
    } else {
        snprintf(ip, size, "127.%lu.%lu.%lu", (n >> 16) & 255, (n >> 8) & 255, n & 255);
        *index = 0;
    }
}

int find_adapter_by_address(int family, const char *address, adapter *out)
{
    char text[64], own[64];
    unsigned char want[16], have[16];
    copy_str(text, sizeof text, address);
    char *zone = strchr(text, '%');
    if (zone) *zone++ = 0;
    int af = family == 23 ? AF_INET6 : family == 2 ? AF_INET : -1;
    if (af < 0 || inet_pton(af, text, want) != 1) return 0;

    adapter list[64];
    int n = read_adapters(list, 64);
    for (int i = 0; i < n; i++) {
        uint32_t index;
        address_of(&list[i], own, sizeof own, &index);
        if ((af == AF_INET6) != is_usb(&list[i]) || inet_pton(af, own, have) != 1) continue;
        if (memcmp(want, have, af == AF_INET6 ? 16 : 4) != 0) continue;
        if (af == AF_INET6 && zone && (uint32_t)atoi(zone) != index) continue;
        *out = list[i];
        return 1;
    }
    return 0;
}

static int64_t reboot_length(void)
{
    const char *env = getenv("VOCOM_STUB_REBOOT_MS");
    return env && *env ? atoll(env) : 4000;
}

int phase(const adapter_state *s)
{
    if (!s->reboot_ms) return PHASE_UP;
    int64_t t = now_ms() - s->reboot_ms, length = reboot_length();
    return t < 0 || t >= length ? PHASE_UP : t < length / 2 ? PHASE_DOWN : PHASE_BOOTING;
}

int updating(const adapter_state *s)
{
    return s->update_pid && (s->update_pid == getpid() || kill(s->update_pid, 0) == 0);
}

/* Factory settings: the listed name, WLAN as the adapter is connected, no pairing. */
static void factory_settings(const adapter *a, adapter_state *s)
{
    memset(&s->config, 0, sizeof s->config);
    s->config.size = sizeof s->config;
    copy_str(s->config.DeviceName, sizeof s->config.DeviceName, a->name);
    const char *modes[] = {"USB", "Infra", "AP", "Direct"};
    for (int i = 1; i < 4; i++)
        if (strcmp(a->connection, modes[i]) == 0) s->config.WlanType = (uint8_t)i;
    s->config.WlanInfraEncryption = s->config.WlanAPEncryption = 2;
    s->config.WlanAPBroadcastSSID = s->config.WlanAPDHCPServer = 1;
    copy_str(s->config.WlanInfraIP, sizeof s->config.WlanInfraIP, "DHCP");
    copy_str(s->config.WlanInfraIP6, sizeof s->config.WlanInfraIP6, "DHCP");
    s->tester[0] = s->paired_host[0] = 0;
    copy_str(s->country, sizeof s->country, "00");
    s->ca[0] = s->client[0] = 0;
    s->key = 0;
    s->defaults_pending = 0;
}

int vehicle(const adapter *a, const char *key, char *value, int size)
{
    char path[PATH_MAX], line[128];
    size_t len = strlen(key);
    state_file(a, "vehicle", path, sizeof path);
    FILE *f = fopen(path, "r");
    value[0] = 0;
    while (f && !value[0] && fgets(line, sizeof line, f))
        if (strncmp(line, key, len) == 0 && line[len] == '=') {
            line[strcspn(line, "\r\n")] = 0;
            copy_str(value, size, line + len + 1);
        }
    if (f) fclose(f);
    return value[0] != 0;
}

/* A value the adapter measures on the vehicle side; fallback without its key. */
static long measured(const adapter *a, const char *key, long fallback)
{
    char value[32];
    return vehicle(a, key, value, sizeof value) ? atol(value) : fallback;
}

int state_open(const adapter *a, adapter_state *s)
{
    char path[PATH_MAX];
    state_file(a, "state", path, sizeof path);
    int fd = open(path, O_RDWR | O_CREAT, 0666);
    if (fd < 0) return -1;
    flock(fd, LOCK_EX);
    if (pread(fd, s, sizeof *s, 0) != (ssize_t)sizeof *s || s->size != sizeof *s) {
        memset(s, 0, sizeof *s);
        s->size = sizeof *s;
        factory_settings(a, s);
        copy_str(s->version, sizeof s->version, "1.0.0");
        log_error(a, 1010, "Power up");
        pwrite(fd, s, sizeof *s, 0);
    }
    if (s->reboot_ms && now_ms() - s->reboot_ms >= reboot_length()) {
        s->reboot_ms = 0;
        if (s->defaults_pending) factory_settings(a, s);
        log_error(a, 1010, "Power up");
        pwrite(fd, s, sizeof *s, 0);
    }
    /* measured now: 12 V supply, no ignition, 35 degrees C unless the vehicle side says otherwise */
    s->status.dwKL30 = (uint32_t)measured(a, "kl30", 12000);
    s->status.dwKL15 = (uint32_t)measured(a, "kl15", 0);
    s->status.OBD8 = (uint32_t)measured(a, "obd8", 0);
    s->status.Temp = (int32_t)measured(a, "temperature", 35);
    return fd;
}

void state_close(int fd, const adapter_state *s, int write)
{
    if (fd < 0) return;
    if (write) pwrite(fd, s, sizeof *s, 0);
    flock(fd, LOCK_UN);
    close(fd);
}

void fill_multicast(const adapter *a, const adapter_state *s, MULTICAST *m)
{
    char host[65] = "";
    uint32_t index;
    memset(m, 0, sizeof *m);
    m->size = sizeof *m;
    memcpy(m->serialNumber, a->serial, strlen(a->serial));
    m->UpdateFrequency = 1000;
    if (is_usb(a)) {
        m->IPv6Enable = 1;
        address_of(a, m->IPv6Address, sizeof m->IPv6Address, &index);
        m->IPv6InterfaceIndex = index;
    } else {
        m->IPv4Enable = 1;
        address_of(a, m->IPv4Address, sizeof m->IPv4Address, &index);
    }
    copy_str(m->PairedTester, sizeof m->PairedTester, s->tester);
    gethostname(host, sizeof host - 1);
    m->IsPaired = !s->tester[0] ? 0 : strcmp(s->paired_host, host) == 0 ? 1 : 2;
    m->uKl15 = s->status.dwKL15 >= 500;
    m->uKl30 = s->status.dwKL30 >= 500;
    m->DateTime = (uint32_t)time(NULL);
    copy_str(m->DeviceName, sizeof m->DeviceName, s->config.DeviceName);
    copy_str(m->DeviceID, sizeof m->DeviceID, s->config.DeviceId);
    m->DeviceVariant = a->variant;
    copy_str(m->DeviceStatus, sizeof m->DeviceStatus,
             phase(s) == PHASE_BOOTING ? "BOOTING" : updating(s) ? "UPDATE" : "IDLE");
    copy_str(m->ConnectionType, sizeof m->ConnectionType, a->connection);
    copy_str(m->PackageVersion, sizeof m->PackageVersion, s->version);
    copy_str(m->VersionBootimage, sizeof m->VersionBootimage, s->version);
    copy_str(m->VersionAppimage, sizeof m->VersionAppimage, s->version);
    unsigned long n = strtoul(a->serial, NULL, 10);
    snprintf(m->WlanMacAddress, sizeof m->WlanMacAddress, "02:00:%02lx:%02lx:%02lx:%02lx",
             (n >> 24) & 255, (n >> 16) & 255, (n >> 8) & 255, n & 255);
}

static void append(const adapter *a, const char *ext, const char *line)
{
    char path[PATH_MAX];
    state_file(a, ext, path, sizeof path);
    FILE *f = fopen(path, "a");
    if (!f) return;
    fputs(line, f);
    fclose(f);
}

void log_error(const adapter *a, int code, const char *text)
{
    char ts[27], line[256];
    timestamp(ts);
    snprintf(line, sizeof line, "%s %d %s\n", ts, code, text);
    append(a, "errors", line);
}

void log_trace(const adapter *a, const char *fmt, ...)
{
    char ts[27], line[512];
    va_list args;
    timestamp(ts);
    int n = snprintf(line, sizeof line, "%s ", ts);
    va_start(args, fmt);
    vsnprintf(line + n, sizeof line - n - 1, fmt, args);
    va_end(args);
    strcat(line, "\n");
    append(a, "trace", line);
}
