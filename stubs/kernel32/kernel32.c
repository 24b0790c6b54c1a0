/*
 * Stand-in for the kernel32.dll entry points of 001_InsMan that its tests reach under Mono:
 * the ini-file calls behind c_installer.ini, and DeleteFile (used for the Zone.Identifier stream).
 * Built to libkernel32.so beside InsMan.exe in the test output; that InsMan.exe.config maps kernel32.dll to it for Mono.
 */
#include <stdio.h>
#include <string.h>
#include <strings.h>
#include <stdint.h>
#include <unistd.h>

/* Is line the header "[sec]"? */
static int is_sec(const char *line, const char *sec)
{
    size_t n = strlen(sec);
    return line[0] == '[' && strncasecmp(line + 1, sec, n) == 0 && line[n + 1] == ']';
}

/* If line is "key=value", the value (without line end), else NULL. */
static char *key_val(char *line, const char *key)
{
    size_t n = strlen(key);
    if (strncasecmp(line, key, n) != 0 || line[n] != '=') return NULL;
    line[strcspn(line, "\r\n")] = 0;
    return line + n + 1;
}

unsigned GetPrivateProfileString(const char *sec, const char *key, const char *def, char *out, unsigned size, const char *file)
{
    char line[4096], *val;
    const char *res = def ? def : "";
    int in = 0;
    FILE *f = fopen(file, "r");
    while (f && fgets(line, sizeof line, f)) {
        if (line[0] == '[') in = is_sec(line, sec);
        else if (in && (val = key_val(line, key))) { res = val; break; }
    }
    snprintf(out, size, "%s", res);
    if (f) fclose(f);
    return (unsigned)strlen(out);
}

int WritePrivateProfileString(const char *sec, const char *key, const char *val, const char *file)
{
    char line[4096], copy[4096], buf[65536];
    size_t len = 0;
    int in = 0, done = 0;
    FILE *f = fopen(file, "r");
    while (f && fgets(line, sizeof line, f) && len < sizeof buf - sizeof line) {
        if (line[0] == '[') {
            if (in && !done) { len += snprintf(buf + len, sizeof buf - len, "%s=%s\r\n", key, val); done = 1; }
            in = is_sec(line, sec);
        }
        strcpy(copy, line);
        if (in && !done && key_val(copy, key)) { len += snprintf(buf + len, sizeof buf - len, "%s=%s\r\n", key, val); done = 1; continue; }
        len += snprintf(buf + len, sizeof buf - len, "%s", line);
    }
    if (f) fclose(f);
    if (!done) len += snprintf(buf + len, sizeof buf - len, in ? "%s=%s\r\n" : "[%s]\r\n%s=%s\r\n", in ? key : sec, in ? val : key, val);
    if (!(f = fopen(file, "w"))) return 0;
    fwrite(buf, 1, len, f);
    fclose(f);
    return 1;
}

/* DeleteFileW (CharSet.Unicode): the UTF-16 path is turned into UTF-8 first. */
int DeleteFile(const uint16_t *path)
{
    char p[4096];
    size_t n = 0;
    for (; *path && n < sizeof p - 4; path++) {
        uint16_t c = *path;
        if (c < 0x80) p[n++] = (char)c;
        else if (c < 0x800) { p[n++] = (char)(0xC0 | c >> 6); p[n++] = (char)(0x80 | (c & 0x3F)); }
        else { p[n++] = (char)(0xE0 | c >> 12); p[n++] = (char)(0x80 | (c >> 6 & 0x3F)); p[n++] = (char)(0x80 | (c & 0x3F)); }
    }
    p[n] = 0;
    return unlink(p) == 0;
}
