/*
 * Stand-in for the product's native scanning core sfsg.dll (P/Invoked by PellaLor.Common.Core:
 * EngineCore, SessionHandler, CommunityCore, LanguageCore), which cannot be had. It keeps what the
 * managed side asks of it:
 * - the engine: initialize/shut down, a version, session and heap counts; an engine update file
 *   is never taken (the real engine's format is unknown): "not compatible", or "file not found";
 * - sessions: a copy of each mail (.eml) under a handle; there are no trace records;
 * - spam: the community servers cannot be reached, so a classification, report or revoke gives
 *   no verdict ("timed out", which the product treats as "try again later") once the session has
 *   credentials, and "invalid credentials" before; community health counts the set server group
 *   as unreachable;
 * - language: the mail's body (and its base64 parts, decoded) is split into words and the
 *   stop words of six languages are counted: English 1033, German 1031, French 1036, Spanish
 *   1034, Italian 1040, Dutch 1043. Each language that has hits is a record, most relevant
 *   first; its relevance is its share of all hits in percent.
 * Return codes are those of PellaLor.Common.Core.CoreReturnCodesEnum. Strings are UTF-16, as
 * the managed side passes them (CharSet.Unicode). Mono maps sfsg.dll onto this library
 * (libsfsg.so) through bin/PellaLor.Common.dll.config.
 */
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

#define SFSG_GENERIC_SUCCESS 0u
#define SFSG_GENERIC_OUT_OF_MEMORY 2u
#define SFSG_GENERIC_BUFFER_TOO_SMALL 3u
#define SFSG_GENERIC_RECORD_NOT_VALID 4u
#define SFSG_GENERIC_PARAMETER_NOT_VALID 5u
#define SFSG_GENERIC_FILE_NOT_FOUND 6u
#define SFSG_ENGINE_NOT_INITIALIZED 65537u
#define SFSG_ENGINE_ALREADY_INITIALIZED 65538u
#define SFSG_ENGINE_UPDATE_NOT_COMPATIBLE 65541u
#define SFSG_SESSION_HANDLE_NOT_VALID 131073u
#define SFSG_SPAM_COMMUNITY_NO_SERVER_GROUP 196609u
#define SFSG_SPAM_COMMUNITY_TIMED_OUT 196613u
#define SFSG_SPAM_COMMUNITY_INVALID_CREDENTIALS 196614u

#define LANGUAGE_COUNT 6

typedef struct
{
    uint32_t lcid;
    const char *stop_words[24];
} language_t;

static const language_t languages[LANGUAGE_COUNT] = {
    { 1033, { "the", "and", "of", "to", "that", "with", "for", "this", "you", "have", "are", "was", "will", "from", "not", "be", "it", "is", NULL } },
    { 1031, { "der", "und", "ist", "nicht", "ein", "eine", "mit", "sich", "auf", "ich", "wir", "den", "dem", "von", "zu", "auch", "das", "sie", NULL } },
    { 1036, { "le", "les", "et", "est", "une", "des", "du", "qui", "pas", "pour", "dans", "sur", "avec", "nous", "vous", "ce", "je", NULL } },
    { 1034, { "el", "los", "las", "y", "del", "por", "para", "pero", "como", "su", "lo", "muy", "esta", "usted", NULL } },
    { 1040, { "il", "gli", "che", "di", "non", "della", "anche", "sono", "questo", "ma", "ho", "nel", "alla", NULL } },
    { 1043, { "het", "een", "van", "niet", "dat", "voor", "zijn", "ook", "op", "te", "wij", "maar", "hebben", "ik", NULL } },
};

typedef struct session
{
    uint32_t handle;
    uint8_t *eml;
    uint32_t size;
    uint32_t account;
    int has_credentials;
    int languages_counted;
    uint32_t language_count;
    uint32_t lcids[LANGUAGE_COUNT];
    uint32_t relevances[LANGUAGE_COUNT];
    struct session *next;
} session_t;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static int initialized;
static session_t *sessions;
static uint32_t next_handle = 1, current_sessions, total_sessions;
static int has_server_group;

static session_t *find_session(uint32_t handle)
{
    session_t *session = sessions;
    while (session && session->handle != handle)
        session = session->next;
    return session;
}

static uint32_t copy_string(uint16_t *target, uint32_t *size, const char *source)
{
    uint32_t length = (uint32_t)strlen(source), capacity = *size;
    *size = length;
    if (!target || capacity < length + 1)
        return SFSG_GENERIC_BUFFER_TOO_SMALL;
    for (uint32_t i = 0; i <= length; i++)
        target[i] = (uint8_t)source[i];
    return SFSG_GENERIC_SUCCESS;
}

/* ---- engine ---- */

uint32_t SFSG_Engine_Initialize(const uint16_t *file_name, uint32_t file_name_size)
{
    uint32_t result = SFSG_GENERIC_SUCCESS;
    (void)file_name;
    (void)file_name_size;
    pthread_mutex_lock(&lock);
    if (initialized)
        result = SFSG_ENGINE_ALREADY_INITIALIZED;
    initialized = 1;
    pthread_mutex_unlock(&lock);
    return result;
}

uint32_t SFSG_Engine_Shutdown(void)
{
    uint32_t result = SFSG_GENERIC_SUCCESS;
    pthread_mutex_lock(&lock);
    if (!initialized)
        result = SFSG_ENGINE_NOT_INITIALIZED;
    initialized = 0;
    pthread_mutex_unlock(&lock);
    return result;
}

uint32_t SFSG_Engine_GetVersion(uint16_t *version, uint32_t *version_size, uint16_t *build, uint32_t *build_size)
{
    uint32_t first, second;
    if (!version_size || !build_size)
        return SFSG_GENERIC_PARAMETER_NOT_VALID;
    first = copy_string(version, version_size, "1.0.0.0");
    second = copy_string(build, build_size, "1");
    return first != SFSG_GENERIC_SUCCESS ? first : second;
}

uint32_t SFSG_Engine_Update(const uint16_t *file_name, uint32_t file_name_size)
{
    char path[4096];
    struct stat status;
    uint32_t i;
    if (!file_name || file_name_size == 0 || file_name_size >= sizeof path)
        return SFSG_GENERIC_PARAMETER_NOT_VALID;
    for (i = 0; i < file_name_size; i++)
        path[i] = file_name[i] < 0x80 ? (char)file_name[i] : '?';
    path[i] = 0;
    return stat(path, &status) == 0 ? SFSG_ENGINE_UPDATE_NOT_COMPATIBLE : SFSG_GENERIC_FILE_NOT_FOUND;
}

uint32_t SFSG_Engine_GetSessionInformation(uint32_t *current, uint32_t *total)
{
    if (!current || !total)
        return SFSG_GENERIC_PARAMETER_NOT_VALID;
    pthread_mutex_lock(&lock);
    *current = current_sessions;
    *total = total_sessions;
    pthread_mutex_unlock(&lock);
    return SFSG_GENERIC_SUCCESS;
}

uint32_t SFSG_Engine_GetHeapInformation(uint32_t *entries_used, uint32_t *bytes_used, uint32_t *entries_free, uint32_t *bytes_free)
{
    if (!entries_used || !bytes_used || !entries_free || !bytes_free)
        return SFSG_GENERIC_PARAMETER_NOT_VALID;
    pthread_mutex_lock(&lock);
    *entries_used = *bytes_used = *entries_free = *bytes_free = 0;
    for (session_t *session = sessions; session; session = session->next)
    {
        (*entries_used)++;
        *bytes_used += session->size;
    }
    pthread_mutex_unlock(&lock);
    return SFSG_GENERIC_SUCCESS;
}

/* ---- sessions ---- */

uint32_t SFSG_Session_CreateFromMemory(const uint8_t *buffer, uint32_t size, uint32_t *handle)
{
    session_t *session;
    uint32_t result = SFSG_GENERIC_SUCCESS;
    if (!handle || (!buffer && size))
        return SFSG_GENERIC_PARAMETER_NOT_VALID;
    *handle = 0;
    pthread_mutex_lock(&lock);
    if (!initialized)
        result = SFSG_ENGINE_NOT_INITIALIZED;
    else if (!(session = calloc(1, sizeof *session)) || !(session->eml = malloc(size + 1)))
    {
        free(session);
        result = SFSG_GENERIC_OUT_OF_MEMORY;
    }
    else
    {
        if (size)
            memcpy(session->eml, buffer, size);
        session->size = size;
        session->handle = next_handle++;
        if (next_handle == 0)
            next_handle = 1;
        session->next = sessions;
        sessions = session;
        current_sessions++;
        total_sessions++;
        *handle = session->handle;
    }
    pthread_mutex_unlock(&lock);
    return result;
}

uint32_t SFSG_Session_Destroy(uint32_t handle)
{
    uint32_t result = SFSG_SESSION_HANDLE_NOT_VALID;
    pthread_mutex_lock(&lock);
    for (session_t **link = &sessions; *link; link = &(*link)->next)
    {
        if ((*link)->handle == handle)
        {
            session_t *session = *link;
            *link = session->next;
            free(session->eml);
            free(session);
            current_sessions--;
            result = SFSG_GENERIC_SUCCESS;
            break;
        }
    }
    pthread_mutex_unlock(&lock);
    return result;
}

/* No trace is kept, so record 0 already is past the end. */
uint32_t SFSG_Session_GetLastTrace(uint32_t handle, uint32_t record, uint32_t *indentation, uint16_t *buffer, uint32_t *size)
{
    uint32_t result;
    (void)record;
    (void)indentation;
    (void)buffer;
    pthread_mutex_lock(&lock);
    result = find_session(handle) ? SFSG_GENERIC_RECORD_NOT_VALID : SFSG_SESSION_HANDLE_NOT_VALID;
    pthread_mutex_unlock(&lock);
    if (size)
        *size = 0;
    return result;
}

/* ---- spam (community) ---- */

uint32_t SFSG_Spam_SetCommunityServerGroup(const uint16_t *server_group, uint32_t server_group_size, uint32_t discovery_interval)
{
    (void)discovery_interval;
    if (!server_group || server_group_size == 0)
        return SFSG_GENERIC_PARAMETER_NOT_VALID;
    has_server_group = 1;
    return SFSG_GENERIC_SUCCESS;
}

static uint32_t community_request(uint32_t handle)
{
    uint32_t result;
    pthread_mutex_lock(&lock);
    session_t *session = find_session(handle);
    if (!session)
        result = SFSG_SESSION_HANDLE_NOT_VALID;
    else if (!has_server_group)
        result = SFSG_SPAM_COMMUNITY_NO_SERVER_GROUP;
    else if (!session->has_credentials)
        result = SFSG_SPAM_COMMUNITY_INVALID_CREDENTIALS;
    else
        result = SFSG_SPAM_COMMUNITY_TIMED_OUT;
    pthread_mutex_unlock(&lock);
    return result;
}

uint32_t SFSG_Spam_GetProbability(uint32_t handle, uint32_t timeout, uint32_t *probability)
{
    (void)timeout;
    if (!probability)
        return SFSG_GENERIC_PARAMETER_NOT_VALID;
    return community_request(handle);
}

uint32_t SFSG_Spam_SetCommunityCredentials(uint32_t handle, uint32_t product, uint32_t account, const uint16_t *secret, uint32_t secret_size)
{
    uint32_t result = SFSG_GENERIC_SUCCESS;
    (void)product;
    pthread_mutex_lock(&lock);
    session_t *session = find_session(handle);
    if (!session)
        result = SFSG_SESSION_HANDLE_NOT_VALID;
    else if (account == 0 || !secret || secret_size == 0)
        result = SFSG_GENERIC_PARAMETER_NOT_VALID;
    else
    {
        session->account = account;
        session->has_credentials = 1;
    }
    pthread_mutex_unlock(&lock);
    return result;
}

uint32_t SFSG_Spam_CommunityReport(uint32_t handle, uint32_t timeout, int32_t allow_archival)
{
    (void)timeout;
    (void)allow_archival;
    return community_request(handle);
}

uint32_t SFSG_Spam_CommunityRevoke(uint32_t handle, uint32_t timeout, int32_t allow_archival)
{
    (void)timeout;
    (void)allow_archival;
    return community_request(handle);
}

uint32_t SFSG_Spam_GetCommunityHealth(int32_t force_discovery, uint32_t *reachable, uint32_t *unreachable, uint32_t *latency)
{
    (void)force_discovery;
    if (!reachable || !unreachable || !latency)
        return SFSG_GENERIC_PARAMETER_NOT_VALID;
    if (!has_server_group)
        return SFSG_SPAM_COMMUNITY_NO_SERVER_GROUP;
    *reachable = 0;
    *unreachable = 1;
    *latency = 0;
    return SFSG_GENERIC_SUCCESS;
}

/* ---- language ---- */

static int base64_value(uint8_t c)
{
    if (c >= 'A' && c <= 'Z') return c - 'A';
    if (c >= 'a' && c <= 'z') return c - 'a' + 26;
    if (c >= '0' && c <= '9') return c - '0' + 52;
    if (c == '+') return 62;
    if (c == '/') return 63;
    return -1;
}

static void count_words(const uint8_t *text, size_t length, uint32_t *hits)
{
    char word[32];
    size_t used = 0;
    for (size_t i = 0; i <= length; i++)
    {
        uint8_t c = i < length ? text[i] : ' ';
        if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || c >= 0x80)
        {
            if (used < sizeof word - 1)
                word[used++] = (char)(c >= 'A' && c <= 'Z' ? c + 32 : c);
            else
                used = sizeof word;
            continue;
        }
        if (used > 0 && used < sizeof word)
        {
            word[used] = 0;
            for (int l = 0; l < LANGUAGE_COUNT; l++)
                for (int w = 0; languages[l].stop_words[w]; w++)
                    if (strcmp(word, languages[l].stop_words[w]) == 0)
                        hits[l]++;
        }
        used = 0;
    }
}

/* A base64 body line: at least 40 base64 characters and nothing else (a trailing CR aside). */
static int base64_line(const uint8_t *start, const uint8_t *end)
{
    if (end > start && end[-1] == '\r')
        end--;
    if (end - start < 40)
        return 0;
    for (; start < end; start++)
        if (base64_value(*start) < 0 && *start != '=')
            return 0;
    return 1;
}

static void count_decoded(const uint8_t *start, const uint8_t *end, uint32_t *hits)
{
    uint8_t *decoded = malloc((size_t)(end - start) / 4 * 3 + 3);
    size_t length = 0;
    uint32_t bits = 0;
    int count = 0;
    if (!decoded)
        return;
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
    count_words(decoded, length, hits);
    free(decoded);
}

static void detect_languages(session_t *session)
{
    uint32_t hits[LANGUAGE_COUNT] = { 0 }, total = 0;
    const uint8_t *data = session->eml, *end = data + session->size, *body = data, *line, *block = NULL;
    /* The body starts after the first empty line (the mail's headers are not text). */
    for (const uint8_t *p = data; p + 1 < end; p++)
    {
        if (p[0] == '\n' && (p[1] == '\n' || (p[1] == '\r' && p + 2 < end && p[2] == '\n')))
        {
            body = p + (p[1] == '\n' ? 2 : 3);
            break;
        }
    }
    count_words(body, (size_t)(end - body), hits);
    for (line = body; line < end;)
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
            /* The last line of a block may be short. */
            count_decoded(block, line_end, hits);
            block = NULL;
        }
        line = next ? next + 1 : end;
    }
    if (block)
        count_decoded(block, end, hits);

    for (int l = 0; l < LANGUAGE_COUNT; l++)
        total += hits[l];
    session->language_count = 0;
    for (int l = 0; l < LANGUAGE_COUNT && total; l++)
    {
        if (!hits[l])
            continue;
        /* Insert by relevance, highest first. */
        uint32_t relevance = hits[l] * 100 / total, i = session->language_count++;
        while (i > 0 && session->relevances[i - 1] < relevance)
        {
            session->relevances[i] = session->relevances[i - 1];
            session->lcids[i] = session->lcids[i - 1];
            i--;
        }
        session->relevances[i] = relevance;
        session->lcids[i] = languages[l].lcid;
    }
    session->languages_counted = 1;
}

uint32_t SFSG_Language_GetSupportedLanguages(uint32_t record, uint32_t *lcid)
{
    if (!lcid)
        return SFSG_GENERIC_PARAMETER_NOT_VALID;
    if (record >= LANGUAGE_COUNT)
        return SFSG_GENERIC_RECORD_NOT_VALID;
    *lcid = languages[record].lcid;
    return SFSG_GENERIC_SUCCESS;
}

uint32_t SFSG_Language_GetLanguageRelevance(uint32_t handle, uint32_t record, uint32_t *lcid, uint32_t *relevance)
{
    uint32_t result = SFSG_GENERIC_SUCCESS;
    if (!lcid || !relevance)
        return SFSG_GENERIC_PARAMETER_NOT_VALID;
    pthread_mutex_lock(&lock);
    session_t *session = find_session(handle);
    if (!session)
        result = SFSG_SESSION_HANDLE_NOT_VALID;
    else
    {
        if (!session->languages_counted)
            detect_languages(session);
        if (record >= session->language_count)
            result = SFSG_GENERIC_RECORD_NOT_VALID;
        else
        {
            *lcid = session->lcids[record];
            *relevance = session->relevances[record];
        }
    }
    pthread_mutex_unlock(&lock);
    return result;
}
