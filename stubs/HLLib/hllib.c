/* Stand-in for HLLib 1.1.8, written from BSPViewer's calls alone: it reports version 10108 and
 * reads WAD3 files and PAK packages, from a file or from memory, into a directory tree. A GCF
 * package is refused with a message. Layouts the program reads by offset:
 *   package (CPackage, CMappedPackage, CWADFile): 256 bytes; contents pointer at 0, type at 8,
 *     last error (CError, its message inline) at 16.
 *   item (CDirectoryItem, CDirectoryFolder, CDirectoryFile): name pointer at 0, folder byte at 8,
 *     size at 12, data pointer at 16, then (folders) item count at 24, items pointer at 32. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

enum { TYPE_NONE, TYPE_WAD, TYPE_PAK, TYPE_GCF };

typedef struct Item {
    char *name;
    unsigned char folder;
    unsigned int size;
    unsigned char *data;
    unsigned int count;
    struct Item **items;
} Item;

typedef struct Contents {
    unsigned char *bytes;
    unsigned int length;
    Item root;
} Contents;

typedef struct Package {
    Contents *contents;
    int type;
    int pad;
    char error[240];
} Package;

unsigned int GetHLLibVersion(void) { return 10108; }

const char *CError_GetMessage(const char *error) { return error; }

static void set_error(Package *p, const char *message, const char *name)
{
    snprintf(p->error, sizeof p->error, message, name ? name : "");
}

static const char *extension(const char *name)
{
    const char *dot = strrchr(name, '.');
    return dot ? dot + 1 : "";
}

Package *CWADFile_Construct(Package *p)
{
    memset(p, 0, sizeof *p);
    p->type = TYPE_WAD;
    return p;
}

/* Makes a package of the kind its file name's extension names; NULL for an unknown kind. */
Package *CPackage_Create(const char *name)
{
    const char *ext = extension(name);
    int type = !strcasecmp(ext, "wad") ? TYPE_WAD : !strcasecmp(ext, "pak") ? TYPE_PAK
             : !strcasecmp(ext, "gcf") ? TYPE_GCF : TYPE_NONE;
    if (type == TYPE_NONE)
        return NULL;
    Package *p = calloc(1, sizeof *p);
    p->type = type;
    return p;
}

static Item *add_item(Item *folder, const char *name, size_t length, int is_folder)
{
    Item *item = calloc(1, sizeof *item);
    item->name = strndup(name, length);
    item->folder = (unsigned char)is_folder;
    folder->items = realloc(folder->items, (folder->count + 1) * sizeof *folder->items);
    folder->items[folder->count++] = item;
    return item;
}

static Item *find_child(Item *folder, const char *name, size_t length)
{
    for (unsigned int i = 0; i < folder->count; i++)
        if (strlen(folder->items[i]->name) == length && !strncasecmp(folder->items[i]->name, name, length))
            return folder->items[i];
    return NULL;
}

static void free_item(Item *item)
{
    for (unsigned int i = 0; i < item->count; i++) {
        free_item(item->items[i]);
        free(item->items[i]);
    }
    free(item->items);
    free(item->name);
}

static unsigned int u32(const unsigned char *b) { return b[0] | b[1] << 8 | b[2] << 16 | (unsigned int)b[3] << 24; }

/* WAD3: "WAD3", lump count, directory offset; 32-byte entries (offset, disk size, size, type,
 * compression, 2 pad, 16-char name). Every lump is a file in the root. */
static int read_wad(Package *p, Contents *c)
{
    if (c->length < 12 || memcmp(c->bytes, "WAD3", 4)) {
        set_error(p, "Invalid WAD file (no WAD3 header).%s", NULL);
        return 0;
    }
    unsigned int count = u32(c->bytes + 4), dir = u32(c->bytes + 8);
    if (dir > c->length || count > (c->length - dir) / 32) {
        set_error(p, "Invalid WAD file (directory out of range).%s", NULL);
        return 0;
    }
    for (unsigned int i = 0; i < count; i++) {
        const unsigned char *e = c->bytes + dir + i * 32;
        unsigned int offset = u32(e), size = u32(e + 4);
        if (offset > c->length || size > c->length - offset) {
            set_error(p, "Invalid WAD file (lump out of range).%s", NULL);
            return 0;
        }
        Item *item = add_item(&c->root, (const char *)e + 16, strnlen((const char *)e + 16, 16), 0);
        item->size = size;
        item->data = c->bytes + offset;
    }
    return 1;
}

/* PAK: "PACK", directory offset, directory length; 64-byte entries (56-char path, offset, size).
 * Folders are made from the paths' parts. */
static int read_pak(Package *p, Contents *c)
{
    if (c->length < 12 || memcmp(c->bytes, "PACK", 4)) {
        set_error(p, "Invalid PAK file (no PACK header).%s", NULL);
        return 0;
    }
    unsigned int dir = u32(c->bytes + 4), length = u32(c->bytes + 8);
    if (dir > c->length || length > c->length - dir) {
        set_error(p, "Invalid PAK file (directory out of range).%s", NULL);
        return 0;
    }
    for (unsigned int i = 0; i < length / 64; i++) {
        const unsigned char *e = c->bytes + dir + i * 64;
        unsigned int offset = u32(e + 56), size = u32(e + 60);
        if (offset > c->length || size > c->length - offset) {
            set_error(p, "Invalid PAK file (entry out of range).%s", NULL);
            return 0;
        }
        const char *path = (const char *)e;
        size_t total = strnlen(path, 56);
        Item *folder = &c->root;
        for (;;) {
            size_t part = strcspn(path, "/\\");
            if (part >= total) {
                Item *item = add_item(folder, path, total, 0);
                item->size = size;
                item->data = c->bytes + offset;
                break;
            }
            Item *next = find_child(folder, path, part);
            folder = next ? next : add_item(folder, path, part, 1);
            path += part + 1;
            total -= part + 1;
        }
    }
    return 1;
}

static int open_contents(Package *p, unsigned char *bytes, unsigned int length, const char *name)
{
    if (p->type == TYPE_GCF) {
        free(bytes);
        set_error(p, "GCF packages are not supported by this HLLib stand-in (%s).", name);
        return 0;
    }
    Contents *c = calloc(1, sizeof *c);
    c->bytes = bytes;
    c->length = length;
    c->root.folder = 1;
    c->root.name = strdup("root");
    p->contents = c;
    if ((p->type == TYPE_WAD ? read_wad : read_pak)(p, c))
        return 1;
    free_item(&c->root);
    free(c->bytes);
    free(c);
    p->contents = NULL;
    return 0;
}

void CMappedPackage_Close(Package *p)
{
    if (p->contents) {
        free_item(&p->contents->root);
        free(p->contents->bytes);
        free(p->contents);
        p->contents = NULL;
    }
}

int CMappedPackage_Open(Package *p, const char *file)
{
    CMappedPackage_Close(p);
    FILE *f = fopen(file, "rb");
    if (!f) {
        set_error(p, "Error opening file %s.", file);
        return 0;
    }
    fseek(f, 0, SEEK_END);
    long length = ftell(f);
    fseek(f, 0, SEEK_SET);
    unsigned char *bytes = malloc(length > 0 ? length : 1);
    size_t got = fread(bytes, 1, length, f);
    fclose(f);
    return open_contents(p, bytes, (unsigned int)got, file);
}

int CMappedPackage_OpenMemory(Package *p, const void *data, unsigned int size, const char *name)
{
    CMappedPackage_Close(p);
    unsigned char *bytes = malloc(size ? size : 1);
    memcpy(bytes, data, size);
    return open_contents(p, bytes, size, name);
}

int CMappedPackage_IsOpened(Package *p) { return p->contents != NULL; }

void CWADFile_Destruct(Package *p) { CMappedPackage_Close(p); }

const char *CPackage_GetPackageName(Package *p)
{
    return p->type == TYPE_WAD ? "Half-Life Texture Package" : p->type == TYPE_PAK ? "Half-Life Package" : "Half-Life Game Cache File";
}

Item *CPackage_GetRoot(Package *p) { return p->contents ? &p->contents->root : NULL; }

unsigned int CDirectoryFolder_GetItemCount(Item *folder) { return folder->count; }

Item *CDirectoryFolder_GetItem(Item *folder, unsigned int index) { return index < folder->count ? folder->items[index] : NULL; }

const char *CDirectoryItem_GetName(Item *item) { return item->name; }

Package **CPackageUtility_Construct(Package **utility, Package *p)
{
    *utility = p;
    return utility;
}

void CPackageUtility_Destruct(Package **utility) { *utility = NULL; }

/* Finds an item by its path below the root, parts split on '/' or '\', matched without case. */
Item *CPackageUtility_GetItem(Package **utility, const char *path)
{
    Item *item = CPackage_GetRoot(*utility);
    while (item && *path) {
        size_t part = strcspn(path, "/\\");
        if (part)
            item = item->folder ? find_child(item, path, part) : NULL;
        path += part + (path[part] != 0);
    }
    return item;
}

/* A miptex lump: 16-char name, width, height, four mip offsets, the mips, then a 2-byte colour
 * count and the 256-colour palette. */
static const unsigned char *miptex(Package *p, Item *file, unsigned int mip, unsigned int *width, unsigned int *height)
{
    if (!p->contents || file->folder || file->size < 40 || mip > 3) {
        set_error(p, "Invalid texture lump.%s", NULL);
        return NULL;
    }
    const unsigned char *lump = file->data;
    unsigned int w = u32(lump + 16), h = u32(lump + 20), offset = u32(lump + 24 + mip * 4);
    unsigned long long last = (unsigned long long)u32(lump + 36) + (w >> 3) * (h >> 3);
    if (w == 0 || h == 0 || w > 4096 || h > 4096 || last + 2 + 768 > file->size) {
        set_error(p, "Invalid texture lump.%s", NULL);
        return NULL;
    }
    *width = w >> mip;
    *height = h >> mip;
    return lump + offset;
}

int CWADFile_GetImageSize(Package *p, Item *file, unsigned int mip, unsigned int *width, unsigned int *height)
{
    return miptex(p, file, mip, width, height) != NULL;
}

int CWADFile_GetImageData(Package *p, Item *file, unsigned int mip, unsigned int *width, unsigned int *height,
                          unsigned char *palette, unsigned char *pixels)
{
    const unsigned char *data = miptex(p, file, mip, width, height);
    if (!data)
        return 0;
    const unsigned char *lump = file->data;
    unsigned int w = u32(lump + 16), h = u32(lump + 20);
    memcpy(pixels, data, (size_t)*width * *height);
    memcpy(palette, lump + u32(lump + 36) + (w >> 3) * (h >> 3) + 2, 768);
    return 1;
}
