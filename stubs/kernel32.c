/* Stand-in for kernel32.dll's LoadLibrary, which Mono maps to the process itself: it loads a
   library with dlopen and keeps it loaded. Preloaded into mono with LD_PRELOAD. */
#include <dlfcn.h>

void *LoadLibrary(const char *fileName)
{
    return dlopen(fileName, RTLD_NOW | RTLD_GLOBAL);
}
