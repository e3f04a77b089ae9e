/*
 * Stand-in for the Windows DLL functions the service calls through P/Invoke, for Mono on
 * Linux, where Kernel32, Netapi32 and advapi32 do not exist. Mono's <dllmap> entries in the
 * *.config files beside the assemblies point those DLLs here. It answers as a machine that
 * finished first-run setup (OOBE) and is not joined to a cloud directory; a service start-type
 * change is printed; symbolic links are made with symlink(). It also defines uname() for
 * LD_PRELOAD, so that Mono reports the Windows release in WINDOWS_RELEASE (default 10.0.19045)
 * as the OS version.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/utsname.h>
#include <unistd.h>

typedef void (*oobe_callback)(void *context);

/* Kernel32: setup has completed. */
int OOBEComplete(int *complete)
{
    *complete = 1;
    return 1;
}

/* Kernel32: nothing to wait for once setup has completed, so no wait is registered. */
int RegisterWaitUntilOOBECompleted(oobe_callback callback, void *context, void **wait_handle)
{
    (void)callback;
    (void)context;
    *wait_handle = NULL;
    return 0;
}

void UnregisterWaitUntilOOBECompleted(void *wait_handle)
{
    (void)wait_handle;
}

/* Kernel32: a symbolic link at link_name to target; Linux links need no file/directory flag. */
int CreateSymbolicLink(const char *link_name, const char *target, int flags)
{
    (void)flags;
    return symlink(target, link_name) == 0;
}

/* Netapi32: a device that is not joined gets S_OK and no join information. */
int NetGetAadJoinInformation(const void *tenant_id, void **join_info)
{
    (void)tenant_id;
    *join_info = NULL;
    return 0;
}

void NetFreeAadJoinInformation(void *join_info)
{
    (void)join_info;
}

/* advapi32: the service control manager and the service, as plain handles. */
intptr_t OpenSCManager(const char *machine_name, const char *database_name, int access)
{
    (void)machine_name;
    (void)database_name;
    (void)access;
    return 1;
}

intptr_t OpenService(intptr_t manager, const char *service_name, int access)
{
    (void)manager;
    (void)access;
    printf("advapi32: OpenService %s\n", service_name);
    fflush(stdout);
    return 2;
}

int ChangeServiceConfig(intptr_t service, int service_type, int start_type, int error_control,
                        const char *binary_path, const char *load_order_group, void *tag_id,
                        const char *dependencies, const char *start_name, const char *password,
                        const char *display_name)
{
    static const char *start_types[] = { "Boot", "System", "Automatic", "Manual", "Disabled" };
    (void)service;
    (void)service_type;
    (void)error_control;
    (void)binary_path;
    (void)load_order_group;
    (void)tag_id;
    (void)dependencies;
    (void)start_name;
    (void)password;
    (void)display_name;
    printf("advapi32: ChangeServiceConfig start type %d (%s)\n", start_type,
           start_type >= 0 && start_type <= 4 ? start_types[start_type] : "unchanged");
    fflush(stdout);
    return 1;
}

int CloseServiceHandle(intptr_t handle)
{
    (void)handle;
    return 1;
}

/* The system's uname with the Windows release in place of the kernel's. */
int uname(struct utsname *name)
{
    int (*system_uname)(struct utsname *) = (int (*)(struct utsname *))dlsym(RTLD_NEXT, "uname");
    const char *release = getenv("WINDOWS_RELEASE");
    int result = system_uname(name);
    if (result == 0)
    {
        snprintf(name->release, sizeof name->release, "%s", release && *release ? release : "10.0.19045");
    }

    return result;
}
