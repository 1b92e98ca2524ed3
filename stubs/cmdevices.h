/* Shared by the two SDK stand-ins in this folder (CmSolnoNix.c, CmHIDSDK.c): the SDKs' error
 * codes, UTF-16 strings as the library marshals them, and the device file that stands in for the
 * devices these machines lack. The file is named by the environment variable CM_DEVICES; each
 * endpoint is a block that starts with a line [audio] or [hid], then one key=value a line. Lines
 * starting with # are comments. Everything here is static, so each library keeps its own copy. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

enum { CE_OK, CE_UnknownError, CE_LicensingError, CE_Unsupported, CE_DeviceNotFound,
       CE_InvalidParameter, CE_PropertyGetSetError };

#define CM_STRING_UNITS 512 /* gStringBufferMaxCount: UTF-16 units inline, terminator included */

/* The SDK objects that Init gave out and Uninit has not taken back. Each library's own struct
 * starts with its link, so that it is one of these. */
typedef struct CmObject { struct CmObject *next; } CmObject;
static CmObject *cmObjects;

static void *cm_new_object(size_t size)
{
    CmObject *object = calloc(1, size);
    object->next = cmObjects;
    cmObjects = object;
    return object;
}

static int cm_free_object(void *sdkObj)
{
    for (CmObject **link = &cmObjects; *link; link = &(*link)->next)
        if (*link == sdkObj) {
            *link = (*link)->next;
            free(sdkObj);
            return CE_OK;
        }
    return CE_InvalidParameter;
}

/* sdkObj when it is live, else NULL. */
static void *cm_find_object(void *sdkObj)
{
    CmObject *object = cmObjects;
    while (object && object != sdkObj) object = object->next;
    return object;
}

/* UTF-8 text into at most units UTF-16 units, terminator included. */
static void cm_to_utf16(const char *text, uint16_t *out, int units)
{
    const unsigned char *s = (const unsigned char *)text;
    int n = 0;
    while (*s && n < units - 1) {
        if (*s < 0x80) { out[n++] = *s++; }
        else if ((*s & 0xE0) == 0xC0 && s[1]) { out[n++] = ((s[0] & 0x1F) << 6) | (s[1] & 0x3F); s += 2; }
        else if (s[1] && s[2]) { out[n++] = ((s[0] & 0x0F) << 12) | ((s[1] & 0x3F) << 6) | (s[2] & 0x3F); s += 3; }
        else break;
    }
    out[n] = 0;
}

/* A UTF-16 string into UTF-8 text of at most size bytes, terminator included. */
static void cm_from_utf16(const uint16_t *text, char *out, int size)
{
    int n = 0;
    for (; *text && n < size - 3; text++) {
        if (*text < 0x80) { out[n++] = (char)*text; }
        else if (*text < 0x800) { out[n++] = 0xC0 | (*text >> 6); out[n++] = 0x80 | (*text & 0x3F); }
        else { out[n++] = 0xE0 | (*text >> 12); out[n++] = 0x80 | ((*text >> 6) & 0x3F); out[n++] = 0x80 | (*text & 0x3F); }
    }
    out[n] = 0;
}

/* Reads the file's [kind] blocks into *table, a new zeroed table of size-byte entries, one a block,
 * handing each key=value line to line with its block's entry. Returns the number of entries, or -1
 * when the file can't be read. */
static int cm_read_devices(const char *path, const char *kind, size_t size,
                           void (*line)(void *entry, const char *key, const char *value), void **table)
{
    char text[4096], header[64];
    int blocks = 0, inKind = 0;
    FILE *file = path ? fopen(path, "r") : NULL;
    if (!file) return -1;
    char *entries = calloc(1, size);
    snprintf(header, sizeof header, "[%s]", kind);
    while (fgets(text, sizeof text, file)) {
        text[strcspn(text, "\r\n")] = 0;
        char *equals = strchr(text, '=');
        if (text[0] == '[') {
            inKind = strcmp(text, header) == 0;
            if (inKind) {
                entries = realloc(entries, (blocks + 1) * size);
                memset(entries + blocks++ * size, 0, size);
            }
        } else if (inKind && text[0] != '#' && equals) {
            *equals = 0;
            line(entries + (blocks - 1) * size, text, equals + 1);
        }
    }
    fclose(file);
    *table = entries;
    return blocks;
}
