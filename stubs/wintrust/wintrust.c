/* Stand-in for Windows' wintrust.dll: WinVerifyTrust reads the file path from the WINTRUST_DATA
 * that the program passes and hands it to Mono's chktrust. Returns 0 when chktrust trusts the file,
 * TRUST_E_SUBJECT_NOT_TRUSTED when it doesn't, TRUST_E_NOSIGNATURE when no file is given and
 * TRUST_E_PROVIDER_UNKNOWN when chktrust can't be run. Build: gcc -shared -fPIC -o libwintrust.so wintrust.c */
#include <fcntl.h>
#include <stdint.h>
#include <stdlib.h>
#include <sys/wait.h>
#include <unistd.h>

#define TRUST_E_PROVIDER_UNKNOWN 0x800B0001
#define TRUST_E_SUBJECT_NOT_TRUSTED 0x800B0004
#define TRUST_E_NOSIGNATURE 0x800B0100
#define WTD_CHOICE_FILE 1

typedef struct {
    uint32_t cbStruct;
    const uint16_t *pcwszFilePath;
    void *hFile;
    void *pgKnownSubject;
} WINTRUST_FILE_INFO;

typedef struct {
    uint32_t cbStruct;
    void *pPolicyCallbackData;
    void *pSIPClientData;
    uint32_t dwUIChoice;
    uint32_t fdwRevocationChecks;
    uint32_t dwUnionChoice;
    WINTRUST_FILE_INFO *pFile;
    uint32_t dwStateAction;
    void *hWVTStateData;
    uint16_t *pwszURLReference;
    uint32_t dwProvFlags;
    uint32_t dwUIContext;
} WINTRUST_DATA;

/* UTF-16 to UTF-8; the caller frees the result. */
static char *to_utf8(const uint16_t *s)
{
    size_t n = 0;
    while (s[n]) n++;
    char *out = malloc(n * 3 + 1), *p = out;
    for (size_t i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n) c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c < 0x80) *p++ = c;
        else if (c < 0x800) { *p++ = 0xC0 | c >> 6; *p++ = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { *p++ = 0xE0 | c >> 12; *p++ = 0x80 | (c >> 6 & 0x3F); *p++ = 0x80 | (c & 0x3F); }
        else { *p++ = 0xF0 | c >> 18; *p++ = 0x80 | (c >> 12 & 0x3F); *p++ = 0x80 | (c >> 6 & 0x3F); *p++ = 0x80 | (c & 0x3F); }
    }
    *p = 0;
    return out;
}

int32_t WinVerifyTrust(void *hwnd, const void *action, WINTRUST_DATA *data)
{
    (void)hwnd; (void)action;
    if (!data || data->dwUnionChoice != WTD_CHOICE_FILE || !data->pFile || !data->pFile->pcwszFilePath)
        return (int32_t)TRUST_E_NOSIGNATURE;
    char *path = to_utf8(data->pFile->pcwszFilePath);
    pid_t pid = fork();
    if (pid == 0) {
        int null = open("/dev/null", O_WRONLY);
        dup2(null, 1);
        dup2(null, 2);
        execlp("chktrust", "chktrust", "-q", path, (char *)NULL);
        _exit(127);
    }
    free(path);
    int status;
    if (pid < 0 || waitpid(pid, &status, 0) < 0 || !WIFEXITED(status) || WEXITSTATUS(status) == 127)
        return (int32_t)TRUST_E_PROVIDER_UNKNOWN;
    return WEXITSTATUS(status) == 0 ? 0 : (int32_t)TRUST_E_SUBJECT_NOT_TRUSTED;
}
