/* Stand-in of the host executable's file-date export, for Mono on Linux: CMPTEditor.dll.config maps
   kernel32.dll here, LoadLibrary takes a reference to the running program, GetProcAddress finds
   VFSAPI_VFS_GetFileAttributesByName and FreeLibrary releases the reference. */
#include <dlfcn.h>
#include <stdint.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>

typedef struct { double Modified; } TVFS_FileAttributes;

/* Fills Modified with the file's local modification time as days since 1899-12-30. The name
   arrives as UTF-16 and is turned into UTF-8 for stat. */
void VFSAPI_VFS_GetFileAttributesByName(const uint16_t *name, TVFS_FileAttributes *attributes)
{
    char path[4096];
    size_t n = 0;
    for (; *name && n < sizeof path - 4; name++) {
        uint32_t c = *name;
        if (c >= 0xD800 && c < 0xDC00 && name[1] >= 0xDC00 && name[1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*++name - 0xDC00);
        if (c < 0x80) path[n++] = (char)c;
        else if (c < 0x800) { path[n++] = (char)(0xC0 | c >> 6); path[n++] = (char)(0x80 | (c & 0x3F)); }
        else if (c < 0x10000) { path[n++] = (char)(0xE0 | c >> 12); path[n++] = (char)(0x80 | (c >> 6 & 0x3F)); path[n++] = (char)(0x80 | (c & 0x3F)); }
        else { path[n++] = (char)(0xF0 | c >> 18); path[n++] = (char)(0x80 | (c >> 12 & 0x3F)); path[n++] = (char)(0x80 | (c >> 6 & 0x3F)); path[n++] = (char)(0x80 | (c & 0x3F)); }
    }
    path[n] = 0;

    struct stat st;
    if (stat(path, &st) != 0) return;
    struct tm local;
    localtime_r(&st.st_mtime, &local);
    double seconds = (double)st.st_mtime + local.tm_gmtoff + st.st_mtim.tv_nsec / 1e9;
    attributes->Modified = seconds / 86400.0 + 25569.0;
}

void *GetProcAddress(void *module, const char *name)
{
    (void)module;
    return strcmp(name, "VFSAPI_VFS_GetFileAttributesByName") == 0 ? (void *)VFSAPI_VFS_GetFileAttributesByName : 0;
}

void *LoadLibrary(const char *name)
{
    (void)name;
    return dlopen(0, RTLD_LAZY);
}

int FreeLibrary(void *module)
{
    return module != 0 && dlclose(module) == 0;
}
