/* Stand-in for two Windows system libraries these machines lack, built as one small shared
 * library and found by Mono beside the assembly (see README, "Stand-ins"):
 *   winmm.dll    mciSendStringA: the CD tray has no device here, so each MCI command is written
 *                to standard error and the call reports success (0).
 *   KERNEL32.DLL RtlZeroMemory: zeroes the bytes, as Windows does. */
#include <stdio.h>
#include <string.h>

int mciSendStringA(const char *command, char *returnString, int returnLength, void *callback)
{
    fprintf(stderr, "mciSendString: %s\n", command ? command : "");
    fflush(stderr);
    if (returnString != NULL && returnLength > 0)
        returnString[0] = '\0';
    return 0;
}

int RtlZeroMemory(void *destination, int length)
{
    if (destination != NULL && length > 0)
        memset(destination, 0, (size_t)length);
    return 1;
}
