/* Stand-in for the three kernel32.dll calls ValsaLio makes (GetPrivateProfileString,
 * GetSystemDefaultLCID, GetLocaleInfo), built with gcc as libkernel32.so. Strings of the
 * CharSet.Unicode call are UTF-16, as Mono marshals them; GetLocaleInfo's buffer is ANSI. */
#include <stdio.h>
#include <string.h>
#include <stdint.h>
#include <ctype.h>
#include <strings.h>

typedef uint16_t wchar16;

static void to_utf8(const wchar16 *in, char *out, size_t size)
{
    size_t n = 0;
    for (; in && *in && n + 1 < size; in++)
        out[n++] = *in < 0x80 ? (char)*in : '?';
    out[n] = 0;
}

static char *trim(char *s)
{
    char *end;
    while (isspace((unsigned char)*s)) s++;
    end = s + strlen(s);
    while (end > s && isspace((unsigned char)end[-1])) *--end = 0;
    return s;
}

/* Copies value into the caller's buffer, keeping at most nSize - 1 characters. */
static uint32_t copy_out(const char *value, wchar16 *ret, uint32_t nSize)
{
    uint32_t n = 0;
    if (nSize == 0) return 0;
    for (; value[n] && n + 1 < nSize; n++)
        ret[n] = (unsigned char)value[n];
    ret[n] = 0;
    return n;
}

uint32_t GetPrivateProfileString(const wchar16 *app, const wchar16 *key, const wchar16 *def,
                                 wchar16 *ret, uint32_t nSize, const wchar16 *path)
{
    char section[256], name[256], defval[1024], file[4096], line[4096];
    char *value = NULL;
    int in_section = 0;
    FILE *f;

    to_utf8(app, section, sizeof section);
    to_utf8(key, name, sizeof name);
    to_utf8(def, defval, sizeof defval);
    to_utf8(path, file, sizeof file);

    f = fopen(file, "r");
    while (f && !value && fgets(line, sizeof line, f)) {
        char *l = trim(line), *eq;
        if (*l == '[') {
            char *close = strchr(l, ']');
            if (close) *close = 0;
            in_section = strcasecmp(trim(l + 1), section) == 0;
        } else if (in_section && (eq = strchr(l, '=')) != NULL) {
            *eq = 0;
            if (strcasecmp(trim(l), name) == 0)
                value = trim(eq + 1);
        }
    }
    if (f) fclose(f);
    return copy_out(value ? value : defval, ret, nSize);
}

uint32_t GetSystemDefaultLCID(void)
{
    return 0x0409; /* en-US */
}

#define LOCALE_IDEFAULTANSICODEPAGE 0x1004

int GetLocaleInfo(uint32_t locale, uint32_t lcType, char *data, int cchData)
{
    const char *value = locale == 0x0409 && lcType == LOCALE_IDEFAULTANSICODEPAGE ? "1252" : NULL;
    int len;
    if (!value) return 0;
    len = (int)strlen(value) + 1;
    if (cchData == 0) return len;
    if (cchData < len) return 0;
    memcpy(data, value, len);
    return len;
}
