/*
 * Stand-in for the few Windows calls (kernel32) that the suite's programs make, so that they run
 * under Mono on Linux: INI files (GetPrivateProfileString, WritePrivateProfileString) and the
 * Windows folder (GetWindowsDirectory), taken from the WINDIR environment variable.
 * Mono maps "kernel32.dll" to this library through <dllmap> in the program's .config.
 */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define MAX_LINE 4096

static char *trim(char *s)
{
    char *end;
    while (isspace((unsigned char)*s)) s++;
    end = s + strlen(s);
    while (end > s && isspace((unsigned char)end[-1])) *--end = '\0';
    return s;
}

/* Reads the whole file into memory; an absent file reads as empty. */
static char *read_file(const char *path)
{
    FILE *f = fopen(path, "rb");
    char *buf;
    long len;
    if (!f) return calloc(1, 1);
    fseek(f, 0, SEEK_END);
    len = ftell(f);
    fseek(f, 0, SEEK_SET);
    buf = malloc(len + 1);
    len = (long)fread(buf, 1, len, f);
    buf[len] = '\0';
    fclose(f);
    return buf;
}

/* "[section]" line: returns 1 and the section name in name. */
static int is_section(char *line, char *name, size_t size)
{
    char *s = trim(line), *close;
    if (*s != '[' || !(close = strchr(s, ']'))) return 0;
    *close = '\0';
    snprintf(name, size, "%s", trim(s + 1));
    return 1;
}

/* "key=value" line: returns 1 when the key is key, with the value in value. */
static int is_key(const char *line, const char *key, char *value, size_t size)
{
    char copy[MAX_LINE], *eq;
    snprintf(copy, sizeof copy, "%s", line);
    if (!(eq = strchr(copy, '='))) return 0;
    *eq = '\0';
    if (strcasecmp(trim(copy), key) != 0) return 0;
    if (value) snprintf(value, size, "%s", trim(eq + 1));
    return 1;
}

static unsigned int copy_out(const char *text, char *out, unsigned int size)
{
    size_t len = strlen(text);
    if (size == 0) return 0;
    if (len > size - 1) len = size - 1;
    memcpy(out, text, len);
    out[len] = '\0';
    return (unsigned int)len;
}

unsigned int GetPrivateProfileString(const char *section, const char *key, const char *def,
                                     char *out, unsigned int size, const char *file)
{
    char *text = read_file(file), *line, *save = NULL;
    char current[MAX_LINE] = "", value[MAX_LINE], work[MAX_LINE];
    int in_section = 0;
    unsigned int n;
    for (line = strtok_r(text, "\r\n", &save); line; line = strtok_r(NULL, "\r\n", &save)) {
        snprintf(work, sizeof work, "%s", line);
        if (is_section(work, current, sizeof current)) {
            in_section = strcasecmp(current, section) == 0;
            continue;
        }
        if (in_section && is_key(line, key, value, sizeof value)) {
            free(text);
            return copy_out(value, out, size);
        }
    }
    free(text);
    n = copy_out(def ? def : "", out, size);
    return n;
}

int WritePrivateProfileString(const char *section, const char *key, const char *value, const char *file)
{
    char *text = read_file(file), *line, *save = NULL;
    char current[MAX_LINE], work[MAX_LINE];
    int in_section = 0, found_section = 0, written = 0;
    FILE *f = fopen(file, "w");
    if (!f) {
        free(text);
        return 0;
    }
    for (line = strtok_r(text, "\r\n", &save); line; line = strtok_r(NULL, "\r\n", &save)) {
        snprintf(work, sizeof work, "%s", line);
        if (is_section(work, current, sizeof current)) {
            if (in_section && !written) {
                fprintf(f, "%s=%s\n", key, value);
                written = 1;
            }
            in_section = strcasecmp(current, section) == 0;
            found_section |= in_section;
        } else if (in_section && is_key(line, key, NULL, 0)) {
            if (!written) fprintf(f, "%s=%s\n", key, value);
            written = 1;
            continue;
        }
        fprintf(f, "%s\n", line);
    }
    if (!written) {
        if (!found_section) fprintf(f, "[%s]\n", section);
        fprintf(f, "%s=%s\n", key, value);
    }
    free(text);
    return fclose(f) == 0;
}

unsigned int GetWindowsDirectory(char *out, unsigned int size)
{
    const char *dir = getenv("WINDIR");
    return copy_out(dir ? dir : "", out, size);
}
