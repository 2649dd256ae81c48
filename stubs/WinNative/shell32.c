/* Stands in for shell32.dll's SHQueryRecycleBinA and SHEmptyRecycleBinA (RecycleBinService's Native, declared
   without a CharSet: ANSI names). The recycle bin here is the user's trash of the freedesktop.org trash spec,
   $XDG_DATA_HOME/Trash (default ~/.local/share/Trash): the query counts the items in its files/ folder and the bytes
   they hold; emptying deletes them and their .trashinfo records in info/. There is no per-drive bin, so every
   root path names this trash. The flags only silence confirmation, progress and sound: this stand-in has none. */
#include <dirent.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>
#include "winnative.h"

#define S_OK 0
#define E_FAIL ((int)0x80004005)
#define E_INVALIDARG ((int)0x80070057)

#pragma pack(push, 1)
typedef struct { int32_t cbSize; int64_t i64Size; int64_t i64NumItems; } SHQUERYRBINFO;
#pragma pack(pop)

static void trash_dir(char *out, size_t size, const char *sub)
{
    const char *data = getenv("XDG_DATA_HOME"), *home = getenv("HOME");

    if (data && *data)
        snprintf(out, size, "%s/Trash/%s", data, sub);
    else
        snprintf(out, size, "%s/.local/share/Trash/%s", home ? home : "", sub);
}

/* Adds up the bytes below path and counts its entries; with remove set, deletes them too (not path itself).
   Returns 0 when every removal worked. */
static int walk(const char *path, int remove, int64_t *bytes, int64_t *items)
{
    DIR *dir = opendir(path);
    struct dirent *e;
    int failed = 0;

    if (!dir)
        return 0;
    while ((e = readdir(dir)) != NULL) {
        char child[4096];
        struct stat st;

        if (!strcmp(e->d_name, ".") || !strcmp(e->d_name, ".."))
            continue;
        snprintf(child, sizeof child, "%s/%s", path, e->d_name);
        if (lstat(child, &st) != 0)
            continue;
        if (items)
            (*items)++;
        if (S_ISDIR(st.st_mode)) {
            failed |= walk(child, remove, bytes, NULL);
            if (remove && rmdir(child) != 0)
                failed = 1;
        } else {
            *bytes += st.st_size;
            if (remove && unlink(child) != 0)
                failed = 1;
        }
    }
    closedir(dir);
    return failed;
}

int SHQueryRecycleBinA(const char *pszRootPath, SHQUERYRBINFO *pSHQueryRBInfo)
{
    char files[4096];

    if (!pSHQueryRBInfo || pSHQueryRBInfo->cbSize != (int32_t)sizeof(SHQUERYRBINFO))
        return E_INVALIDARG;
    pSHQueryRBInfo->i64Size = 0;
    pSHQueryRBInfo->i64NumItems = 0;
    trash_dir(files, sizeof files, "files");
    walk(files, 0, &pSHQueryRBInfo->i64Size, &pSHQueryRBInfo->i64NumItems);
    return S_OK;
}

int SHEmptyRecycleBinA(void *hwnd, const char *pszRootPath, uint32_t dwFlags)
{
    char files[4096], info[4096];
    int64_t bytes = 0;

    trash_dir(files, sizeof files, "files");
    trash_dir(info, sizeof info, "info");
    return walk(files, 1, &bytes, NULL) | walk(info, 1, &bytes, NULL) ? E_FAIL : S_OK;
}
