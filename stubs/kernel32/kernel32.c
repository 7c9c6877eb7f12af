/*
 * Stand-in for the two ini-file functions of Windows' kernel32 that LocalService calls, which
 * Linux lacks. Built as libkernel32.so beside the test and example binaries, where .NET finds it
 * for [DllImport("kernel32")]. Sections and keys match without regard to case, values are
 * trimmed, and '\' in a path is taken as the path separator, as on Windows.
 */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define MAX_LINES 4096
#define MAX_LINE 1024

static void to_path(const char *file, char *path, size_t size)
{
    size_t i;
    for (i = 0; file[i] != '\0' && i + 1 < size; i++)
        path[i] = file[i] == '\\' ? '/' : file[i];
    path[i] = '\0';
}

static char *trim(char *s)
{
    char *end;
    while (isspace((unsigned char)*s))
        s++;
    end = s + strlen(s);
    while (end > s && isspace((unsigned char)end[-1]))
        *--end = '\0';
    return s;
}

/* Reads the file's lines; returns their count, or -1 when it cannot be read. */
static int read_lines(const char *file, char lines[][MAX_LINE])
{
    char path[4096];
    FILE *f;
    int n = 0;
    to_path(file, path, sizeof path);
    f = fopen(path, "r");
    if (f == NULL)
        return -1;
    while (n < MAX_LINES && fgets(lines[n], MAX_LINE, f) != NULL) {
        lines[n][strcspn(lines[n], "\r\n")] = '\0';
        n++;
    }
    fclose(f);
    return n;
}

/* Whether the line is the "[name]" header of the section (of any section when section is NULL). */
static int is_section(const char *line, const char *section)
{
    char copy[MAX_LINE];
    char *s, *end;
    strcpy(copy, line);
    s = trim(copy);
    end = strrchr(s, ']');
    if (*s != '[' || end == NULL)
        return 0;
    *end = '\0';
    return section == NULL || strcasecmp(trim(s + 1), section) == 0;
}

/* The line's value when it sets the key, else NULL. */
static char *key_value(const char *line, const char *key, char *copy)
{
    char *eq;
    strcpy(copy, line);
    eq = strchr(copy, '=');
    if (eq == NULL)
        return NULL;
    *eq = '\0';
    return strcasecmp(trim(copy), key) == 0 ? trim(eq + 1) : NULL;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def,
                            char *returned, int size, const char *file)
{
    static char lines[MAX_LINES][MAX_LINE];
    char copy[MAX_LINE];
    const char *value = def == NULL ? "" : def;
    int n = read_lines(file, lines), in_section = 0, i, len;
    for (i = 0; i < n; i++) {
        if (is_section(lines[i], NULL)) {
            in_section = is_section(lines[i], section);
        } else if (in_section && key_value(lines[i], key, copy) != NULL) {
            value = key_value(lines[i], key, copy);
            break;
        }
    }
    if (size <= 0)
        return 0;
    len = (int)strlen(value);
    if (len > size - 1)
        len = size - 1;
    memcpy(returned, value, (size_t)len);
    returned[len] = '\0';
    return len;
}

/*
 * Sets the key in the section, adding either when missing. A NULL value deletes the key, a NULL
 * key the whole section. Returns nonzero on success.
 */
int WritePrivateProfileString(const char *section, const char *key, const char *value, const char *file)
{
    static char lines[MAX_LINES][MAX_LINE];
    char copy[MAX_LINE], path[4096];
    int n = read_lines(file, lines), start = -1, end, i, found = -1;
    FILE *f;
    if (n < 0)
        n = 0;
    for (i = 0; i < n && start < 0; i++)
        if (is_section(lines[i], section))
            start = i;
    for (end = start + 1; start >= 0 && end < n && !is_section(lines[end], NULL); end++)
        if (key != NULL && found < 0 && key_value(lines[end], key, copy) != NULL)
            found = end;
    to_path(file, path, sizeof path);
    f = fopen(path, "w");
    if (f == NULL)
        return 0;
    for (i = 0; i < n; i++) {
        if (start >= 0 && key == NULL && i >= start && i < end)
            continue;
        if (i == found) {
            if (value != NULL)
                fprintf(f, "%s=%s\n", key, value);
            continue;
        }
        fprintf(f, "%s\n", lines[i]);
        if (i == end - 1 && found < 0 && key != NULL && value != NULL)
            fprintf(f, "%s=%s\n", key, value);
    }
    if (start < 0 && key != NULL && value != NULL)
        fprintf(f, "[%s]\n%s=%s\n", section, key, value);
    return fclose(f) == 0;
}
