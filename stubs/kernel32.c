/* Stand-in for Windows' kernel32.dll, for running libUsbContorl on Linux: the
 * calls that open, write, read and close a printer port. A device is a file:
 * CreateFile opens the path (a printer's interface path, or a name such as LPT1
 * in the working directory) read-write without creating it, and the handle is
 * its file descriptor. */
#include <fcntl.h>
#include <iconv.h>
#include <stdint.h>
#include <unistd.h>

intptr_t CreateFile(const uint16_t *fileName, uint32_t desiredAccess, uint32_t shareMode, void *securityAttributes,
                    uint32_t creationDisposition, uint32_t flagsAndAttributes, void *templateFile)
{
    char path[4096] = { 0 };
    size_t length = 0;
    while (fileName[length] != 0)
        length++;
    char *in = (char *)fileName, *out = path;
    size_t inleft = length * 2, outleft = sizeof path - 1;
    iconv_t utf8 = iconv_open("UTF-8", "UTF-16LE");
    iconv(utf8, &in, &inleft, &out, &outleft);
    iconv_close(utf8);
    return open(path, O_RDWR);
}

int WriteFile(intptr_t file, const void *buffer, uint32_t numberOfBytesToWrite, uint32_t *numberOfBytesWritten, void *overlapped)
{
    ssize_t count = write((int)file, buffer, numberOfBytesToWrite);
    *numberOfBytesWritten = count < 0 ? 0 : (uint32_t)count;
    return count >= 0;
}

int ReadFile(intptr_t file, void *buffer, uint32_t numberOfBytesToRead, uint32_t *numberOfBytesRead, void *overlapped)
{
    ssize_t count = read((int)file, buffer, numberOfBytesToRead);
    *numberOfBytesRead = count < 0 ? 0 : (uint32_t)count;
    return count >= 0;
}

int CloseHandle(intptr_t handle)
{
    return close((int)handle) == 0;
}
