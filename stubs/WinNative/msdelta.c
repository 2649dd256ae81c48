/* Stands in for msdelta.dll's CreateDeltaW, ApplyDeltaW and GetDeltaSignatureW (Patcher's MsDelta).
   A plain delta format of its own: a header with the source's size and SHA-256, the lengths of the part the
   source and target share at the start and at the end, then the target bytes between them. Applying checks the
   source against the header, so a delta applied to the wrong file fails (ERROR_INVALID_DATA).
   Signatures: id 32, msdelta's own 32-bit CRC (here CRC-32, 4 bytes, low byte first); another algorithm id fails
   with ERROR_INVALID_PARAMETER.
   File types, flags, options, the target time and the target hash algorithm of CreateDeltaW are not used. */
#include <errno.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include "winnative.h"

#define DELTA_CRC32 32

typedef struct { const void *lpStart; size_t uSize; int Editable; } DELTA_INPUT;
typedef struct { uint32_t HashSize; unsigned char HashValue[32]; } DELTA_HASH;
typedef struct { uint32_t dwLowDateTime, dwHighDateTime; } FILETIME;
typedef struct { char magic[8]; uint64_t source_size; unsigned char source_hash[32]; uint64_t prefix, suffix; } HEADER;

static const char MAGIC[8] = "WNDELTA1";

/* SHA-256 (FIPS 180-4). */
#define ROR(x, n) (((x) >> (n)) | ((x) << (32 - (n))))
static const uint32_t K[64] = {
    0x428a2f98, 0x71374491, 0xb5c0fbcf, 0xe9b5dba5, 0x3956c25b, 0x59f111f1, 0x923f82a4, 0xab1c5ed5,
    0xd807aa98, 0x12835b01, 0x243185be, 0x550c7dc3, 0x72be5d74, 0x80deb1fe, 0x9bdc06a7, 0xc19bf174,
    0xe49b69c1, 0xefbe4786, 0x0fc19dc6, 0x240ca1cc, 0x2de92c6f, 0x4a7484aa, 0x5cb0a9dc, 0x76f988da,
    0x983e5152, 0xa831c66d, 0xb00327c8, 0xbf597fc7, 0xc6e00bf3, 0xd5a79147, 0x06ca6351, 0x14292967,
    0x27b70a85, 0x2e1b2138, 0x4d2c6dfc, 0x53380d13, 0x650a7354, 0x766a0abb, 0x81c2c92e, 0x92722c85,
    0xa2bfe8a1, 0xa81a664b, 0xc24b8b70, 0xc76c51a3, 0xd192e819, 0xd6990624, 0xf40e3585, 0x106aa070,
    0x19a4c116, 0x1e376c08, 0x2748774c, 0x34b0bcb5, 0x391c0cb3, 0x4ed8aa4a, 0x5b9cca4f, 0x682e6ff3,
    0x748f82ee, 0x78a5636f, 0x84c87814, 0x8cc70208, 0x90befffa, 0xa4506ceb, 0xbef9a3f7, 0xc67178f2};

static void sha256_block(uint32_t h[8], const unsigned char *p)
{
    uint32_t w[64], v[8], i;

    for (i = 0; i < 16; i++)
        w[i] = (uint32_t)p[4 * i] << 24 | (uint32_t)p[4 * i + 1] << 16 | (uint32_t)p[4 * i + 2] << 8 | p[4 * i + 3];
    for (; i < 64; i++)
        w[i] = w[i - 16] + (ROR(w[i - 15], 7) ^ ROR(w[i - 15], 18) ^ (w[i - 15] >> 3)) + w[i - 7]
             + (ROR(w[i - 2], 17) ^ ROR(w[i - 2], 19) ^ (w[i - 2] >> 10));
    memcpy(v, h, sizeof v);
    for (i = 0; i < 64; i++) {
        uint32_t t1 = v[7] + (ROR(v[4], 6) ^ ROR(v[4], 11) ^ ROR(v[4], 25)) + ((v[4] & v[5]) ^ (~v[4] & v[6])) + K[i] + w[i];
        uint32_t t2 = (ROR(v[0], 2) ^ ROR(v[0], 13) ^ ROR(v[0], 22)) + ((v[0] & v[1]) ^ (v[0] & v[2]) ^ (v[1] & v[2]));
        memmove(v + 1, v, 7 * sizeof v[0]);
        v[4] += t1;
        v[0] = t1 + t2;
    }
    for (i = 0; i < 8; i++)
        h[i] += v[i];
}

static void sha256(const unsigned char *data, size_t len, unsigned char out[32])
{
    uint32_t h[8] = {0x6a09e667, 0xbb67ae85, 0x3c6ef372, 0xa54ff53a, 0x510e527f, 0x9b05688c, 0x1f83d9ab, 0x5be0cd19};
    unsigned char last[128] = {0};
    size_t i, rest = len % 64, tail = rest < 56 ? 64 : 128;
    uint64_t bits = (uint64_t)len * 8;

    for (i = 0; i + 64 <= len; i += 64)
        sha256_block(h, data + i);
    memcpy(last, data + i, rest);
    last[rest] = 0x80;
    for (i = 0; i < 8; i++)
        last[tail - 1 - i] = (unsigned char)(bits >> (8 * i));
    for (i = 0; i < tail; i += 64)
        sha256_block(h, last + i);
    for (i = 0; i < 32; i++)
        out[i] = (unsigned char)(h[i / 4] >> (24 - 8 * (i % 4)));
}

/* Reads the file a UTF-16 name points to; sets the Win32 error on failure. */
static unsigned char *read_w(const uint16_t *name, size_t *len)
{
    char *path = wn_utf8(name);
    unsigned char *data = path ? (unsigned char *)wn_read_file(path, len) : NULL;

    free(path);
    if (!data)
        errno = name ? ERROR_FILE_NOT_FOUND : ERROR_INVALID_PARAMETER;
    return data;
}

/* Writes three parts one after another to the file a UTF-16 name points to. */
static int write_w(const uint16_t *name, const void *a, size_t an, const void *b, size_t bn, const void *c, size_t cn)
{
    char *path = wn_utf8(name);
    FILE *f = path ? fopen(path, "wb") : NULL;
    int ok = f && fwrite(a, 1, an, f) == an && fwrite(b, 1, bn, f) == bn && fwrite(c, 1, cn, f) == cn;

    if (f && fclose(f) != 0)
        ok = 0;
    free(path);
    if (!ok)
        errno = ERROR_WRITE_FAULT;
    return ok;
}

int CreateDeltaW(int64_t FileTypeSet, int64_t SetFlags, int64_t ResetFlags, const uint16_t *lpSourceName,
                 const uint16_t *lpTargetName, const uint16_t *lpSourceOptionsName,
                 const uint16_t *lpTargetOptionsName, DELTA_INPUT GlobalOptions, const FILETIME *lpTargetFileTime,
                 uint32_t HashAlgId, const uint16_t *lpDeltaName)
{
    size_t slen, tlen;
    unsigned char *source = read_w(lpSourceName, &slen), *target = source ? read_w(lpTargetName, &tlen) : NULL;
    HEADER h;
    int ok;

    if (!target) {
        free(source);
        return 0;
    }
    memcpy(h.magic, MAGIC, sizeof MAGIC);
    h.source_size = slen;
    sha256(source, slen, h.source_hash);
    for (h.prefix = 0; h.prefix < slen && h.prefix < tlen && source[h.prefix] == target[h.prefix]; h.prefix++)
        ;
    for (h.suffix = 0; h.prefix + h.suffix < slen && h.prefix + h.suffix < tlen
                       && source[slen - 1 - h.suffix] == target[tlen - 1 - h.suffix]; h.suffix++)
        ;
    ok = write_w(lpDeltaName, &h, sizeof h, target + h.prefix, tlen - h.prefix - h.suffix, "", 0);
    free(source);
    free(target);
    return ok;
}

int ApplyDeltaW(int64_t ApplyFlags, const uint16_t *lpSourceName, const uint16_t *lpDeltaName,
                const uint16_t *lpTargetName)
{
    size_t slen, dlen;
    unsigned char *source = read_w(lpSourceName, &slen), *delta = source ? read_w(lpDeltaName, &dlen) : NULL;
    unsigned char hash[32];
    HEADER h;
    int ok = 0;

    if (!delta) {
        free(source);
        return 0;
    }
    if (dlen >= sizeof h)
        memcpy(&h, delta, sizeof h);
    if (dlen < sizeof h || memcmp(h.magic, MAGIC, sizeof MAGIC) != 0 || h.source_size != slen
        || h.prefix + h.suffix > slen)
        errno = ERROR_INVALID_DATA;
    else if (sha256(source, slen, hash), memcmp(hash, h.source_hash, sizeof hash) != 0)
        errno = ERROR_INVALID_DATA;
    else
        ok = write_w(lpTargetName, source, h.prefix, delta + sizeof h, dlen - sizeof h,
                     source + slen - h.suffix, h.suffix);
    free(source);
    free(delta);
    return ok;
}

int GetDeltaSignatureW(int64_t FileTypeSet, uint32_t HashAlgId, const uint16_t *lpSourceName, DELTA_HASH *lpHash)
{
    size_t len, i;
    unsigned char *data;
    uint32_t crc = 0xFFFFFFFF;
    int b;

    if (HashAlgId != DELTA_CRC32 || !lpHash) {
        errno = ERROR_INVALID_PARAMETER;
        return 0;
    }
    data = read_w(lpSourceName, &len);
    if (!data)
        return 0;
    for (i = 0; i < len; i++)
        for (crc ^= data[i], b = 0; b < 8; b++)
            crc = (crc >> 1) ^ (0xEDB88320 & -(crc & 1));
    crc = ~crc;
    for (i = 0; i < 4; i++)
        lpHash->HashValue[i] = (unsigned char)(crc >> (8 * i));
    lpHash->HashSize = 4;
    free(data);
    return 1;
}
