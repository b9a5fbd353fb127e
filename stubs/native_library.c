/*
 * Stand-in for the game's native library (riftbreaker_dll_win_release.dll) and, built with
 * -DNTDLL, for the RtlGetVersion call of Windows' ntdll.dll, so that the launcher's hardware
 * settings run off Windows. It queries no device: it describes the machine written in the text
 * file that the environment variable LAUNCHER_MACHINE names, read again by each
 * CreateVideoAdapterContext. One item a line, its fields separated by ';':
 *   app;<app name>
 *   windows;<major>;<minor>;<build>
 *   adapter;<dx11|dx12>;<name>;<encoded name>;<primary 0|1>;<ray tracing 0|1>;<xess 0|1>
 *   display;<name>;<monitor name>;<primary 0|1>;<default width>;<default height>
 *   mode;<width>;<height>
 * A display belongs to the adapter above it and a mode to the display above it. No file: no
 * adapters. Strings live until DestroyVideoAdapterContext; bool results are 4-byte ints.
 */
#define _DEFAULT_SOURCE
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define MAX_ADAPTERS 8
#define MAX_DISPLAYS 8
#define MAX_MODES 64
#define MAX_NAME 128

typedef struct { int width, height; } Mode;
typedef struct { char name[MAX_NAME], monitor[MAX_NAME]; int primary; Mode default_mode; Mode modes[MAX_MODES]; int modes_count; } Display;
typedef struct { char name[MAX_NAME], encoded[MAX_NAME]; int index, primary, raytracing, xess; Display displays[MAX_DISPLAYS]; int displays_count; } Adapter;
typedef struct { Adapter adapters[MAX_ADAPTERS]; int count; } AdapterList;
typedef struct { char app_name[MAX_NAME]; int major, minor, build; AdapterList lists[2]; } Machine;

static const char *RENDER_SYSTEMS[] = { "dx11", "dx12" };

static int render_system_index(const char *name)
{
    for (int i = 0; i < 2; i++)
        if (strcmp(name, RENDER_SYSTEMS[i]) == 0)
            return i;
    return -1;
}

static Machine *read_machine(void)
{
    Machine *machine = calloc(1, sizeof *machine);
    const char *path = getenv("LAUNCHER_MACHINE");
    FILE *file = path ? fopen(path, "r") : NULL;
    if (!file)
        return machine;
    Adapter *adapter = NULL;
    Display *display = NULL;
    char line[1024];
    while (fgets(line, sizeof line, file))
    {
        line[strcspn(line, "\r\n")] = 0;
        char *f[7] = { 0 }, *rest = line;
        int n = 0;
        while (n < 7 && (f[n] = strsep(&rest, ";")) != NULL)
            n++;
        if (strcmp(f[0], "app") == 0 && n >= 2)
            snprintf(machine->app_name, MAX_NAME, "%s", f[1]);
        else if (strcmp(f[0], "windows") == 0 && n >= 4)
        {
            machine->major = atoi(f[1]);
            machine->minor = atoi(f[2]);
            machine->build = atoi(f[3]);
        }
        else if (strcmp(f[0], "adapter") == 0 && n >= 7)
        {
            int system = render_system_index(f[1]);
            if (system < 0 || machine->lists[system].count == MAX_ADAPTERS)
                continue;
            AdapterList *list = &machine->lists[system];
            adapter = &list->adapters[list->count];
            adapter->index = list->count++;
            snprintf(adapter->name, MAX_NAME, "%s", f[2]);
            snprintf(adapter->encoded, MAX_NAME, "%s", f[3]);
            adapter->primary = atoi(f[4]);
            adapter->raytracing = atoi(f[5]);
            adapter->xess = atoi(f[6]);
            display = NULL;
        }
        else if (strcmp(f[0], "display") == 0 && n >= 6 && adapter && adapter->displays_count < MAX_DISPLAYS)
        {
            display = &adapter->displays[adapter->displays_count++];
            snprintf(display->name, MAX_NAME, "%s", f[1]);
            snprintf(display->monitor, MAX_NAME, "%s", f[2]);
            display->primary = atoi(f[3]);
            display->default_mode.width = atoi(f[4]);
            display->default_mode.height = atoi(f[5]);
        }
        else if (strcmp(f[0], "mode") == 0 && n >= 3 && display && display->modes_count < MAX_MODES)
        {
            Mode *mode = &display->modes[display->modes_count++];
            mode->width = atoi(f[1]);
            mode->height = atoi(f[2]);
        }
    }
    fclose(file);
    return machine;
}

#ifdef NTDLL

/* The start of RTL_OSVERSIONINFOEXW. */
typedef struct { int size, major, minor, build; } VersionInfo;

int64_t RtlGetVersion(VersionInfo *info)
{
    Machine *machine = read_machine();
    info->major = machine->major;
    info->minor = machine->minor;
    info->build = machine->build;
    free(machine);
    return 0;
}

#else

int InitializeCRT(void) { return 1; }

const char *GetAppName(void)
{
    static char name[MAX_NAME];
    Machine *machine = read_machine();
    memcpy(name, machine->app_name, MAX_NAME);
    free(machine);
    return name;
}

Machine *CreateVideoAdapterContext(void) { return read_machine(); }
void DestroyVideoAdapterContext(Machine *machine) { free(machine); }

AdapterList *GetVideoAdaptersForRenderSystem(Machine *machine, const char *renderSystem)
{
    int system = render_system_index(renderSystem);
    return system < 0 ? NULL : &machine->lists[system];
}

int GetVideoAdaptersCount(AdapterList *list) { return list->count; }
Adapter *GetVideoAdapter(AdapterList *list, int index) { return &list->adapters[index]; }

const char *GetVideoAdapterName(Adapter *adapter) { return adapter->name; }
const char *GetVideoAdapterEncodedName(Adapter *adapter) { return adapter->encoded; }
int GetVideoAdapterIndex(Adapter *adapter) { return adapter->index; }
int GetVideoAdapterRaytracingFlag(Adapter *adapter) { return adapter->raytracing; }
int GetVideoAdapterXessFlag(Adapter *adapter) { return adapter->xess; }
int GetVideoAdapterPrimaryFlag(Adapter *adapter) { return adapter->primary; }
int GetVideoAdapterDisplaysCount(Adapter *adapter) { return adapter->displays_count; }
Display *GetVideoAdapterDisplay(Adapter *adapter, int index) { return &adapter->displays[index]; }

const char *GetVideoDisplayName(Display *display) { return display->name; }
const char *GetVideoMonitorName(Display *display) { return display->monitor; }
int GetVideoDisplayPrimaryFlag(Display *display) { return display->primary; }
Mode *GetVideoDisplayDefaultMode(Display *display) { return &display->default_mode; }
int GetVideoDisplayModesCount(Display *display) { return display->modes_count; }
Mode *GetVideoDisplayMode(Display *display, int index) { return &display->modes[index]; }

int GetVideoModeWidth(Mode *mode) { return mode->width; }
int GetVideoModeHeight(Mode *mode) { return mode->height; }

#endif
