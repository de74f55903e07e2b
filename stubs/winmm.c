/* Stand-in for the Windows sound API (winmm.dll), which these machines do not have.
   It holds the one member Form1 calls. No sound is made: it opens the named file and
   prints its path and the flags to stderr, so a run shows what would have been played.
   Built by src/gbpcm.csproj into libwinmm.so beside gbpcm.exe. */
#include <stdio.h>

int PlaySound(const char *name, void *module, int flags)
{
    FILE *f;
    (void)module;
    if (name == NULL || (f = fopen(name, "rb")) == NULL)
        return 0;
    fclose(f);
    fprintf(stderr, "winmm stand-in: PlaySound %s flags 0x%x\n", name, flags);
    return 1;
}
