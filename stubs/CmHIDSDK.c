/* Stand-in for CmHIDSDK.dll, the head tracker's HID SDK, built as libCmHIDSDK.so: these machines
 * have no head tracker. Its HID endpoints are the [hid] blocks of the CM_DEVICES file
 * (cmdevices.h): VendorID, ProductID and InputValueCapReportID numbers, and a line Report= for
 * each input report the endpoint sends, in hex bytes. A data callback gets the endpoint's reports,
 * in order, as soon as it is set. Only the entry points that the library calls are here. */
#include "cmdevices.h"

enum { CHEID_DeviceRemoval = 1, CHEID_DeviceArrival, CHEID_DataArrival };
enum { CLT_None, CLT_Console, CLT_File, CLT_Callback };

typedef struct {
    void (*callback)(void *sdkObj, void *hidEndpointObj, int eventID, unsigned char *data, int dataSize, void *userData);
    void *userData;
} DataCallback;

typedef struct {
    void (*callback)(void *sdkObj, int eventID, void *userData);
    void *userData;
} RemovalArrivalCallback;

typedef struct {
    int32_t logType;
    uint16_t filePath[CM_STRING_UNITS];
    void (*callback)(const uint16_t *log, void *userData);
    void *userData;
} LogSettings;

typedef struct {
    int vendorID, productID, reportID;
    unsigned char **reports;
    int *reportSizes;
    int reportCount;
    DataCallback data;
} Endpoint;

typedef struct Sdk {
    struct Sdk *next; /* first: a CmObject */
    Endpoint *endpoints; /* those of the last rebuild, NULL before it; earlier lists stay allocated */
    int count;
    RemovalArrivalCallback removalArrival;
} Sdk;

static LogSettings logSettings;

/* One line naming the call, where the log settings send it. */
static void log_call(const char *call)
{
    char line[256], path[CM_STRING_UNITS * 3];
    uint16_t text[256];
    FILE *file;
    snprintf(line, sizeof line, "[CmHIDSDK] %s", call);
    switch (logSettings.logType) {
    case CLT_Console:
        printf("%s\n", line);
        fflush(stdout);
        break;
    case CLT_File:
        cm_from_utf16(logSettings.filePath, path, sizeof path);
        if ((file = fopen(path, "a"))) {
            fprintf(file, "%s\n", line);
            fclose(file);
        }
        break;
    case CLT_Callback:
        cm_to_utf16(line, text, 256);
        if (logSettings.callback) logSettings.callback(text, logSettings.userData);
        break;
    }
}

static void add_line(void *entry, const char *key, const char *value)
{
    Endpoint *endpoint = entry;
    if (!strcmp(key, "VendorID")) endpoint->vendorID = (int)strtol(value, NULL, 0);
    else if (!strcmp(key, "ProductID")) endpoint->productID = (int)strtol(value, NULL, 0);
    else if (!strcmp(key, "InputValueCapReportID")) endpoint->reportID = (int)strtol(value, NULL, 0);
    else if (!strcmp(key, "Report")) {
        int n = endpoint->reportCount++, size = 0;
        unsigned char *bytes = malloc(strlen(value) / 2 + 1);
        for (char *end; ; value = end) {
            long byte = strtol(value, &end, 16);
            if (end == value) break;
            bytes[size++] = (unsigned char)byte;
        }
        endpoint->reports = realloc(endpoint->reports, (n + 1) * sizeof(unsigned char *));
        endpoint->reportSizes = realloc(endpoint->reportSizes, (n + 1) * sizeof(int));
        endpoint->reports[n] = bytes;
        endpoint->reportSizes[n] = size;
    }
}

static int same_device(const Endpoint *a, const Endpoint *b)
{
    return a->vendorID == b->vendorID && a->productID == b->productID && a->reportID == b->reportID;
}

/* Calls the removal/arrival callback for each endpoint of one list that the other lacks. */
static void announce(Sdk *sdk, Endpoint *from, int fromCount, Endpoint *to, int toCount, int eventID)
{
    char *matched = calloc(toCount + 1, 1);
    for (int i = 0; i < fromCount; i++) {
        int j = 0;
        while (j < toCount && (matched[j] || !same_device(&from[i], &to[j]))) j++;
        if (j < toCount) matched[j] = 1;
        else if (sdk->removalArrival.callback) sdk->removalArrival.callback(sdk, eventID, sdk->removalArrival.userData);
    }
    free(matched);
}

/* An endpoint of this SDK object's last rebuild, or NULL. */
static Endpoint *find_endpoint(Sdk *sdk, void *hidEndpointObj)
{
    Endpoint *endpoint = hidEndpointObj;
    return sdk && endpoint >= sdk->endpoints && endpoint < sdk->endpoints + sdk->count ? endpoint : NULL;
}

int CmHIDSDKInit(void **sdkObj)
{
    log_call(__func__);
    *sdkObj = cm_new_object(sizeof(Sdk));
    return CE_OK;
}

int CmHIDSDKUninit(void *sdkObj)
{
    log_call(__func__);
    return cm_free_object(sdkObj);
}

/* Announces what came and went since this object's previous rebuild; the first announces nothing. */
int CmRebuildDeviceList(void *sdkObj)
{
    log_call(__func__);
    Sdk *sdk = cm_find_object(sdkObj);
    const char *path = getenv("CM_DEVICES");
    if (!sdk) return CE_InvalidParameter;
    Endpoint *endpoints;
    int count = cm_read_devices(path, "hid", sizeof(Endpoint), add_line, (void **)&endpoints);
    if (count < 0) return CE_UnknownError;
    if (sdk->endpoints) {
        announce(sdk, sdk->endpoints, sdk->count, endpoints, count, CHEID_DeviceRemoval);
        announce(sdk, endpoints, count, sdk->endpoints, sdk->count, CHEID_DeviceArrival);
    }
    sdk->endpoints = endpoints;
    sdk->count = count;
    return CE_OK;
}

int CmGetHIDEndpointCount(void *sdkObj, int *count)
{
    log_call(__func__);
    Sdk *sdk = cm_find_object(sdkObj);
    if (!sdk) return CE_InvalidParameter;
    *count = sdk->count;
    return CE_OK;
}

int CmGetHIDEndpointByIndex(void *sdkObj, int index, void **hidEndpointObj)
{
    log_call(__func__);
    Sdk *sdk = cm_find_object(sdkObj);
    if (!sdk || index < 0 || index >= sdk->count) return CE_InvalidParameter;
    *hidEndpointObj = &sdk->endpoints[index];
    return CE_OK;
}

/* VendorID and ProductID fill a CmValueINT32, InputValueCapReportID a CmValueOperationINT32's value. */
int CmGetProperty(void *sdkObj, void *hidEndpointObj, const uint16_t *property, int32_t *value)
{
    log_call(__func__);
    Endpoint *endpoint = find_endpoint(cm_find_object(sdkObj), hidEndpointObj);
    char name[256];
    if (!endpoint || !property || !value) return CE_InvalidParameter;
    cm_from_utf16(property, name, sizeof name);
    if (!strcmp(name, "VendorID")) *value = endpoint->vendorID;
    else if (!strcmp(name, "ProductID")) *value = endpoint->productID;
    else if (!strcmp(name, "InputValueCapReportID")) *value = endpoint->reportID;
    else return CE_Unsupported;
    return CE_OK;
}

int CmSetHIDEndpointEventCallback(void *sdkObj, void *hidEndpointObj, DataCallback *value)
{
    log_call(__func__);
    Endpoint *endpoint = find_endpoint(cm_find_object(sdkObj), hidEndpointObj);
    if (!endpoint || !value) return CE_InvalidParameter;
    endpoint->data = *value;
    for (int i = 0; i < endpoint->reportCount && endpoint->data.callback; i++)
        endpoint->data.callback(sdkObj, hidEndpointObj, CHEID_DataArrival, endpoint->reports[i], endpoint->reportSizes[i], endpoint->data.userData);
    return CE_OK;
}

int CmGetHIDEndpointEventCallback(void *sdkObj, void *hidEndpointObj, DataCallback *value)
{
    log_call(__func__);
    Endpoint *endpoint = find_endpoint(cm_find_object(sdkObj), hidEndpointObj);
    if (!endpoint || !value) return CE_InvalidParameter;
    *value = endpoint->data;
    return CE_OK;
}

int CmSetEventCallbackHIDRemovalArrival(void *sdkObj, RemovalArrivalCallback *value)
{
    log_call(__func__);
    Sdk *sdk = cm_find_object(sdkObj);
    if (!sdk || !value) return CE_InvalidParameter;
    sdk->removalArrival = *value;
    return CE_OK;
}

int CmGetEventCallbackHIDRemovalArrival(void *sdkObj, RemovalArrivalCallback *value)
{
    log_call(__func__);
    Sdk *sdk = cm_find_object(sdkObj);
    if (!sdk || !value) return CE_InvalidParameter;
    *value = sdk->removalArrival;
    return CE_OK;
}

int CmSetLogSettings(LogSettings *value)
{
    log_call(__func__);
    if (!value) return CE_InvalidParameter;
    logSettings = *value;
    return CE_OK;
}

int CmGetLogSettings(LogSettings *value)
{
    log_call(__func__);
    if (!value) return CE_InvalidParameter;
    *value = logSettings;
    return CE_OK;
}
