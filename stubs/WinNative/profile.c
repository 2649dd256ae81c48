/* Stands in for kernel32.dll's INI profile function GetPrivateProfileStringA
   (BrowserService's IniFileParser, which declares it without a CharSet: the ANSI name, UTF-8 strings under Mono).
   Plain INI files: [section] headers, key=value lines, names compared without case, values trimmed and
   unquoted, the default when a key is missing, double-NUL lists of section names (section NULL) or of a
   section's keys (key NULL), and the Windows buffer rules for truncation and the returned count. */
#include <errno.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include "winnative.h"

typedef struct { const char *s; size_t n; } span;

static span trim(const char *s, size_t n)
{
    span r;
    while (n && (*s == ' ' || *s == '\t' || *s == '\r' || *s == '\n')) { s++; n--; }
    while (n && (s[n - 1] == ' ' || s[n - 1] == '\t' || s[n - 1] == '\r' || s[n - 1] == '\n')) n--;
    r.s = s; r.n = n;
    return r;
}

static int same(span a, const char *b)
{
    return strlen(b) == a.n && strncasecmp(a.s, b, a.n) == 0;
}

/* Splits one line (without its end) into a section name (returns 1), a key and value (returns 2) or nothing (0). */
static int parse_line(const char *line, size_t n, span *name, span *value)
{
    span t = trim(line, n);
    const char *eq;

    if (!t.n || t.s[0] == ';')
        return 0;
    if (t.s[0] == '[') {
        const char *end = memchr(t.s, ']', t.n);
        *name = trim(t.s + 1, (end ? (size_t)(end - t.s) : t.n) - 1);
        return 1;
    }
    eq = memchr(t.s, '=', t.n);
    *name = trim(t.s, eq ? (size_t)(eq - t.s) : t.n);
    *value = eq ? trim(eq + 1, t.n - (eq + 1 - t.s)) : trim(t.s, 0);
    if (value->n >= 2 && (value->s[0] == '"' || value->s[0] == '\'') && value->s[value->n - 1] == value->s[0]) {
        value->s++;
        value->n -= 2;
    }
    return 2;
}

/* Appends one entry of a double-NUL list; returns 0 once the buffer is full. */
static int list_add(char *buf, int size, int *used, span item)
{
    int room = size - 2 - *used;
    int n = (int)item.n < room ? (int)item.n : room;

    if (n < 0)
        return 0;
    memcpy(buf + *used, item.s, n);
    *used += n;
    buf[(*used)++] = 0;
    return n == (int)item.n;
}

int GetPrivateProfileStringA(const char *section, const char *key, const char *def, char *buf, int size,
                             const char *file)
{
    size_t len = 0, pos = 0;
    char *text;
    int in_section = 0, used = 0, full = 0;
    span name, value, result;

    if (!buf || size <= 0)
        return 0;
    text = wn_read_file(file, &len);
    if (!text)
        errno = ERROR_FILE_NOT_FOUND;
    result.s = def ? def : "";           /* the default keeps its leading blanks, loses trailing ones */
    result.n = def ? strlen(def) : 0;
    while (result.n && result.s[result.n - 1] == ' ') result.n--;

    while (text && pos < len && !full) {
        const char *line = text + pos, *end = memchr(line, '\n', len - pos);
        size_t n = end ? (size_t)(end - line) : len - pos;
        int kind = parse_line(line, n, &name, &value);
        pos += n + 1;

        if (kind == 1) {
            in_section = section && same(name, section);
            if (!section)
                full = !list_add(buf, size, &used, name);
        } else if (kind == 2 && in_section) {
            if (!key)
                full = !list_add(buf, size, &used, name);
            else if (same(name, key)) {
                result = value;
                break;
            }
        }
    }

    if (!section || !key) {
        free(text);
        if (size < 2) { buf[0] = 0; return 0; }
        buf[used] = 0;
        if (!used) buf[1] = 0;
        return full ? size - 2 : used;
    }
    used = (int)result.n < size - 1 ? (int)result.n : size - 1;
    memcpy(buf, result.s, used);
    buf[used] = 0;
    free(text);
    return used;
}
