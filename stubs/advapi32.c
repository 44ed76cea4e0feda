/* Stand-in for the service control manager calls of advapi32.dll, which Mono lacks. It keeps
   each service's status and start type as lines "name status starttype" in the file named by
   WG_SERVICES_STATE, so a start, a stop or a new start mode really takes and outlasts the run.
   Only this machine (no machine name) is served. Errors come back in errno, as Win32 codes. */
#include <errno.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define MAXSVC 64
typedef unsigned int DWORD;
typedef unsigned short WCHAR;
typedef struct { DWORD type, state, controls, exitCode, specificExit, checkPoint, waitHint; } SERVICE_STATUS;
typedef struct { DWORD type, startType, errorControl; WCHAR *binaryPath, *loadOrderGroup; DWORD tagId;
                 WCHAR *dependencies, *startName, *displayName; } QUERY_SERVICE_CONFIGW;

static char names[MAXSVC][64];
static DWORD states[MAXSVC], starts[MAXSVC];
static int count;

static const char *stateFile(void) { const char *f = getenv("WG_SERVICES_STATE"); return f ? f : "services.state"; }

static void load(void)
{
    FILE *f = fopen(stateFile(), "r");
    count = 0;
    if (!f) return;
    while (count < MAXSVC && fscanf(f, "%63s %u %u", names[count], &states[count], &starts[count]) == 3) count++;
    fclose(f);
}

static int save(void)
{
    FILE *f = fopen(stateFile(), "w");
    int i;
    if (!f) return 0;
    for (i = 0; i < count; i++) fprintf(f, "%s %u %u\n", names[i], states[i], starts[i]);
    return fclose(f) == 0;
}

static int fail(int code) { errno = code; return 0; }

/* A service handle is its index + 1; the manager's handle is 1000. */
static int service(void *h)
{
    long i = (long)h - 1;
    load();
    if (i < 0 || i >= count) return -1;
    return (int)i;
}

void *OpenSCManagerW(const WCHAR *machine, const WCHAR *database, DWORD access)
{
    if (machine && machine[0]) { errno = 53; return 0; } /* ERROR_BAD_NETPATH */
    return (void *)1000L;
}

void *OpenServiceW(void *scm, const WCHAR *name, DWORD access)
{
    char n[64];
    int i;
    for (i = 0; i < 63 && name[i]; i++) n[i] = (char)name[i];
    n[i] = 0;
    load();
    for (i = 0; i < count; i++)
        if (strcasecmp(names[i], n) == 0) return (void *)(long)(i + 1);
    errno = 1060; /* ERROR_SERVICE_DOES_NOT_EXIST */
    return 0;
}

int QueryServiceStatus(void *h, SERVICE_STATUS *status)
{
    int i = service(h);
    if (i < 0) return fail(6); /* ERROR_INVALID_HANDLE */
    memset(status, 0, sizeof *status);
    status->type = 0x20;
    status->state = states[i];
    return 1;
}

int StartServiceW(void *h, DWORD argc, const WCHAR **argv)
{
    int i = service(h);
    if (i < 0) return fail(6);
    if (starts[i] == 4) return fail(1058);  /* ERROR_SERVICE_DISABLED */
    if (states[i] != 1) return fail(1056);  /* ERROR_SERVICE_ALREADY_RUNNING */
    states[i] = 4;
    return save() ? 1 : fail(5);
}

int ControlService(void *h, DWORD control, SERVICE_STATUS *status)
{
    int i = service(h);
    if (i < 0) return fail(6);
    if (control != 1) return fail(1052);    /* only SERVICE_CONTROL_STOP */
    if (states[i] != 4) return fail(1062);  /* ERROR_SERVICE_NOT_ACTIVE */
    states[i] = 1;
    if (!save()) return fail(5);
    return QueryServiceStatus(h, status);
}

int QueryServiceConfigW(void *h, QUERY_SERVICE_CONFIGW *config, DWORD size, DWORD *needed)
{
    static WCHAR empty[1];
    int i = service(h);
    if (i < 0) return fail(6);
    *needed = sizeof *config;
    if (size < sizeof *config) return fail(122); /* ERROR_INSUFFICIENT_BUFFER */
    memset(config, 0, sizeof *config);
    config->type = 0x20;
    config->startType = starts[i];
    config->binaryPath = config->loadOrderGroup = config->dependencies = config->startName = config->displayName = empty;
    return 1;
}

int ChangeServiceConfigW(void *h, DWORD type, DWORD startType, DWORD errorControl, const WCHAR *binaryPath,
                         const WCHAR *loadOrderGroup, DWORD *tagId, const WCHAR *dependencies,
                         const WCHAR *startName, const WCHAR *password, const WCHAR *displayName)
{
    int i = service(h);
    if (i < 0) return fail(6);
    if (startType != 0xffffffff) starts[i] = startType;
    return save() ? 1 : fail(5);
}

int CloseServiceHandle(void *h) { return 1; }
