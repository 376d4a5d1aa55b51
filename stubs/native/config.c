/*
 * Stand-in for the adapter's native configuration library (registry value "Config Dll"), the
 * 17 exports BaseConfigAPI resolves. Each call addresses one simulated adapter by address
 * family, address and port, as the real library reaches the adapter over the network; an
 * address no listed adapter answers on, or an adapter that is rebooting, fails with ERROR.
 * What is set is kept in the adapter's state (adapter.c) and read back from there.
 * VOCOM_STUB_STEP_MS: pause between two progress reports of an update (default 100).
 * One export more than the real library is known to have: ComTest, the configurator's connection
 * test on the vehicle lines (CAN, J1708, DoIP), answered from the vehicle side the adapter is
 * plugged into, <state folder>/<serial>.vehicle (see ComTest below).
 */
#define _GNU_SOURCE
#include "adapter.h"
#include <arpa/inet.h>
#include <limits.h>
#include <openssl/pem.h>
#include <openssl/pkcs12.h>
#include <openssl/x509.h>
#include <pthread.h>
#include <stddef.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>
#include <zlib.h>

#define EXPORT __attribute__((visibility("default")))

/* Opens the state of the adapter on that address if it answers; -1 otherwise. */
static int reach(int family, const char *ip, uint16_t port, adapter *a, adapter_state *s)
{
    if (port != 80 || !ip || !find_adapter_by_address(family, ip, a)) return -1;
    int fd = state_open(a, s);
    if (fd >= 0 && phase(s) != PHASE_UP) {
        state_close(fd, s, 0);
        return -1;
    }
    return fd;
}

#define REACH(name)                                   \
    adapter a;                                        \
    adapter_state s;                                  \
    int fd = reach(family, ip, port, &a, &s);         \
    if (fd < 0) return RESULT_ERROR;                  \
    log_trace(&a, "%s", name)

EXPORT int GetConfiguration(int family, const char *ip, uint16_t port, DEVICECONFIG *config)
{
    if (!config || config->size != sizeof *config) return RESULT_ERROR;
    REACH("GetConfiguration");
    *config = s.config;
    state_close(fd, &s, 0);
    return RESULT_SUCCESS;
}

/* The fields of DEVICECONFIG after size, in order, with the rule a value must meet. */
enum { ANY, NAME, BYTE, FLAG, IP4, IP6, PSK, PREFIX, IP4MODE, IP6MODE };
static const struct { size_t offset, size; int rule, max; } fields[] = {
#define F(field, rule, max) {offsetof(DEVICECONFIG, field), sizeof(((DEVICECONFIG *)0)->field), rule, max}
    F(DeviceName, NAME, 0), F(DeviceId, ANY, 0), F(WlanType, BYTE, 3), F(FactoryWirelessMode, ANY, 0),
    F(WlanInfraSSID, ANY, 0), F(WlanInfraAuthType, BYTE, 2), F(WlanInfraEncryption, BYTE, 3),
    F(WlanInfraRoamingThreshold, BYTE, 255), F(WlanInfraUserName, ANY, 0), F(WlanInfraPSK, PSK, 0),
    F(WlanInfraUserPassword, ANY, 0), F(WlanInfraAllowedChannels, ANY, 0),
    F(WlanInfraNameserverIP, ANY, 0), F(WlanInfraIP, IP4MODE, 0), F(WlanInfraNetmask, IP4, 0),
    F(WlanInfraGateway, IP4, 0), F(WlanInfraIP6, IP6MODE, 0), F(WlanInfraSubPrefixLength6, PREFIX, 0),
    F(WlanAPBroadcastSSID, FLAG, 1), F(WlanAPSSID, ANY, 0), F(WlanAPEncryption, BYTE, 3),
    F(WlanAPPSK, PSK, 0), F(WlanAPChannel, BYTE, 165), F(WlanAPMaxClients, BYTE, 255),
    F(WlanAPDHCPServer, FLAG, 1), F(WlanAPOwnIP, IP4, 0), F(WlanAPNetmask, IP4, 0),
    F(WlanAPDHCPServerLeaseStart, IP4, 0), F(WlanAPDHCPServerLeaseEnd, IP4, 0),
#undef F
};

static int valid(const char *value, int rule, int max, size_t size)
{
    unsigned char buf[16];
    if (rule == BYTE || rule == FLAG) return *(const uint8_t *)value <= max;
    if (!memchr(value, 0, size)) return 0;
    size_t len = strlen(value);
    switch (rule) {
    case NAME: return len > 0;
    case IP4: return !len || inet_pton(AF_INET, value, buf) == 1;
    case IP6: return !len || inet_pton(AF_INET6, value, buf) == 1;
    /* the infrastructure addresses: the mode's name or the fixed address */
    case IP4MODE: return !strcmp(value, "DHCP") || !strcmp(value, "APIPA") || valid(value, IP4, 0, size);
    case IP6MODE: return !strcmp(value, "DHCP") || valid(value, IP6, 0, size);
    case PSK: return !len || (len >= 5 && len <= 63);
    case PREFIX: return !len || (strspn(value, "0123456789") == len && atoi(value) <= 128);
    default: return 1;
    }
}

/* Takes each valid field and refuses the others (they keep their value); SUCCESS only when
   every field was taken. The buffer gets the configuration as it now stands. */
EXPORT int SetConfiguration(int family, const char *ip, uint16_t port, DEVICECONFIG *config,
                            DEVICECONFIGRESULT *result, int size)
{
    if (!config || !result || config->size != sizeof *config) return RESULT_ERROR;
    REACH("SetConfiguration");
    int rc = RESULT_SUCCESS, n = (int)(sizeof fields / sizeof fields[0]);
    for (int i = 0; i < n; i++) {
        char *from = (char *)config + fields[i].offset, *to = (char *)&s.config + fields[i].offset;
        int ok = valid(from, fields[i].rule, fields[i].max, fields[i].size);
        if (ok) memcpy(to, from, fields[i].size);
        else rc = RESULT_ERROR;
        if (i < size) result->Result[i] = ok ? RESULT_SUCCESS : RESULT_ERROR;
    }
    for (int i = n; i < size; i++) result->Result[i] = 0;
    *config = s.config;
    state_close(fd, &s, 1);
    return rc;
}

EXPORT int GetStatus(int family, const char *ip, uint16_t port, MULTICAST *multicast)
{
    if (!multicast) return RESULT_ERROR;
    REACH("GetStatus");
    fill_multicast(&a, &s, multicast);
    state_close(fd, &s, 0);
    return RESULT_SUCCESS;
}

EXPORT int GetDeviceStatus(int family, const char *ip, uint16_t port, DEVICESTATUS *status)
{
    if (!status) return RESULT_ERROR;
    REACH("GetDeviceStatus");
    memset(status, 0, sizeof *status);
    fill_multicast(&a, &s, &status->Multicast);
    status->StatusInformation = s.status;
    copy_str(status->FirmwareInformation.Sf2FwVersion, 32, s.version);
    WLANCONPARAMS *w = &status->WlanConnectionParams;
    if (strcmp(a.connection, "Infra") == 0) {
        copy_str(w->WlanSSID, sizeof w->WlanSSID, s.config.WlanInfraSSID);
        w->WlanAuthType = s.config.WlanInfraAuthType;
        w->WlanEncrType = s.config.WlanInfraEncryption;
    } else if (strcmp(a.connection, "USB") != 0) {
        copy_str(w->WlanSSID, sizeof w->WlanSSID, s.config.WlanAPSSID);
        w->WlanEncrType = s.config.WlanAPEncryption;
    }
    /* WLAN quality from the vehicle side's wlan= (%), graded by the suite's default thresholds:
       1 weak, 2 reasonable (50), 3 good (70), 4 excellent (90); 0 unknown on USB or without it */
    char value[32];
    if (strcmp(a.connection, "USB") != 0 && vehicle(&a, "wlan", value, sizeof value)) {
        int q = atoi(value);
        status->VbatAndWlanQStatus.WlanQuality = q >= 90 ? 4 : q >= 70 ? 3 : q >= 50 ? 2 : 1;
    }
    /* battery quality from the supply voltage: 1 critical low .. 5 critical high */
    uint32_t mv = s.status.dwKL30;
    status->VbatAndWlanQStatus.VBatQuality = mv < 10500 ? 1 : mv < 11800 ? 2 : mv < 14800 ? 3 : mv < 16000 ? 4 : 5;
    state_close(fd, &s, 0);
    return RESULT_SUCCESS;
}

EXPORT int Reboot(int family, const char *ip, uint16_t port)
{
    REACH("Reboot");
    int busy = updating(&s);
    if (!busy) s.reboot_ms = now_ms();
    state_close(fd, &s, !busy);
    return busy ? RESULT_ERROR : RESULT_SUCCESS;
}

/* The factory settings take effect with the next reboot. */
EXPORT int SetFactoryDefaults(int family, const char *ip, uint16_t port)
{
    REACH("SetFactoryDefaults");
    s.defaults_pending = 1;
    state_close(fd, &s, 1);
    return RESULT_SUCCESS;
}

/* The host name comes as hex of its UTF-8 bytes; an empty one unpairs. */
EXPORT int PairDevice(int family, const char *ip, uint16_t port, const char *hex)
{
    size_t len = hex ? strlen(hex) : 0;
    if (!hex || len % 2 || len / 2 >= 65 || strspn(hex, "0123456789abcdefABCDEF") != len)
        return RESULT_ERROR;
    REACH("PairDevice");
    for (size_t i = 0; i < len / 2; i++) {
        char pair[3] = {hex[2 * i], hex[2 * i + 1], 0};
        s.tester[i] = (char)strtol(pair, NULL, 16);
    }
    s.tester[len / 2] = 0;
    s.paired_host[0] = 0;
    if (len) gethostname(s.paired_host, sizeof s.paired_host - 1);
    state_close(fd, &s, 1);
    return RESULT_SUCCESS;
}

EXPORT int SetCountryCode(int family, const char *ip, uint16_t port, const char *code)
{
    /* two capitals, "00", or the three digits of the numeric code the configurator's list uses */
    if (!code || !((strlen(code) == 2 &&
                    ((code[0] >= 'A' && code[0] <= 'Z' && code[1] >= 'A' && code[1] <= 'Z') || strcmp(code, "00") == 0)) ||
                   (strlen(code) == 3 && strspn(code, "0123456789") == 3)))
        return RESULT_ERROR;
    REACH("SetCountryCode");
    copy_str(s.country, sizeof s.country, code);
    state_close(fd, &s, 1);
    return RESULT_SUCCESS;
}

EXPORT int GetCountryCode(int family, const char *ip, uint16_t port, char *code, uint32_t size)
{
    if (!code) return RESULT_ERROR;
    REACH("GetCountryCode");
    int fits = strlen(s.country) < size;
    if (fits) copy_str(code, (int)size, s.country);
    state_close(fd, &s, 0);
    return fits ? RESULT_SUCCESS : RESULT_ERROR;
}

/* ---- certificates: "key=value" pairs separated by blanks, as the configurator reads them */

static void describe(X509 *cert, const char *prefix, char *out, size_t size)
{
    char issuer[256] = "", subject[256] = "", start[32] = "", end[32] = "";
    BIO *bio = BIO_new(BIO_s_mem());
    unsigned long flags = XN_FLAG_RFC2253 & ~ASN1_STRFLGS_ESC_MSB;
    X509_NAME_print_ex(bio, X509_get_issuer_name(cert), 0, flags);
    BIO_read(bio, issuer, sizeof issuer - 1);
    (void)BIO_reset(bio);
    X509_NAME_print_ex(bio, X509_get_subject_name(cert), 0, flags);
    BIO_read(bio, subject, sizeof subject - 1);
    BIO_free(bio);
    struct tm tm;
    if (ASN1_TIME_to_tm(X509_get0_notBefore(cert), &tm)) strftime(start, sizeof start, "%Y-%m-%d %H:%M:%S", &tm);
    if (ASN1_TIME_to_tm(X509_get0_notAfter(cert), &tm)) strftime(end, sizeof end, "%Y-%m-%d %H:%M:%S", &tm);
    snprintf(out, size, "%s_cert_present=1 %s_issuer=%s %s_subject=%s %s_start=%s %s_end=%s",
             prefix, prefix, issuer, prefix, subject, prefix, start, prefix, end);
}

/* A PKCS#12 file (opened with the password) installs the client certificate and key, with
   its CA when it holds one; a PEM or DER certificate installs the CA certificate. */
EXPORT int SetCertificate(int family, const char *ip, uint16_t port, const char *file, const char *password)
{
    FILE *f = file ? fopen(file, "rb") : NULL;
    if (!f) return RESULT_ERROR;
    X509 *ca = NULL, *client = NULL;
    EVP_PKEY *key = NULL;
    STACK_OF(X509) *chain = NULL;
    PKCS12 *p12 = d2i_PKCS12_fp(f, NULL);
    if (p12) {
        if (PKCS12_parse(p12, password ? password : "", &key, &client, &chain) && chain && sk_X509_num(chain) > 0)
            ca = X509_dup(sk_X509_value(chain, 0));
        PKCS12_free(p12);
    } else {
        rewind(f);
        ca = PEM_read_X509(f, NULL, NULL, NULL);
        if (!ca) {
            rewind(f);
            ca = d2i_X509_fp(f, NULL);
        }
    }
    fclose(f);
    int ok = ca || (client && key);
    int fd = -1;
    adapter a;
    adapter_state s;
    if (ok && (fd = reach(family, ip, port, &a, &s)) >= 0) {
        if (ca) describe(ca, "ca", s.ca, sizeof s.ca);
        if (client) describe(client, "client", s.client, sizeof s.client);
        if (client) s.key = 1;
        log_trace(&a, "SetCertificate %s", file);
        state_close(fd, &s, 1);
    }
    X509_free(ca);
    X509_free(client);
    EVP_PKEY_free(key);
    sk_X509_pop_free(chain, X509_free);
    return ok && fd >= 0 ? RESULT_SUCCESS : RESULT_ERROR;
}

EXPORT int GetCertificateInformation(int family, const char *ip, uint16_t port, char *text, uint32_t *size)
{
    if (!text || !size) return RESULT_ERROR;
    REACH("GetCertificateInformation");
    char info[1024];
    snprintf(info, sizeof info, "%s %s private_key_present=%d", s.ca[0] ? s.ca : "ca_cert_present=0",
             s.client[0] ? s.client : "client_cert_present=0", s.key);
    uint32_t room = *size ? *size : sizeof info;
    int rc = !s.ca[0] && !s.client[0] ? RESULT_NO_CERT : strlen(info) < room ? RESULT_SUCCESS : RESULT_ERROR;
    if (rc == RESULT_SUCCESS) copy_str(text, (int)room, info);
    else if (room) text[0] = 0;
    *size = rc == RESULT_SUCCESS ? (uint32_t)strlen(info) + 1 : 0;
    state_close(fd, &s, 0);
    return rc;
}

/* ---- files the adapter hands out */

static char *read_all(const char *path, size_t *len)
{
    FILE *f = fopen(path, "rb");
    char *data = NULL;
    *len = 0;
    if (!f) return calloc(1, 1);
    fseek(f, 0, SEEK_END);
    long n = ftell(f);
    rewind(f);
    data = malloc(n > 0 ? n + 1 : 1);
    *len = n > 0 ? fread(data, 1, n, f) : 0;
    data[*len] = 0;
    fclose(f);
    return data;
}

static void put(FILE *f, uint32_t value, int bytes)
{
    for (int i = 0; i < bytes; i++) fputc((value >> (8 * i)) & 255, f);
}

/* Writes a zip archive of stored (uncompressed) entries. */
static int write_zip(const char *path, int n, const char **names, char **data, size_t *lens)
{
    FILE *f = fopen(path, "wb");
    if (!f) return 0;
    uint32_t offsets[8], crcs[8], cd_start, cd_end;
    time_t t = time(NULL);
    struct tm tm;
    localtime_r(&t, &tm);
    uint32_t dostime = tm.tm_hour << 11 | tm.tm_min << 5 | tm.tm_sec / 2;
    uint32_t dosdate = (tm.tm_year - 80) << 9 | (tm.tm_mon + 1) << 5 | tm.tm_mday;
    for (int i = 0; i < n; i++) {
        offsets[i] = (uint32_t)ftell(f);
        crcs[i] = (uint32_t)crc32(0, (unsigned char *)data[i], (uInt)lens[i]);
        put(f, 0x04034b50, 4), put(f, 20, 2), put(f, 0, 2), put(f, 0, 2);
        put(f, dostime, 2), put(f, dosdate, 2), put(f, crcs[i], 4);
        put(f, lens[i], 4), put(f, lens[i], 4), put(f, strlen(names[i]), 2), put(f, 0, 2);
        fputs(names[i], f);
        fwrite(data[i], 1, lens[i], f);
    }
    cd_start = (uint32_t)ftell(f);
    for (int i = 0; i < n; i++) {
        put(f, 0x02014b50, 4), put(f, 20, 2), put(f, 20, 2), put(f, 0, 2), put(f, 0, 2);
        put(f, dostime, 2), put(f, dosdate, 2), put(f, crcs[i], 4), put(f, lens[i], 4), put(f, lens[i], 4);
        put(f, strlen(names[i]), 2), put(f, 0, 2), put(f, 0, 2), put(f, 0, 2), put(f, 0, 2), put(f, 0, 4);
        put(f, offsets[i], 4);
        fputs(names[i], f);
    }
    cd_end = (uint32_t)ftell(f);
    put(f, 0x06054b50, 4), put(f, 0, 2), put(f, 0, 2), put(f, n, 2), put(f, n, 2);
    put(f, cd_end - cd_start, 4), put(f, cd_start, 4), put(f, 0, 2);
    return fclose(f) == 0;
}

static int zip_state_files(const adapter *a, const char *file, int n, const char **names, const char **exts)
{
    char path[PATH_MAX], *data[8];
    size_t lens[8];
    for (int i = 0; i < n; i++) {
        state_file(a, exts[i], path, sizeof path);
        data[i] = read_all(path, &lens[i]);
    }
    int ok = write_zip(file, n, names, data, lens);
    for (int i = 0; i < n; i++) free(data[i]);
    return ok;
}

EXPORT int GetTraces(int family, const char *ip, uint16_t port, const char *file)
{
    if (!file || !*file) return RESULT_ERROR;
    REACH("GetTraces");
    const char *names[] = {"trace.txt"}, *exts[] = {"trace"};
    int ok = zip_state_files(&a, file, 1, names, exts);
    state_close(fd, &s, 0);
    return ok ? RESULT_SUCCESS : RESULT_ERROR;
}

/* The service data: error memory, trace and a summary of the adapter. */
EXPORT int GetServiceData(int family, const char *ip, uint16_t port, const char *file)
{
    if (!file || !*file) return RESULT_ERROR;
    REACH("GetServiceData");
    char path[PATH_MAX];
    state_file(&a, "summary", path, sizeof path);
    FILE *f = fopen(path, "w");
    if (f) {
        fprintf(f, "serial=%s\nname=%s\nvariant=%d\nconnection=%s\nversion=%s\npackage=%s\ncountry=%s\n"
                   "tester=%s\nkl30_mv=%u\ntemperature=%d\n",
                a.serial, s.config.DeviceName, a.variant, a.connection, s.version, s.package, s.country,
                s.tester, s.status.dwKL30, s.status.Temp);
        fclose(f);
    }
    const char *names[] = {"errormemory.txt", "trace.txt", "summary.txt"}, *exts[] = {"errors", "trace", "summary"};
    int ok = f && zip_state_files(&a, file, 3, names, exts);
    state_close(fd, &s, 0);
    return ok ? RESULT_SUCCESS : RESULT_ERROR;
}

EXPORT int GetErrorMemory(int family, const char *ip, uint16_t port, const char *file)
{
    if (!file || !*file) return RESULT_ERROR;
    REACH("GetErrorMemory");
    char path[PATH_MAX];
    size_t len;
    state_file(&a, "errors", path, sizeof path);
    char *data = read_all(path, &len);
    FILE *f = fopen(file, "wb");
    int ok = f && fwrite(data, 1, len, f) == len;
    if (f) ok &= fclose(f) == 0;
    free(data);
    state_close(fd, &s, 0);
    return ok ? RESULT_SUCCESS : RESULT_ERROR;
}

EXPORT int ClearErrorMemory(int family, const char *ip, uint16_t port)
{
    REACH("ClearErrorMemory");
    char path[PATH_MAX];
    state_file(&a, "errors", path, sizeof path);
    int ok = truncate(path, 0) == 0;
    state_close(fd, &s, 0);
    return ok ? RESULT_SUCCESS : RESULT_ERROR;
}

/* Checks supply, temperature and the stored configuration and writes the report; a failed
   check is also entered in the error memory. An empty test type runs every check. */
EXPORT int SelfTest(int family, const char *ip, uint16_t port, const char *type, const char *file)
{
    if (!file || !*file) return RESULT_ERROR;
    REACH("SelfTest");
    char ts[27];
    int supply = s.status.dwKL30 >= 9000 && s.status.dwKL30 <= 32000;
    int temperature = s.status.Temp >= -40 && s.status.Temp <= 85;
    int config = s.config.size == sizeof s.config && s.config.DeviceName[0];
    int all = !type || !*type;
    FILE *f = fopen(file, "w");
    if (f) {
        timestamp(ts);
        fprintf(f, "Self test %s %s\n", a.serial, ts);
        if (all || strstr(type, "supply"))
            fprintf(f, "Supply KL30 %u mV: %s\n", s.status.dwKL30, supply ? "OK" : "FAILED");
        if (all || strstr(type, "temperature"))
            fprintf(f, "Temperature %d C: %s\n", s.status.Temp, temperature ? "OK" : "FAILED");
        if (all || strstr(type, "configuration"))
            fprintf(f, "Configuration: %s\n", config ? "OK" : "FAILED");
        fprintf(f, "Result: %s\n", supply && temperature && config ? "PASSED" : "FAILED");
        fclose(f);
        if (!(supply && temperature && config)) log_error(&a, 2001, "Self test failed");
    }
    state_close(fd, &s, 0);
    return f ? RESULT_SUCCESS : RESULT_ERROR;
}

/* ---- connection test, on the vehicle side (vehicle() in adapter.c) */

/* The adapter listens on a vehicle line for 50 ms. bus "CAN": channel 0 or 1 at baudrate (0: the
   adapter detects the rate itself); "J1708"; "DOIP": the adapter runs its Ethernet detection and
   keeps the result as uDoipState (2 none, 3 type A, 4 type B; DoIP adapters, variant 4, only),
   which GetDeviceStatus reports. SUCCESS when the vehicle answers; *detected is the baud rate
   found, for DOIP the detected state. */
EXPORT int ComTest(int family, const char *ip, uint16_t port, const char *bus, int channel,
                   uint32_t baudrate, uint32_t *detected)
{
    if (!bus || !detected) return RESULT_ERROR;
    adapter a;
    adapter_state s;
    int fd = reach(family, ip, port, &a, &s);
    if (fd < 0) return RESULT_ERROR;
    char value[32], key[8];
    uint32_t found = 0;
    int doip = strcmp(bus, "DOIP") == 0;
    if (strcmp(bus, "CAN") == 0 && (channel == 0 || channel == 1)) {
        snprintf(key, sizeof key, "can%d", channel + 1);
        uint32_t rate = vehicle(&a, key, value, sizeof value) ? (uint32_t)strtoul(value, NULL, 10) : 0;
        found = !baudrate || baudrate == rate ? rate : 0;
    } else if (strcmp(bus, "J1708") == 0) {
        found = vehicle(&a, "j1708", value, sizeof value) ? (uint32_t)strtoul(value, NULL, 10) : 0;
    } else if (doip && a.variant == 4) {
        vehicle(&a, "doip", value, sizeof value);
        found = s.status.uDoipState = strcmp(value, "A") == 0 ? 3 : strcmp(value, "B") == 0 ? 4 : 2;
    }
    state_close(fd, &s, doip && found);
    sleep_ms(50);
    *detected = found;
    return (doip ? found >= 3 : found > 0) ? RESULT_SUCCESS : RESULT_ERROR;
}

/* ---- update: runs on its own thread and reports "STATE;PERCENT" through the callback
   (Upload, Update, then Reboot; Error on failure). A callback answering false stops the update.
   The adapter then runs the package's firmware version and reboots: on a Reboot request within
   REBOOT_DUE_MS, else by itself when that time is up. */

#define REBOOT_DUE_MS 5000

typedef int (*progress_fn)(const char *text);
typedef struct {
    adapter a;
    char file[PATH_MAX];
    progress_fn progress;
} update_job;

static pthread_mutex_t jobs_lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_t jobs[16];
static int job_count;
static volatile int stopping;

static int step_ms(void)
{
    const char *env = getenv("VOCOM_STUB_STEP_MS");
    return env && *env ? atoi(env) : 100;
}

static int report(update_job *job, const char *stage, int percent)
{
    char text[32];
    snprintf(text, sizeof text, "%s;%d", stage, percent);
    return !stopping && job->progress(text);
}

static uint32_t get(const unsigned char *p, int bytes)
{
    uint32_t value = 0;
    while (bytes--) value = value << 8 | p[bytes];
    return value;
}

/* The APP version of the package's VERSION_INFO, the first zip entry of that name in any folder
   (stored or deflated), whose lines "APP=<version>:<file>" FirmwareVersionInfo reads; version
   stays as it is without one. */
static void package_version(const char *file, char *version, int size)
{
    size_t len, end = 0, at;
    unsigned char *zip = (unsigned char *)read_all(file, &len);
    char text[4096];
    for (size_t i = len >= 22 ? len - 21 : 0; !end && i-- > 0;)
        if (get(zip + i, 4) == 0x06054b50) end = i + 1;
    at = end ? get(zip + end + 15, 4) : len;
    for (uint32_t n = end ? get(zip + end + 9, 2) : 0; n-- && at + 46 <= len;) {
        unsigned char *entry = zip + at;
        uint32_t method = get(entry + 10, 2), size_in = get(entry + 20, 4), name_len = get(entry + 28, 2);
        size_t local = get(entry + 42, 4), data;
        at += 46 + name_len + get(entry + 30, 2) + get(entry + 32, 2);
        if (get(entry, 4) != 0x02014b50 || at > len) break;
        const char *name = (const char *)entry + 46, *base = memrchr(name, '/', name_len);
        base = base ? base + 1 : name;
        if (name + name_len - base != 12 || memcmp(base, "VERSION_INFO", 12)) continue;
        if (local + 30 > len || (data = local + 30 + get(zip + local + 26, 2) + get(zip + local + 28, 2)) + size_in > len)
            break;
        z_stream z = {.next_in = zip + data, .avail_in = size_in, .next_out = (Bytef *)text, .avail_out = sizeof text - 1};
        size_t text_len = method == 0 ? (size_in < sizeof text ? size_in : sizeof text - 1) : 0;
        memcpy(text, zip + data, text_len);
        if (method == 8 && inflateInit2(&z, -MAX_WBITS) == Z_OK) {
            inflate(&z, Z_FINISH);
            text_len = z.total_out;
            inflateEnd(&z);
        }
        text[text_len] = 0;
        char *save, *line = strtok_r(text, "\r\n", &save);
        for (; line; line = strtok_r(NULL, "\r\n", &save)) {
            /* split at '=' and ':' into exactly three parts */
            char *first = line + strcspn(line, "=:"), *second = *first ? first + 1 + strcspn(first + 1, "=:") : first;
            if (*second && !second[1 + strcspn(second + 1, "=:")] && first == line + 3 && !strncmp(line, "APP", 3))
                snprintf(version, size, "%.*s", (int)(second - first - 1), first + 1);
        }
        break;
    }
    free(zip);
}

static void *run_update(void *arg)
{
    update_job *job = arg;
    adapter_state s;
    size_t len;
    int ok = 1;
    char *package = read_all(job->file, &len);
    uint32_t crc = (uint32_t)crc32(0, (unsigned char *)package, (uInt)len);
    free(package);
    const char *stages[] = {"Upload", "Update"};
    for (int stage = 0; stage < 2 && ok; stage++)
        for (int percent = 0; percent <= 100 && ok; percent += 10) {
            ok = report(job, stages[stage], percent);
            sleep_ms(step_ms());
        }
    int fd = state_open(&job->a, &s);
    if (fd >= 0) {
        s.update_pid = 0;
        if (ok) {
            const char *name = strrchr(job->file, '/');
            copy_str(s.package, sizeof s.package, name ? name + 1 : job->file);
            package_version(job->file, s.version, sizeof s.version);
            s.reboot_ms = now_ms() + REBOOT_DUE_MS;
            log_error(&job->a, 1011, "Firmware updated");
        }
        log_trace(&job->a, "Update %s crc %08x %s", job->file, crc, ok ? "installed" : "stopped");
        state_close(fd, &s, 1);
    }
    if (ok) report(job, "Reboot", 100);
    free(job);
    return NULL;
}

EXPORT int RunUpdate(int family, const char *ip, uint16_t port, const char *file, progress_fn progress)
{
    FILE *f = file ? fopen(file, "rb") : NULL;
    if (!f || !progress) {
        if (f) fclose(f);
        return RESULT_ERROR;
    }
    fclose(f);
    REACH("RunUpdate");
    int rc = RESULT_ERROR;
    pthread_mutex_lock(&jobs_lock);
    for (int i = 0; i < job_count;)
        if (pthread_tryjoin_np(jobs[i], NULL) == 0) jobs[i] = jobs[--job_count];
        else i++;
    if (!updating(&s) && job_count < 16) {
        update_job *job = calloc(1, sizeof *job);
        job->a = a;
        copy_str(job->file, sizeof job->file, file);
        job->progress = progress;
        s.update_pid = getpid();
        if (pthread_create(&jobs[job_count], NULL, run_update, job) == 0) {
            job_count++;
            rc = RESULT_UPDATE_STARTED;
        } else {
            s.update_pid = 0;
            free(job);
        }
    }
    pthread_mutex_unlock(&jobs_lock);
    state_close(fd, &s, rc == RESULT_UPDATE_STARTED);
    return rc;
}

/* Unloading the library stops the updates still running. */
__attribute__((destructor)) static void unload(void)
{
    stopping = 1;
    for (int i = 0; i < job_count; i++) pthread_join(jobs[i], NULL);
}
