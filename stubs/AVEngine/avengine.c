/*
 * Stand-in for the outside antivirus engine AVEngine.dll and its proxy SFAntivirusProxy.dll
 * (P/Invoked by PellaLor.Common.Core.Antivirus.AntivirusCoreInternal and by the older
 * PellaLor.Common.Core.AntivirusCore), which cannot be had. It knows one signature: the EICAR
 * test file, the standard 68-byte test string. A scanned buffer is reported infected
 * ("EICAR-Test-File") when the string stands in it as it is, or in a block of base64 lines (a
 * MIME attachment) once decoded; everything else is clean. The engine needs its definitions
 * folder to exist (else it is not created, as the real one without definitions); it has no
 * update server, so an update reports "not connected". Mono maps both DLL names onto this
 * library (libavengine.so) through bin/PellaLor.Common.dll.config. Strings are UTF-16, as the
 * managed side passes them (CharSet.Unicode).
 */
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

/* AVE_Engine_error_t */
#define AVE_success 0
#define AVE_bad_param 1
#define AVE_not_connected 2
#define AVE_failed 3
#define AVE_bad_defs 4

static const char EICAR[] = "X5O!P%@AP[4\\PZX54(P^)7CC)7}$EICAR-STANDARD-ANTIVIRUS-TEST-FILE!$H+H*";
#define EICAR_LENGTH 68

typedef struct
{
    uint8_t detect_spyware;
    uint8_t detect_viruses;
    int32_t scan_type;
    int32_t heu_level;
} AVDE_Settings_t;

typedef struct
{
    const uint16_t *engine_version;
    const uint16_t *engine_def_version;
    int32_t engine_def_date;
} AVE_Engine_info_t;

typedef struct
{
    char definitions[4096];
} engine_t;

typedef struct
{
    AVDE_Settings_t settings;
    uint32_t infections;
} scanner_t;

static uint16_t infection_name[32];
static uint16_t engine_version[16];
static uint16_t definition_version[16];

static void widen(uint16_t *target, const char *source)
{
    while ((*target++ = (uint8_t)*source++) != 0)
        ;
}

static void init_strings(void)
{
    if (infection_name[0] == 0)
    {
        widen(infection_name, "EICAR-Test-File");
        widen(engine_version, "1.0.0.0");
        widen(definition_version, "1.0.0.1");
    }
}

/* UTF-16 to UTF-8 (the paths the product passes). */
static void narrow(char *target, size_t size, const uint16_t *source)
{
    size_t used = 0;
    for (; source && *source && used + 4 < size; source++)
    {
        uint32_t c = *source;
        if (c >= 0xD800 && c < 0xDC00 && source[1] >= 0xDC00 && source[1] < 0xE000)
        {
            c = 0x10000 + ((c - 0xD800) << 10) + (source[1] - 0xDC00);
            source++;
        }
        if (c < 0x80)
            target[used++] = (char)c;
        else if (c < 0x800)
        {
            target[used++] = (char)(0xC0 | (c >> 6));
            target[used++] = (char)(0x80 | (c & 0x3F));
        }
        else if (c < 0x10000)
        {
            target[used++] = (char)(0xE0 | (c >> 12));
            target[used++] = (char)(0x80 | ((c >> 6) & 0x3F));
            target[used++] = (char)(0x80 | (c & 0x3F));
        }
        else
        {
            target[used++] = (char)(0xF0 | (c >> 18));
            target[used++] = (char)(0x80 | ((c >> 12) & 0x3F));
            target[used++] = (char)(0x80 | ((c >> 6) & 0x3F));
            target[used++] = (char)(0x80 | (c & 0x3F));
        }
    }
    target[used] = 0;
}

static int directory_exists(const char *path)
{
    struct stat status;
    return path[0] != 0 && stat(path, &status) == 0 && S_ISDIR(status.st_mode);
}

static int contains_eicar(const uint8_t *data, size_t length)
{
    if (length < EICAR_LENGTH)
        return 0;
    for (size_t i = 0; i + EICAR_LENGTH <= length; i++)
        if (data[i] == 'X' && memcmp(data + i, EICAR, EICAR_LENGTH) == 0)
            return 1;
    return 0;
}

static int base64_value(uint8_t c)
{
    if (c >= 'A' && c <= 'Z') return c - 'A';
    if (c >= 'a' && c <= 'z') return c - 'a' + 26;
    if (c >= '0' && c <= '9') return c - '0' + 52;
    if (c == '+') return 62;
    if (c == '/') return 63;
    return -1;
}

/* Whether the line [start, end) holds base64 characters only (a trailing CR aside). */
static int base64_line(const uint8_t *start, const uint8_t *end)
{
    if (end > start && end[-1] == '\r')
        end--;
    if (end == start)
        return 0;
    for (; start < end; start++)
        if (base64_value(*start) < 0 && *start != '=')
            return 0;
    return 1;
}

/* Decodes the base64 characters of [start, end) and looks for the test string in the result. */
static int decoded_contains_eicar(const uint8_t *start, const uint8_t *end)
{
    uint8_t *decoded = malloc((size_t)(end - start) / 4 * 3 + 3);
    size_t length = 0;
    uint32_t bits = 0;
    int count = 0, found;
    if (!decoded)
        return 0;
    for (; start < end; start++)
    {
        int value = base64_value(*start);
        if (value < 0)
            continue;
        bits = (bits << 6) | (uint32_t)value;
        if (++count == 4)
        {
            decoded[length++] = (uint8_t)(bits >> 16);
            decoded[length++] = (uint8_t)(bits >> 8);
            decoded[length++] = (uint8_t)bits;
            bits = 0;
            count = 0;
        }
    }
    if (count == 3)
    {
        decoded[length++] = (uint8_t)(bits >> 10);
        decoded[length++] = (uint8_t)(bits >> 2);
    }
    else if (count == 2)
        decoded[length++] = (uint8_t)(bits >> 4);
    found = contains_eicar(decoded, length);
    free(decoded);
    return found;
}

/* The number of infections in the buffer: 1 when the test string is found, else 0. */
static uint32_t scan_buffer(const uint8_t *data, size_t length)
{
    const uint8_t *end = data + length, *line = data, *block = NULL;
    if (contains_eicar(data, length))
        return 1;
    while (line < end)
    {
        const uint8_t *next = memchr(line, '\n', (size_t)(end - line));
        const uint8_t *line_end = next ? next : end;
        if (base64_line(line, line_end))
        {
            if (!block)
                block = line;
        }
        else if (block)
        {
            if (decoded_contains_eicar(block, line))
                return 1;
            block = NULL;
        }
        line = next ? next + 1 : end;
    }
    return block && decoded_contains_eicar(block, end) ? 1 : 0;
}

static int32_t definition_date(const char *definitions)
{
    struct stat status;
    return stat(definitions, &status) == 0 ? (int32_t)status.st_mtime : 0;
}

/* ---- AVEngine.dll ---- */

void *AVDE_create(const uint16_t *defs_path, const uint16_t *q_path)
{
    engine_t *engine;
    (void)q_path;
    init_strings();
    engine = calloc(1, sizeof *engine);
    if (!engine)
        return NULL;
    narrow(engine->definitions, sizeof engine->definitions, defs_path);
    /* the older Enterprise line names the folder with Windows separators (db\AVDefinitions), as Mono's IOMAP takes them */
    for (char *separator = engine->definitions; *separator; separator++)
        if (*separator == '\\')
            *separator = '/';
    if (!directory_exists(engine->definitions))
    {
        free(engine);
        return NULL;
    }
    return engine;
}

int32_t AVDE_destroy(void *engine_handle)
{
    if (!engine_handle)
        return AVE_bad_param;
    free(engine_handle);
    return AVE_success;
}

void *AVDE_create_scanner(void *engine_handle, const AVDE_Settings_t *settings)
{
    scanner_t *scanner;
    if (!engine_handle || !settings)
        return NULL;
    scanner = calloc(1, sizeof *scanner);
    if (scanner)
        scanner->settings = *settings;
    return scanner;
}

int32_t AVDE_destroy_scanner(void *engine_handle, void *scanner_handle)
{
    if (!engine_handle || !scanner_handle)
        return AVE_bad_param;
    free(scanner_handle);
    return AVE_success;
}

int32_t AVDE_scan_memory_block(void *scanner_handle, const uint8_t *data, uint32_t data_size, uint32_t *infection_count)
{
    scanner_t *scanner = scanner_handle;
    if (!scanner || (!data && data_size) || !infection_count)
        return AVE_bad_param;
    scanner->infections = scanner->settings.detect_viruses ? scan_buffer(data, data_size) : 0;
    *infection_count = scanner->infections;
    return AVE_success;
}

int32_t AVDE_get_memory_scan_result(void *scanner_handle, uint32_t infection_index, const uint16_t **infection_name_out)
{
    scanner_t *scanner = scanner_handle;
    if (!scanner || !infection_name_out || infection_index >= scanner->infections)
        return AVE_bad_param;
    *infection_name_out = infection_name;
    return AVE_success;
}

int32_t AVDE_get_info(void *engine_handle, AVE_Engine_info_t *info)
{
    engine_t *engine = engine_handle;
    if (!engine || !info)
        return AVE_bad_param;
    info->engine_version = engine_version;
    info->engine_def_version = definition_version;
    info->engine_def_date = definition_date(engine->definitions);
    return AVE_success;
}

int32_t AVDE_update(void *engine_handle, const void *update_settings)
{
    if (!engine_handle || !update_settings)
        return AVE_bad_param;
    return AVE_not_connected;
}

/* ---- SFAntivirusProxy.dll: one engine per process behind a shared lock ---- */

static pthread_rwlock_t proxy_lock = PTHREAD_RWLOCK_INITIALIZER;
static engine_t *proxy_engine;
static int proxy_initialized;

int32_t Initialize(const uint16_t *engine_path)
{
    char path[4096];
    narrow(path, sizeof path, engine_path);
    proxy_initialized = directory_exists(path);
    return proxy_initialized;
}

int32_t CreateEngine(const uint16_t **parameters)
{
    if (!proxy_initialized || !parameters || proxy_engine)
        return 0;
    proxy_engine = AVDE_create(parameters[0], parameters[1]);
    return proxy_engine != NULL;
}

int32_t DestroyEngine(void)
{
    int32_t result;
    pthread_rwlock_wrlock(&proxy_lock);
    result = AVDE_destroy(proxy_engine);
    proxy_engine = NULL;
    pthread_rwlock_unlock(&proxy_lock);
    return result;
}

void *CreateScannerHandle(int32_t detect_spyware, int32_t detect_viruses, int32_t scan_type, int32_t heuristic_level)
{
    AVDE_Settings_t settings = { (uint8_t)(detect_spyware != 0), (uint8_t)(detect_viruses != 0), scan_type, heuristic_level };
    return AVDE_create_scanner(proxy_engine, &settings);
}

int32_t DestroyScannerHandle(void *scanner_handle)
{
    return AVDE_destroy_scanner(proxy_engine, scanner_handle);
}

int32_t ScanMemoryBlock(void *scanner_handle, const uint8_t *data, uint32_t data_size, uint32_t *infection_count)
{
    return AVDE_scan_memory_block(scanner_handle, data, data_size, infection_count);
}

int32_t GetScanResult(void *scanner_handle, uint32_t infection_index, const uint16_t **infection_name_out)
{
    return AVDE_get_memory_scan_result(scanner_handle, infection_index, infection_name_out);
}

/* The managed side passes 128-character buffers; the date is 64 bits wide in a 64-bit process. */
int32_t GetEngineInfo(uint16_t *version, uint16_t *definition, int64_t *date)
{
    AVE_Engine_info_t info;
    int32_t result = AVDE_get_info(proxy_engine, &info);
    if (result != AVE_success || !version || !definition || !date)
        return result != AVE_success ? result : AVE_bad_param;
    memcpy(version, info.engine_version, sizeof engine_version);
    memcpy(definition, info.engine_def_version, sizeof definition_version);
    if (sizeof(void *) == 8)
        *date = info.engine_def_date;
    else
        *(int32_t *)date = info.engine_def_date;
    return AVE_success;
}

int32_t UpdateDefinitions(const uint16_t *url)
{
    if (!proxy_engine)
        return AVE_not_connected;
    return AVDE_update(proxy_engine, url);
}

int32_t UpdateEngine(const uint16_t *new_engine_path)
{
    (void)new_engine_path;
    return proxy_engine ? AVE_failed : AVE_not_connected;
}

void AcquireSharedLock(void)
{
    pthread_rwlock_rdlock(&proxy_lock);
}

void ReleaseSharedLock(void)
{
    pthread_rwlock_unlock(&proxy_lock);
}
