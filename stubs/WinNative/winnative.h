/* Shared helpers of libwinnative, the stand-in for the Windows DLL functions this program P/Invokes
   (kernel32 profile functions, msdelta, shell32 recycle bin). Mono's SetLastError reads errno after the call,
   so the functions put their Win32 error code there. */
#ifndef WINNATIVE_H
#define WINNATIVE_H

#include <stddef.h>
#include <stdint.h>

#define ERROR_FILE_NOT_FOUND 2
#define ERROR_NOT_ENOUGH_MEMORY 8
#define ERROR_INVALID_DATA 13
#define ERROR_WRITE_FAULT 29
#define ERROR_INVALID_PARAMETER 87

/* Reads a whole file; returns a malloc'd buffer (NUL-terminated, *len without it) or NULL. */
char *wn_read_file(const char *path, size_t *len);

/* Converts a NUL-terminated UTF-16 string (what CharSet.Unicode passes) to a malloc'd UTF-8 string. */
char *wn_utf8(const uint16_t *s);

#endif
