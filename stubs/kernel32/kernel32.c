/* Stand-in for the Windows raw disk device layer (kernel32's CreateFile), built by
 * raw_device_io as libkernel32.so. CreateFile opens the path that follows the "\\.\"
 * prefix, an image file standing in for the drive, and returns its file descriptor,
 * or -1 when it can't. desiredAccess 1 reads, 2 writes. */
#include <fcntl.h>
#include <stdint.h>
#include <string.h>

intptr_t CreateFile(const uint16_t *fileName, int desiredAccess, int shareMode, void *securityAttrs,
                    int creationDisposition, int flagsAndAttributes, void *templateFile)
{
    char path[4096];
    size_t n = 0;
    for (; fileName[n] != 0 && n < sizeof(path) - 1; n++)
        path[n] = fileName[n] < 128 ? (char)fileName[n] : '?';
    path[n] = 0;
    const char *name = strncmp(path, "\\\\.\\", 4) == 0 ? path + 4 : path;
    return open(name, desiredAccess == 2 ? O_WRONLY : desiredAccess == 3 ? O_RDWR : O_RDONLY);
}
