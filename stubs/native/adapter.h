/*
 * Shared part of the stand-ins for the adapter's native config and locate libraries: the
 * record layouts the VocomDevices wrappers marshal (all packed, strings zero-terminated in
 * fixed buffers), the simulated adapters read from the device list file, and the per-adapter
 * state both libraries keep in a state folder, so that what one library sets the other reports.
 */
#ifndef ADAPTER_H
#define ADAPTER_H

#include <stdint.h>

#define RESULT_SUCCESS 100
#define RESULT_ERROR 101
#define RESULT_NO_CERT 103
#define RESULT_UPDATE_STARTED 200

#pragma pack(push, 1)
/* LocateDllApi.Structures.MULTICAST */
typedef struct {
    uint32_t size;
    char specificId[20];
    char version[4];
    char serialNumber[9];
    uint32_t UpdateFrequency;
    uint8_t IPv4Enable;
    char IPv4Address[16];
    uint8_t IPv6Enable;
    char IPv6Address[40];
    uint32_t IPv6InterfaceIndex;
    char PairedTester[65];
    uint8_t IsPaired, uKl15, uKl30;
    uint32_t DateTime;
    char DeviceName[65];
    char DeviceID[30];
    uint8_t DeviceVariant;
    char DeviceStatus[30], ConnectionType[30], WlanSignalStrength[30], PackageVersion[30],
        PackageData[30], VersionBootimage[30], VersionAppimage[30];
    uint8_t UpdateStatusBoot, UpdateStatusApp, CurrentImageBoot, CurrentImageApp;
    char HardwareVersionCPU[16], HardwareVersionVehicle[16], HardwareVersionProduct[16];
    char WlanMacAddress[18];
} MULTICAST;

/* ConfigDllApi.Structures.DEVICECONFIG */
typedef struct {
    uint32_t size;
    char DeviceName[17], DeviceId[17];
    uint8_t WlanType;
    char FactoryWirelessMode[16];
    char WlanInfraSSID[33];
    uint8_t WlanInfraAuthType, WlanInfraEncryption, WlanInfraRoamingThreshold;
    char WlanInfraUserName[33], WlanInfraPSK[64], WlanInfraUserPassword[65],
        WlanInfraAllowedChannels[128], WlanInfraNameserverIP[40], WlanInfraIP[16],
        WlanInfraNetmask[16], WlanInfraGateway[16], WlanInfraIP6[40], WlanInfraSubPrefixLength6[4];
    uint8_t WlanAPBroadcastSSID;
    char WlanAPSSID[33];
    uint8_t WlanAPEncryption;
    char WlanAPPSK[64];
    uint8_t WlanAPChannel, WlanAPMaxClients, WlanAPDHCPServer;
    char WlanAPOwnIP[16], WlanAPNetmask[16], WlanAPDHCPServerLeaseStart[16],
        WlanAPDHCPServerLeaseEnd[16];
} DEVICECONFIG;

/* ConfigDllApi.Structures.DEVICECONFIGRESULT: one code per DEVICECONFIG field after size */
typedef struct {
    int32_t Result[32];
} DEVICECONFIGRESULT;

typedef struct {
    uint32_t dwKL30, dwKL15, OBD8, DIGIN3;
    int32_t Temp;
    uint8_t KeyOn, DigIn1, DigIn2, DigIn3, EOL, uDoipState;
} SF2STATUS;

typedef struct {
    uint8_t SmartCablePresent;
    char SoftwareVersion[32], HardwareRevision[32], SerialNumber[32], ProductionDate[32],
        PartNumber[32];
} SF2STATIC;

typedef struct {
    char Sf2FwVersion[32], Sf2FpgaVersion[32];
} SF2FIRMWARE;

typedef struct {
    char WlanSSID[33];
    int32_t WlanAuthType, WlanEncrType;
} WLANCONPARAMS;

typedef struct {
    int32_t WlanQuality, VBatQuality;
} VBATANDWLANQSTATUS;

typedef struct {
    MULTICAST Multicast;
    SF2STATUS StatusInformation;
    SF2STATIC StaticInformation;
    SF2FIRMWARE FirmwareInformation;
    WLANCONPARAMS WlanConnectionParams;
    VBATANDWLANQSTATUS VbatAndWlanQStatus;
} DEVICESTATUS;
#pragma pack(pop)

_Static_assert(sizeof(MULTICAST) == 551, "MULTICAST layout");
_Static_assert(sizeof(DEVICECONFIG) == 679, "DEVICECONFIG layout");
_Static_assert(sizeof(DEVICESTATUS) == 551 + 26 + 161 + 64 + 41 + 8, "DEVICESTATUS layout");

/* One line of the device list file: serial;name;variant;connection */
typedef struct {
    char serial[10];
    char name[65];
    uint8_t variant;
    char connection[8];
    char dir[1024];         /* its state folder, fixed when the list is read */
} adapter;

/* What the simulated adapter keeps; stored as <state folder>/<serial>.state. */
typedef struct {
    uint32_t size;
    DEVICECONFIG config;
    char tester[65];        /* paired tester name (UTF-8), "" when not paired */
    char paired_host[65];   /* the PC that paired it */
    char country[8];
    char ca[400], client[400]; /* installed certificates as GetCertificateInformation tells them */
    uint8_t key;            /* the client's private key is installed */
    char version[30];       /* firmware package version */
    char package[65];       /* file name of the last package installed */
    int64_t reboot_ms;      /* start of the reboot in progress or due, 0 when none */
    int32_t update_pid;     /* process running an update on it, 0 when none */
    uint8_t defaults_pending; /* factory defaults take effect with the next reboot */
    SF2STATUS status;
} adapter_state;

enum { PHASE_UP, PHASE_BOOTING, PHASE_DOWN };

int64_t now_ms(void);
void sleep_ms(int ms);
void copy_str(char *dst, int size, const char *src);
void timestamp(char out[27]);
/* The folder of the state files, created on first use. */
const char *state_dir(void);
/* Reads the device list; returns the number of adapters. */
int read_adapters(adapter *list, int max);
/* Finds the adapter listening on an address (the text and family the wrappers pass). */
int find_adapter_by_address(int family, const char *address, adapter *out);
/* Locks and reads the state (created with factory settings on first use); finishes a reboot
   whose time is up. Returns the open file to pass to state_close, or -1. */
int state_open(const adapter *a, adapter_state *s);
void state_close(int fd, const adapter_state *s, int write);
int phase(const adapter_state *s);
int updating(const adapter_state *s);
void fill_multicast(const adapter *a, const adapter_state *s, MULTICAST *m);
/* Appends a line to the adapter's error memory or trace. */
void log_error(const adapter *a, int code, const char *text);
void log_trace(const adapter *a, const char *fmt, ...);
void state_file(const adapter *a, const char *ext, char *path, int size);
/* The vehicle side the adapter is plugged into, <state folder>/<serial>.vehicle, one "key=value"
   a line: can1=, can2=, j1708= (baud rates), doip=A or B, kl30=, kl15=, obd8= (mV),
   temperature= (degrees C), wlan= (WLAN quality 0-100 %). A missing file or key gives 0. */
int vehicle(const adapter *a, const char *key, char *value, int size);

#endif
