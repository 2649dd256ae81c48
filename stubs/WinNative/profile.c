/* Stands in for kernel32.dll's INI profile functions GetPrivateProfileStringA and WritePrivateProfileStringA
   (003 BrowserService IniFileParser, which declares them without a CharSet: ANSI names, UTF-8 strings under Mono).
   Plain INI files: [section] headers, key=value lines, names compared without case, values trimmed and
   unquoted, the default when a key is missing, double-NUL lists of section names (section NULL) or of a
   section's keys (key NULL), and the Windows buffer rules for truncation and the returned count. */
#include <errno.h>
#include <stdio.h>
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

/* Writes key=value into section (created if missing); a NULL value deletes the key, a NULL key the section. */
int64_t WritePrivateProfileStringA(const char *section, const char *key, const char *value, const char *file)
{
    size_t len = 0, pos = 0, sec_at = (size_t)-1, sec_last = (size_t)-1, key_at = (size_t)-1, sec_end = 0;
    char *text;
    int found = 0;
    span name, val;
    FILE *f;

    if (!section) {                      /* all NULL asks Windows to flush its cache: nothing is cached here */
        errno = ERROR_INVALID_PARAMETER;
        return 0;
    }
    text = wn_read_file(file, &len);
    if (!text) {
        if (!key || !value)
            return 1;                    /* nothing to delete */
        text = calloc(1, 1);
    }

    /* Find the first matching section: where it starts and ends, its last entry, and the key's line. */
    while (pos < len) {
        const char *line = text + pos, *end = memchr(line, '\n', len - pos);
        size_t start = pos, n = end ? (size_t)(end - line) : len - pos;
        int kind = parse_line(line, n, &name, &val);

        pos += end ? n + 1 : n;
        if (kind == 1) {
            if (found)
                break;
            found = same(name, section);
            sec_at = start;
        }
        if (found) {
            sec_end = pos;
            if (kind)
                sec_last = pos;
            if (kind == 2 && key && key_at == (size_t)-1 && same(name, key))
                key_at = start;
        }
    }

    f = fopen(file, "wb");
    if (!f) {
        free(text);
        errno = ERROR_WRITE_FAULT;
        return 0;
    }
    if (!found) {
        fwrite(text, 1, len, f);
        if (key && value)
            fprintf(f, "%s[%s]\r\n%s=%s\r\n", len && text[len - 1] != '\n' ? "\r\n" : "", section, key, value);
    } else if (!key) {
        fwrite(text, 1, sec_at, f);
        fwrite(text + sec_end, 1, len - sec_end, f);
    } else if (key_at != (size_t)-1) {
        const char *end = memchr(text + key_at, '\n', len - key_at);
        size_t after = end ? (size_t)(end + 1 - text) : len;
        fwrite(text, 1, key_at, f);
        if (value)
            fprintf(f, "%s=%s\r\n", key, value);
        fwrite(text + after, 1, len - after, f);
    } else {
        fwrite(text, 1, sec_last, f);
        if (value)
            fprintf(f, "%s%s=%s\r\n", text[sec_last - 1] != '\n' ? "\r\n" : "", key, value);
        fwrite(text + sec_last, 1, len - sec_last, f);
    }
    free(text);
    return fclose(f) == 0;
}
