/* Stand-in for the phone's PoomManagerDll.dll, which keeps for each partnership the list of PIM
   items it has synced and tracks the phone's changes to them. Built as libPoomManagerDll.so beside
   the assemblies. The lists are files in the "poommanager" folder of the phone's Pocket Outlook
   store (POCKETOUTLOOK_STORE): <partnership>.contacts and <partnership>.calendar, a line an item:
   POOM id, Google self link, Google update time, action, and the time the item's file had when
   the sync recorded it.
   GetPoomItems gives the items since the last sync as "id\tself link\tupdate time\taction" lines,
   actions as googlepimsync numbers them: 0 created on the phone (not in the list yet), 1 deleted
   (its file is gone), 2 changed (its file is newer than the recorded one), else the recorded
   action. SetPoomItems records what a sync did: each item is then in step (3), and one that the
   sync deleted (1), or whose file is gone (deleted on the phone, or by the sync), leaves the list. */
#include <dirent.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

#define CREATED 0
#define DELETED 1
#define CHANGED 2
#define UNCHANGED 3

typedef struct {
    char id[32];
    char *selfUri;
    char *updated;
    int action;
    char fileTime[48];
} Record;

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

static const char *ItemFolder(int isContact)
{
    static char folder[4096];
    snprintf(folder, sizeof folder, "%s/%s", getenv("POCKETOUTLOOK_STORE"), isContact ? "contacts" : "appointments");
    return folder;
}

/* The modification time of the item's file, or "" when it is gone. */
static void FileTime(int isContact, const char *id, char *time, size_t size)
{
    char path[4200];
    struct stat info;
    snprintf(path, sizeof path, "%s/%s.item", ItemFolder(isContact), id);
    if (stat(path, &info) != 0)
        time[0] = '\0';
    else
        snprintf(time, size, "%lld.%09ld", (long long)info.st_mtim.tv_sec, info.st_mtim.tv_nsec);
}

static char *Field(char **line)
{
    char *start = *line, *tab = strchr(start, '\t');
    if (tab != NULL) {
        *tab = '\0';
        *line = tab + 1;
    } else {
        *line = start + strlen(start);
    }
    return start;
}

/* Splits lines of tab-separated fields into records; the text is cut in place. */
static Record *Parse(char *text, int *count)
{
    Record *records = NULL;
    char *line = text;
    *count = 0;
    while (line != NULL && *line) {
        char *next = strchr(line, '\n');
        if (next != NULL)
            *next++ = '\0';
        if (*line) {
            Record *r;
            records = realloc(records, (*count + 1) * sizeof(Record));
            r = &records[(*count)++];
            snprintf(r->id, sizeof r->id, "%s", Field(&line));
            r->selfUri = Field(&line);
            r->updated = Field(&line);
            r->action = atoi(Field(&line));
            snprintf(r->fileTime, sizeof r->fileTime, "%s", Field(&line));
        }
        line = next;
    }
    return records;
}

static char *ReadAll(const char *path)
{
    FILE *file = fopen(path, "rb");
    long length = 0;
    char *text;
    if (file != NULL) {
        fseek(file, 0, SEEK_END);
        length = ftell(file);
        fseek(file, 0, SEEK_SET);
    }
    text = malloc(length + 1);
    if (file != NULL) {
        length = (long)fread(text, 1, length, file);
        fclose(file);
    }
    text[length] = '\0';
    return text;
}

static int Find(Record *records, int count, const char *id)
{
    for (int i = 0; i < count; i++)
        if (strcmp(records[i].id, id) == 0)
            return i;
    return -1;
}

int GetPoomItems(int isContact, const char *partnerId, char **allItems)
{
    char path[4096], time[48];
    char *text, *out;
    size_t size = 1, used = 0;
    int count;
    Record *records;
    DIR *folder;
    struct dirent *entry;
    if (ListPath(path, sizeof path, partnerId, isContact ? "contacts" : "calendar") != 0)
        return -1;
    text = ReadAll(path);
    records = Parse(text, &count);
    for (int i = 0; i < count; i++)
        size += strlen(records[i].selfUri) + strlen(records[i].updated) + 64;
    folder = opendir(ItemFolder(isContact));
    while (folder != NULL && (entry = readdir(folder)) != NULL)
        size += strlen(entry->d_name) + 8;
    out = malloc(size);
    out[0] = '\0';
    for (int i = 0; i < count; i++) {
        int action = records[i].action;
        FileTime(isContact, records[i].id, time, sizeof time);
        if (time[0] == '\0')
            action = DELETED;
        else if (strcmp(time, records[i].fileTime) != 0)
            action = CHANGED;
        used += sprintf(out + used, "%s\t%s\t%s\t%d\n", records[i].id, records[i].selfUri, records[i].updated, action);
    }
    if (folder != NULL) {
        rewinddir(folder);
        while ((entry = readdir(folder)) != NULL) {
            char id[32];
            char *dot = strstr(entry->d_name, ".item");
            if (dot == NULL || dot[5] != '\0' || dot - entry->d_name >= (long)sizeof id)
                continue;
            snprintf(id, (size_t)(dot - entry->d_name) + 1, "%s", entry->d_name);
            if (Find(records, count, id) < 0)
                used += sprintf(out + used, "%s\t\t\t%d\n", id, CREATED);
        }
        closedir(folder);
    }
    free(records);
    free(text);
    *allItems = out;
    return 0;
}

int SetPoomItems(int isContact, const char *partnerId, const char *allItems)
{
    char path[4096];
    char *text, *given;
    int count, givenCount;
    Record *records, *changes;
    FILE *file;
    if (ListPath(path, sizeof path, partnerId, isContact ? "contacts" : "calendar") != 0)
        return -1;
    text = ReadAll(path);
    records = Parse(text, &count);
    given = strdup(allItems ? allItems : "");
    changes = Parse(given, &givenCount);
    file = fopen(path, "wb");
    if (file == NULL)
        return -1;
    for (int i = 0; i < count; i++)
        if (Find(changes, givenCount, records[i].id) < 0)
            fprintf(file, "%s\t%s\t%s\t%d\t%s\n", records[i].id, records[i].selfUri, records[i].updated, records[i].action, records[i].fileTime);
    for (int i = 0; i < givenCount; i++) {
        char time[48];
        FileTime(isContact, changes[i].id, time, sizeof time);
        /* the last record given for an item counts */
        if (changes[i].action == DELETED || time[0] == '\0' || Find(changes + i + 1, givenCount - i - 1, changes[i].id) >= 0)
            continue;
        fprintf(file, "%s\t%s\t%s\t%d\t%s\n", changes[i].id, changes[i].selfUri, changes[i].updated, UNCHANGED, time);
    }
    fclose(file);
    free(records);
    free(changes);
    free(text);
    free(given);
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
