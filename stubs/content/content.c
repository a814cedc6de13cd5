/*
 * Stand-in for the native content.dll that Galtalio.Desktop.Utils.UnManagedRandom calls.
 * Random(info, size) copies this installation's content key into info and returns its length.
 * The key is read from the file that the environment variable CDE_ContentKeyFile names;
 * with no such variable, or no readable, non-empty file, it returns 0. It makes no key itself.
 */
#include <stdio.h>
#include <stdlib.h>

int Random(unsigned char *info, int size)
{
    const char *name = getenv("CDE_ContentKeyFile");
    FILE *file;
    size_t count;

    if (name == NULL || info == NULL || size <= 0)
        return 0;
    file = fopen(name, "rb");
    if (file == NULL)
        return 0;
    count = fread(info, 1, (size_t)size, file);
    fclose(file);
    return (int)count;
}
