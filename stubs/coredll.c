/* Stand-in for Windows CE's coredll.dll: SHGetSpecialFolderPath only,
   answering the device's folders under the folder named by DEVICE_ROOT. */
#include <stdio.h>
#include <stdlib.h>

#define MAX_PATH 260

int SHGetSpecialFolderPath(void *hwndOwner, char *lpszPath, int nFolder, int fCreate)
{
    const char *folder;
    const char *root = getenv("DEVICE_ROOT");

    switch (nFolder)
    {
        case 0x0002: folder = "Windows/Start Menu/Programs"; break;
        case 0x0007: folder = "Windows/StartUp"; break;
        case 0x0010: folder = "Windows/Desktop"; break;
        default: return 0;
    }
    snprintf(lpszPath, MAX_PATH, "%s/%s", root ? root : "", folder);
    return 1;
}
