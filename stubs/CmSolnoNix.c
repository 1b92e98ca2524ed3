/* Stand-in for CmSolnoNix.dll, the audio driver's SDK, built as libCmSolnoNix.so: these machines
 * have neither the driver nor its devices. Its audio endpoints are the [audio] blocks of the
 * CM_DEVICES file (cmdevices.h). Each key of a block is a property of that endpoint, by the name
 * the library asks for: GetDeviceFriendlyName, GetDeviceID, GetExtraInfo, GetInstanceID and
 * GetSymbolicLink hold text (CmValueString); any other key holds 4-byte numbers, an int or, written
 * with a point, a float, in the order of the struct's fields (GetDataFlow=0, a range 0.0 100.0 1.0).
 * Only the entry points that the library calls are here. */
#include <sys/stat.h>
#include "cmdevices.h"

enum { CEID_PropertyValue = 1 };

typedef struct {
    char *name;
    unsigned char *bytes;
    int size;
} Property;

typedef struct {
    Property *properties;
    int count;
} Endpoint;

typedef struct {
    void (*callback)(void *sdkObj, void *audioEndpointObj, int eventID, void *userData);
    void *userData;
} EventCallback;

typedef struct Sdk {
    struct Sdk *next; /* first: a CmObject */
    Endpoint *endpoints; /* the device table of this object's last rebuild */
    int count;
    EventCallback event;
} Sdk;

/* The device table is the process's, so that a value set through one SDK object is read through
 * any other. It is read again only when the file changes; a table read before stays allocated,
 * since older SDK objects may still hold its endpoints. */
static Endpoint *devices;
static int deviceCount;
static char devicesPath[4096];
static struct stat devicesStat;

static int is_text(const char *name)
{
    return !strcmp(name, "GetDeviceFriendlyName") || !strcmp(name, "GetDeviceID") || !strcmp(name, "GetExtraInfo")
        || !strcmp(name, "GetInstanceID") || !strcmp(name, "GetSymbolicLink");
}

static void add_property(void *entry, const char *key, const char *value)
{
    Endpoint *endpoint = entry;
    Property *property;
    endpoint->properties = realloc(endpoint->properties, (endpoint->count + 1) * sizeof(Property));
    property = &endpoint->properties[endpoint->count++];
    property->name = strdup(key);
    if (is_text(key)) {
        property->size = CM_STRING_UNITS * sizeof(uint16_t);
        property->bytes = calloc(1, property->size);
        cm_to_utf16(value, (uint16_t *)property->bytes, CM_STRING_UNITS);
        return;
    }
    property->bytes = NULL;
    property->size = 0;
    char *copy = strdup(value);
    for (char *token = strtok(copy, " ,\t"); token; token = strtok(NULL, " ,\t")) {
        int32_t number = (int32_t)strtol(token, NULL, 0);
        float real = strtof(token, NULL);
        if (strchr(token, '.')) memcpy(&number, &real, 4);
        property->bytes = realloc(property->bytes, property->size + 4);
        memcpy(property->bytes + property->size, &number, 4);
        property->size += 4;
    }
    free(copy);
}

static int load_devices(void)
{
    const char *path = getenv("CM_DEVICES");
    struct stat now;
    if (!path || stat(path, &now) != 0) return CE_UnknownError;
    if (devices && !strcmp(path, devicesPath) && now.st_ino == devicesStat.st_ino && now.st_size == devicesStat.st_size
        && now.st_mtim.tv_sec == devicesStat.st_mtim.tv_sec && now.st_mtim.tv_nsec == devicesStat.st_mtim.tv_nsec)
        return CE_OK;
    Endpoint *table;
    int count = cm_read_devices(path, "audio", sizeof(Endpoint), add_property, (void **)&table);
    if (count < 0) return CE_UnknownError;
    devices = table;
    deviceCount = count;
    snprintf(devicesPath, sizeof devicesPath, "%s", path);
    devicesStat = now;
    return CE_OK;
}

/* The property of an endpoint that this SDK object gave out; NULL with *err set otherwise. */
static Property *find_property(void *sdkObj, void *audioEndpointObj, const uint16_t *property, void *value, int *err)
{
    Sdk *sdk = cm_find_object(sdkObj);
    Endpoint *endpoint = audioEndpointObj;
    char name[256];
    *err = CE_InvalidParameter;
    if (!sdk || !value || !property || endpoint < sdk->endpoints || endpoint >= sdk->endpoints + sdk->count)
        return NULL;
    cm_from_utf16(property, name, sizeof name);
    *err = CE_Unsupported;
    for (int i = 0; i < endpoint->count; i++)
        if (!strcmp(endpoint->properties[i].name, name)) {
            *err = CE_OK;
            return &endpoint->properties[i];
        }
    return NULL;
}

int CmVelvoniaONEInit(void **sdkObj)
{
    *sdkObj = cm_new_object(sizeof(Sdk));
    return CE_OK;
}

int CmVelvoniaONEUninit(void *sdkObj)
{
    return cm_free_object(sdkObj);
}

int CmRebuildDeviceList(void *sdkObj)
{
    Sdk *sdk = cm_find_object(sdkObj);
    if (!sdk) return CE_InvalidParameter;
    int err = load_devices();
    if (err != CE_OK) return err;
    sdk->endpoints = devices;
    sdk->count = deviceCount;
    return CE_OK;
}

int CmGetAudioEndpointCount(void *sdkObj, int *count)
{
    Sdk *sdk = cm_find_object(sdkObj);
    if (!sdk) return CE_InvalidParameter;
    *count = sdk->count;
    return CE_OK;
}

int CmGetAudioEndpointByIndex(void *sdkObj, int index, void **audioEndpointObj)
{
    Sdk *sdk = cm_find_object(sdkObj);
    if (!sdk || index < 0 || index >= sdk->count) return CE_InvalidParameter;
    *audioEndpointObj = &sdk->endpoints[index];
    return CE_OK;
}

int CmGetProperty(void *sdkObj, void *audioEndpointObj, const uint16_t *property, void *value)
{
    int err;
    Property *found = find_property(sdkObj, audioEndpointObj, property, value, &err);
    if (found) memcpy(value, found->bytes, found->size);
    return err;
}

/* Every live SDK object with a callback hears the change, as the driver tells all its clients. */
int CmSetProperty(void *sdkObj, void *audioEndpointObj, const uint16_t *property, void *value)
{
    int err;
    Property *found = find_property(sdkObj, audioEndpointObj, property, value, &err);
    if (!found) return err;
    memcpy(found->bytes, value, found->size);
    for (Sdk *sdk = (Sdk *)cmObjects, *next; sdk; sdk = next) {
        next = sdk->next;
        if (sdk->event.callback) sdk->event.callback(sdk, audioEndpointObj, CEID_PropertyValue, sdk->event.userData);
    }
    return CE_OK;
}

int CmSetEventCallback(void *sdkObj, EventCallback *value)
{
    Sdk *sdk = cm_find_object(sdkObj);
    if (!sdk || !value) return CE_InvalidParameter;
    sdk->event = *value;
    return CE_OK;
}

int CmGetEventCallback(void *sdkObj, EventCallback *value)
{
    Sdk *sdk = cm_find_object(sdkObj);
    if (!sdk || !value) return CE_InvalidParameter;
    *value = sdk->event;
    return CE_OK;
}
