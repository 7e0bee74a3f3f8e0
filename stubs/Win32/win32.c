/*
 * Stand-in for the Windows system libraries kernel32.dll, Psapi.dll, user32.dll and Iphlpapi.dll under Mono on
 * Linux: only the process functions that the product's process helpers call (CFindKillProcess,
 * Win32Kernel.CloseHandle), done with /proc and kill(2). Linux has no windows, so EnumWindows
 * finds none; GetVersionEx reports the running kernel's version (uname). Mono maps the DLL names onto this library through bin/PellaLor.Common.dll.config.
 * A process handle is the process id. GetNetworkParams (Iphlpapi.dll, IPConfig) reports the host
 * name (gethostname), the domain and the DNS servers of /etc/resolv.conf. CreateProcess (with ResumeThread and
 * SetThreadPriority) starts the self-deleting script of the update helper under the command interpreter stand-in
 * (stubs/cmd) at %systemroot%/system32/CMD.exe. ole32.dll: the class objects that a local COM server (QuameZa.exe)
 * registers are kept until revoked; Linux has no COM service control manager, so no client is handed them.
 */
#include <dirent.h>
#include <stddef.h>
#include <signal.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <sys/resource.h>
#include <sys/utsname.h>
#include <sys/wait.h>
#include <unistd.h>

#define WAIT_OBJECT_0 0
#define WAIT_TIMEOUT 0x102

typedef int (*EnumWindowsProc)(intptr_t hwnd, int32_t lparam);

/* The state letter of /proc/<pid>/stat, or 0 when the process is gone. */
static char process_state(uint32_t pid)
{
    char path[64], buffer[512];
    snprintf(path, sizeof path, "/proc/%u/stat", pid);
    FILE *file = fopen(path, "r");
    if (!file)
        return 0;
    size_t length = fread(buffer, 1, sizeof buffer - 1, file);
    fclose(file);
    buffer[length] = 0;
    char *end = strrchr(buffer, ')');
    return end && end[1] == ' ' ? end[2] : 0;
}

static int alive(uint32_t pid)
{
    char state = process_state(pid);
    return state != 0 && state != 'Z' && state != 'X';
}

int32_t EnumProcesses(uint32_t *ids, uint32_t size, uint32_t *needed)
{
    DIR *proc = opendir("/proc");
    uint32_t count = 0;
    struct dirent *entry;
    if (!proc)
        return 0;
    /* Index 0 stands for the idle process, as on Windows. */
    if (size >= sizeof(uint32_t))
        ids[count++] = 0;
    while ((entry = readdir(proc)) != NULL && (count + 1) * sizeof(uint32_t) <= size)
    {
        char *end;
        unsigned long pid = strtoul(entry->d_name, &end, 10);
        if (*end == 0 && pid > 0)
            ids[count++] = (uint32_t)pid;
    }
    closedir(proc);
    *needed = count * sizeof(uint32_t);
    return 1;
}

intptr_t OpenProcess(uint32_t access, int32_t inherit, uint32_t pid)
{
    return alive(pid) ? (intptr_t)pid : 0;
}

int32_t CloseHandle(intptr_t handle)
{
    return 1;
}

/* A process has one module, its program. */
int32_t EnumProcessModules(intptr_t process, intptr_t *modules, uint32_t size, uint32_t *needed)
{
    if (size >= sizeof(intptr_t))
        modules[0] = process;
    *needed = sizeof(intptr_t);
    return 1;
}

/* The program's name from /proc/<pid>/comm, as UTF-16. */
int32_t GetModuleBaseNameW(intptr_t process, intptr_t module, uint16_t *name, int32_t size)
{
    char path[64], comm[64] = "";
    snprintf(path, sizeof path, "/proc/%u/comm", (uint32_t)process);
    FILE *file = fopen(path, "r");
    if (!file || size <= 0)
        return 0;
    if (!fgets(comm, sizeof comm, file))
        comm[0] = 0;
    fclose(file);
    int32_t length = 0;
    while (comm[length] && comm[length] != '\n' && length < size - 1)
    {
        name[length] = (unsigned char)comm[length];
        length++;
    }
    name[length] = 0;
    return length;
}

/* No Windows module is loaded, so no procedure can be looked up. */
intptr_t GetModuleHandleW(const uint16_t *name)
{
    return 0;
}

intptr_t GetProcAddress(intptr_t module, const char *name)
{
    return 0;
}

int32_t EnumWindows(EnumWindowsProc callback, int32_t lparam)
{
    return 1;
}

int32_t GetWindowLongW(intptr_t hwnd, int32_t index)
{
    return 0;
}

uint32_t GetWindowThreadProcessId(intptr_t hwnd, uint32_t *pid)
{
    *pid = 0;
    return 0;
}

int32_t SendMessageTimeoutW(intptr_t hwnd, int32_t message, int32_t wparam, int32_t lparam, int32_t flags, int32_t timeout, uintptr_t *result)
{
    *result = 0;
    return 0;
}

int32_t PostMessageW(intptr_t hwnd, int32_t message, int32_t wparam, int32_t lparam)
{
    return 0;
}

int32_t WaitForSingleObject(intptr_t process, uint32_t milliseconds)
{
    struct timespec pause = { 0, 10 * 1000 * 1000 };
    for (uint32_t waited = 0; alive((uint32_t)process); waited += 10)
    {
        if (waited >= milliseconds)
            return WAIT_TIMEOUT;
        nanosleep(&pause, NULL);
    }
    return WAIT_OBJECT_0;
}

/* Kills the process and gives its parent up to a second to reap it. */
int32_t TerminateProcess(intptr_t process, int32_t exitCode)
{
    struct timespec pause = { 0, 10 * 1000 * 1000 };
    if (kill((pid_t)process, SIGKILL) != 0)
        return 0;
    for (int waited = 0; process_state((uint32_t)process) != 0 && waited < 1000; waited += 10)
        nanosleep(&pause, NULL);
    return 1;
}

typedef struct
{
    intptr_t hProcess, hThread;
    int32_t dwProcessId, dwThreadId;
} PROCESS_INFORMATION;

#define CREATE_SUSPENDED 0x00000004
#define THREAD_PRIORITY_IDLE -15

/* Starts the command line under the command interpreter (CMD.exe /C, so a batch file runs as Windows runs it) in the
   working directory ("\\" is the root). A suspended process stays stopped until ResumeThread; its thread handle is its
   process id, as its process handle is. */
int32_t CreateProcess(const char *application, const char *commandLine, void *processAttributes, void *threadAttributes,
    int32_t inheritHandles, uint32_t flags, void *environment, const char *directory, void *startupInfo, PROCESS_INFORMATION *information)
{
    char interpreter[4096];
    const char *root = getenv("systemroot");
    snprintf(interpreter, sizeof interpreter, "%s/system32/CMD.exe", root ? root : "");
    pid_t pid = fork();
    if (pid < 0)
        return 0;
    if (pid == 0)
    {
        if (flags & CREATE_SUSPENDED)
            raise(SIGSTOP);
        if (directory && chdir(strcmp(directory, "\\") == 0 ? "/" : directory) != 0)
            _exit(127);
        execl(interpreter, "CMD.exe", "/C", commandLine, (char *)NULL);
        _exit(127);
    }
    int status;
    if (flags & CREATE_SUSPENDED)
        waitpid(pid, &status, WUNTRACED);
    information->hProcess = information->hThread = pid;
    information->dwProcessId = information->dwThreadId = pid;
    return 1;
}

uint32_t ResumeThread(intptr_t thread)
{
    return kill((pid_t)thread, SIGCONT) == 0 ? 1 : (uint32_t)-1;
}

/* The pseudo handles of Windows. */
intptr_t GetCurrentProcess(void)
{
    return -1;
}

intptr_t GetCurrentThread(void)
{
    return -2;
}

/* A started process at idle priority gets the lowest (nice 19); raising this process's priority needs privileges, so
   that is left as it is. */
int32_t SetThreadPriority(intptr_t thread, int32_t priority)
{
    return thread <= 0 || priority != THREAD_PRIORITY_IDLE || setpriority(PRIO_PROCESS, (id_t)thread, 19) == 0;
}

/* OSVERSIONINFOEXW as OSInfoEx declares it (sequential, Unicode). */
typedef struct
{
    int32_t dwOSVersionInfoSize, dwMajorVersion, dwMinorVersion, dwBuildNumber, dwPlatformId;
    uint16_t szCSDVersion[128];
    int16_t wServicePackMajor, wServicePackMinor, wSuiteMask;
    uint8_t wProductType, wReserved;
} OSVERSIONINFOEXW;

#define VER_PLATFORM_WIN32_NT 2

/* The version of the running kernel from uname: release "major.minor.build…", the NT platform,
   no service pack; the caller's size field says how much of the structure it holds. */
int32_t GetVersionEx(OSVERSIONINFOEXW *info)
{
    struct utsname name;
    if (!info || uname(&name) != 0)
        return 0;
    int32_t size = info->dwOSVersionInfoSize;
    if (size < (int32_t)offsetof(OSVERSIONINFOEXW, wServicePackMajor))
        return 0;
    memset(info, 0, size < (int32_t)sizeof *info ? (size_t)size : sizeof *info);
    info->dwOSVersionInfoSize = size;
    sscanf(name.release, "%d.%d.%d", &info->dwMajorVersion, &info->dwMinorVersion, &info->dwBuildNumber);
    info->dwPlatformId = VER_PLATFORM_WIN32_NT;
    return 1;
}

/* Iphlpapi.dll GetNetworkParams: the FIXED_INFO of Windows, DNS servers chained behind it in the
 * caller's buffer. */
#define MAX_HOSTNAME_LEN 128
#define MAX_DOMAIN_NAME_LEN 128
#define MAX_SCOPE_ID_LEN 256
#define MAX_DNS_SERVERS 8
#define ERROR_BUFFER_OVERFLOW 111

typedef struct { char String[16]; } IP_ADDRESS_STRING;

typedef struct IP_ADDR_STRING
{
    struct IP_ADDR_STRING *Next;
    IP_ADDRESS_STRING IpAddress;
    IP_ADDRESS_STRING IpMask;
    uint32_t Context;
} IP_ADDR_STRING;

typedef struct
{
    char HostName[MAX_HOSTNAME_LEN + 4];
    char DomainName[MAX_DOMAIN_NAME_LEN + 4];
    IP_ADDR_STRING *CurrentDnsServer;
    IP_ADDR_STRING DnsServerList;
    uint32_t NodeType;
    char ScopeId[MAX_SCOPE_ID_LEN + 4];
    uint32_t EnableRouting;
    uint32_t EnableProxy;
    uint32_t EnableDns;
} FIXED_INFO;

int GetNetworkParams(FIXED_INFO *info, uint32_t *length)
{
    char servers[MAX_DNS_SERVERS][16], domain[MAX_DOMAIN_NAME_LEN + 4] = "", line[512], value[256];
    int count = 0;
    FILE *file = fopen("/etc/resolv.conf", "r");
    if (file)
    {
        while (fgets(line, sizeof line, file))
        {
            if (sscanf(line, "nameserver %255s", value) == 1 && strchr(value, ':') == NULL && count < MAX_DNS_SERVERS)
            {
                snprintf(servers[count++], 16, "%s", value);
            }
            else if ((sscanf(line, "domain %255s", value) == 1 || (domain[0] == 0 && sscanf(line, "search %255s", value) == 1)))
            {
                snprintf(domain, sizeof domain, "%s", value);
            }
        }
        fclose(file);
    }

    uint32_t needed = sizeof(FIXED_INFO) + (count > 1 ? count - 1 : 0) * sizeof(IP_ADDR_STRING);
    if (info == NULL || *length < needed)
    {
        *length = needed;
        return ERROR_BUFFER_OVERFLOW;
    }

    memset(info, 0, needed);
    gethostname(info->HostName, MAX_HOSTNAME_LEN);
    snprintf(info->DomainName, sizeof info->DomainName, "%s", domain);
    info->EnableDns = 1;
    IP_ADDR_STRING *more = (IP_ADDR_STRING *)(info + 1);
    IP_ADDR_STRING *entry = &info->DnsServerList;
    for (int i = 0; i < count; i++)
    {
        if (i > 0)
        {
            entry->Next = &more[i - 1];
            entry = entry->Next;
        }
        snprintf(entry->IpAddress.String, 16, "%s", servers[i]);
        snprintf(entry->IpMask.String, 16, "%s", "255.255.255.255");
    }
    info->CurrentDnsServer = &info->DnsServerList;
    return 0;
}

/* ole32.dll: the class object registrations of a local COM server, each holding a reference on its class factory. */
#define MAX_CLASS_OBJECTS 16
#define E_INVALIDARG ((int32_t)0x80070057)
#define E_OUTOFMEMORY ((int32_t)0x8007000E)

typedef struct Unknown
{
    struct
    {
        int32_t (*QueryInterface)(struct Unknown *self, const void *interfaceID, void **instance);
        uint32_t (*AddRef)(struct Unknown *self);
        uint32_t (*Release)(struct Unknown *self);
    } *table;
} Unknown;

static Unknown *class_objects[MAX_CLASS_OBJECTS];

int32_t CoRegisterClassObject(const void *classID, Unknown *classFactory, uint32_t context, uint32_t flags, uint32_t *cookie)
{
    for (uint32_t i = 0; i < MAX_CLASS_OBJECTS; i++)
    {
        if (!class_objects[i])
        {
            classFactory->table->AddRef(classFactory);
            class_objects[i] = classFactory;
            *cookie = i + 1;
            return 0;
        }
    }
    return E_OUTOFMEMORY;
}

/* The registered class objects are served at once (there are no suspended ones to resume). */
int32_t CoResumeClassObjects(void)
{
    return 0;
}

int32_t CoRevokeClassObject(uint32_t cookie)
{
    if (cookie < 1 || cookie > MAX_CLASS_OBJECTS || !class_objects[cookie - 1])
        return E_INVALIDARG;
    class_objects[cookie - 1]->table->Release(class_objects[cookie - 1]);
    class_objects[cookie - 1] = NULL;
    return 0;
}
