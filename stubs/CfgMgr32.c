/* Stand-in for Windows' CfgMgr32.dll, for running libUsbContorl on Linux.
 * The present interfaces of a device class are the files in the folder of the
 * working directory named after the class GUID, lower case in braces; each
 * interface path is "{guid}/file name". Lists are UTF-16, each path ended by a
 * NUL and the list by one more. */
#include <dirent.h>
#include <iconv.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define CR_SUCCESS 0
#define CR_BUFFER_SMALL 0x1A

typedef struct
{
    uint32_t Data1;
    uint16_t Data2;
    uint16_t Data3;
    uint8_t Data4[8];
} GUID;

static int Visible(const struct dirent *entry)
{
    return entry->d_name[0] != '.' && entry->d_type != DT_DIR;
}

/* Writes the interface list of the class into list (at most length characters,
 * none when list is NULL) and returns the characters that the whole list takes. */
static uint32_t InterfaceList(const GUID *guid, uint16_t *list, uint32_t length)
{
    char folder[40];
    snprintf(folder, sizeof folder, "{%08x-%04x-%04x-%02x%02x-%02x%02x%02x%02x%02x%02x}",
             guid->Data1, guid->Data2, guid->Data3, guid->Data4[0], guid->Data4[1], guid->Data4[2],
             guid->Data4[3], guid->Data4[4], guid->Data4[5], guid->Data4[6], guid->Data4[7]);
    struct dirent **entries;
    int count = scandir(folder, &entries, Visible, alphasort);
    uint32_t size = 0;
    iconv_t utf16 = iconv_open("UTF-16LE", "UTF-8");
    for (int i = 0; i < count; i++)
    {
        char path[sizeof folder + 256];
        uint16_t wide[sizeof path];
        char *in = path, *out = (char *)wide;
        size_t inleft = (size_t)snprintf(path, sizeof path, "%s/%s", folder, entries[i]->d_name) + 1;
        size_t outleft = sizeof wide;
        iconv(utf16, &in, &inleft, &out, &outleft);
        uint32_t chars = (uint32_t)(sizeof wide - outleft) / 2;
        if (list != NULL && size + chars < length)
            memcpy(list + size, wide, chars * 2);
        size += chars;
        free(entries[i]);
    }
    if (count >= 0)
        free(entries);
    iconv_close(utf16);
    if (list != NULL && size < length)
        list[size] = 0;
    return size + 1;
}

uint32_t CM_Get_Device_Interface_List_Size(uint32_t *size, const GUID *guid, const uint16_t *deviceID, uint32_t flags)
{
    *size = InterfaceList(guid, NULL, 0);
    return CR_SUCCESS;
}

uint32_t CM_Get_Device_Interface_List(const GUID *guid, const uint16_t *deviceID, uint16_t *buffer, uint32_t bufferLength, uint32_t flags)
{
    return InterfaceList(guid, buffer, bufferLength) > bufferLength ? CR_BUFFER_SMALL : CR_SUCCESS;
}
