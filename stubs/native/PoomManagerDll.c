/* Stand-in for the phone's PoomManagerDll.dll, which keeps for each partnership the list of PIM
   items it has synced. Built as libPoomManagerDll.so beside the assemblies. The lists are files
   in the "poommanager" folder of the phone's Pocket Outlook store (POCKETOUTLOOK_STORE):
   <partnership>.contacts and <partnership>.calendar. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

static int ListPath(char *path, size_t size, const char *partnerId, const char *kind)
{
    const char *root = getenv("POCKETOUTLOOK_STORE");
    if (root == NULL || partnerId == NULL)
        return -1;
    snprintf(path, size, "%s/poommanager", root);
    mkdir(path, 0755);
    if (kind != NULL)
        snprintf(path, size, "%s/poommanager/%s.%s", root, partnerId, kind);
    return 0;
}

int GetPoomItems(int isContact, const char *partnerId, char **allItems)
{
    char path[4096];
    FILE *file;
    long length;
    char *text;
    if (ListPath(path, sizeof path, partnerId, isContact ? "contacts" : "calendar") != 0)
        return -1;
    file = fopen(path, "rb");
    if (file == NULL) {
        text = malloc(1);
        text[0] = '\0';
        *allItems = text;
        return 0;
    }
    fseek(file, 0, SEEK_END);
    length = ftell(file);
    fseek(file, 0, SEEK_SET);
    text = malloc(length + 1);
    length = (long)fread(text, 1, length, file);
    text[length] = '\0';
    fclose(file);
    *allItems = text;
    return 0;
}

int SetPoomItems(int isContact, const char *partnerId, const char *allItems)
{
    char path[4096];
    FILE *file;
    if (ListPath(path, sizeof path, partnerId, isContact ? "contacts" : "calendar") != 0)
        return -1;
    file = fopen(path, "wb");
    if (file == NULL)
        return -1;
    fputs(allItems ? allItems : "", file);
    fclose(file);
    return 0;
}

int DeletePoomDB(const char *partnerId)
{
    char path[4096];
    if (ListPath(path, sizeof path, partnerId, "contacts") != 0)
        return -1;
    remove(path);
    ListPath(path, sizeof path, partnerId, "calendar");
    remove(path);
    return 0;
}
