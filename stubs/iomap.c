/* Stand-in for Windows' file name rules, which Mono 6.8 no longer maps (MONO_IOMAP is gone).
   Loaded with LD_PRELOAD: a path that holds a backslash, as the code's "dir\key0802" and
   "isapi\..." do, has its backslashes read as slashes, and each part of it that does not exist as
   written is matched to a directory entry without regard to case, and, as on Windows, such a file
   that this process holds open is not truncated by another open. Other paths are left alone. */
#define _GNU_SOURCE
#include <dirent.h>
#include <errno.h>
#include <dlfcn.h>
#include <fcntl.h>
#include <limits.h>
#include <stdarg.h>
#include <stdio.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <unistd.h>

static const char *map(const char *path, char *buf)
{
    char *p, *slash;
    if (!path || !strchr(path, '\\') || strlen(path) >= PATH_MAX) return path;
    strcpy(buf, path);
    for (p = buf; *p; p++) if (*p == '\\') *p = '/';
    for (p = buf + 1; p; p = slash ? slash + 1 : NULL) {
        DIR *dir;
        struct dirent *e;
        slash = strchr(p, '/');
        if (slash) *slash = 0;
        if (*p && faccessat(AT_FDCWD, buf, F_OK, 0) != 0) {
            char *end = strrchr(buf, '/');
            *end = 0;
            dir = opendir(end == buf ? "/" : (*buf ? buf : "."));
            *end = '/';
            while (dir && (e = readdir(dir)))
                if (strcasecmp(e->d_name, p) == 0) { strcpy(p, e->d_name); break; }
            if (dir) closedir(dir);
        }
        if (slash) *slash = '/';
    }
    return buf;
}

static int heldOpen(const char *path)
{
    struct stat st, held;
    char link[300];
    struct dirent *e;
    DIR *dir;
    int found = 0;
    if (stat(path, &st) != 0 || !(dir = opendir("/proc/self/fd"))) return 0;
    while (!found && (e = readdir(dir))) {
        snprintf(link, sizeof link, "/proc/self/fd/%s", e->d_name);
        found = stat(link, &held) == 0 && held.st_dev == st.st_dev && held.st_ino == st.st_ino;
    }
    closedir(dir);
    return found;
}

#define REAL(name) static __typeof__(&name) real; if (!real) real = dlsym(RTLD_NEXT, #name)

int open(const char *path, int flags, ...)
{
    char buf[PATH_MAX];
    va_list ap;
    int mode;
    REAL(open);
    va_start(ap, flags);
    mode = va_arg(ap, int);
    va_end(ap);
    path = map(path, buf);
    if (path == buf && (flags & O_TRUNC) && heldOpen(path)) { errno = EBUSY; return -1; }
    return real(path, flags, mode);
}

int stat(const char *path, struct stat *st)
{
    char buf[PATH_MAX];
    REAL(stat);
    return real(map(path, buf), st);
}

int lstat(const char *path, struct stat *st)
{
    char buf[PATH_MAX];
    REAL(lstat);
    return real(map(path, buf), st);
}

int access(const char *path, int mode)
{
    char buf[PATH_MAX];
    REAL(access);
    return real(map(path, buf), mode);
}

FILE *fopen(const char *path, const char *mode)
{
    char buf[PATH_MAX];
    REAL(fopen);
    return real(map(path, buf), mode);
}
