/* Stand-in for the INI functions of Windows' kernel32.dll (GetPrivateProfileString,
   WritePrivateProfileString), reading and writing real INI files. Section and key names match
   without case; backslashes in the path are taken as folder separators. */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

static char *trim(char *s)
{
    char *e;
    while (isspace((unsigned char)*s)) s++;
    e = s + strlen(s);
    while (e > s && isspace((unsigned char)e[-1])) *--e = 0;
    return s;
}

static FILE *open_ini(const char *path, const char *mode)
{
    char p[4096], *c;
    snprintf(p, sizeof p, "%s", path);
    for (c = p; *c; c++) if (*c == '\\') *c = '/';
    return fopen(p, mode);
}

/* If line is "[name]" returns 1 and sets *name; else 0. */
static int section_of(char *line, char **name)
{
    char *s = trim(line), *e = strchr(s, ']');
    if (*s != '[' || !e) return 0;
    *e = 0;
    *name = trim(s + 1);
    return 1;
}

/* If line is "key=value" for the given key returns the value, else NULL. */
static char *value_of(char *line, const char *key)
{
    char *eq = strchr(line, '=');
    if (!eq) return NULL;
    *eq = 0;
    if (strcasecmp(trim(line), key)) { *eq = '='; return NULL; }
    return trim(eq + 1);
}

unsigned int GetPrivateProfileString(const char *section, const char *key, const char *def,
                                     char *buf, unsigned int size, const char *path)
{
    char line[4096], *name, *v, *found = NULL, val[4096];
    int in = 0;
    size_t n;
    FILE *f = open_ini(path, "r");
    if (f) {
        while (!found && fgets(line, sizeof line, f)) {
            if (section_of(line, &name)) in = !strcasecmp(name, section);
            else if (in && (v = value_of(line, key))) found = strcpy(val, v);
        }
        fclose(f);
    }
    if (found) {
        n = strlen(found);
        if (n >= 2 && (found[0] == '"' || found[0] == '\'') && found[n - 1] == found[0]) {
            found[n - 1] = 0;
            found++;
        }
    } else {
        snprintf(val, sizeof val, "%s", def ? def : "");
        found = trim(val);
    }
    if (size == 0) return 0;
    n = strlen(found);
    if (n > size - 1) n = size - 1;
    memcpy(buf, found, n);
    buf[n] = 0;
    return (unsigned int)n;
}

int WritePrivateProfileString(const char *section, const char *key, const char *val, const char *path)
{
    char line[4096], copy[4096], *name, *out = NULL;
    size_t len = 0;
    int in = 0, done = 0;
    FILE *f = open_ini(path, "r"), *o = open_memstream(&out, &len);
    if (f) {
        while (fgets(line, sizeof line, f)) {
            strcpy(copy, line);
            if (section_of(copy, &name)) {
                if (in && !done) { fprintf(o, "%s=%s\n", key, val); done = 1; }
                in = !strcasecmp(name, section);
            } else if (in && !done && value_of(copy, key)) {
                fprintf(o, "%s=%s\n", key, val);
                done = 1;
                continue;
            }
            fputs(line, o);
            if (!strchr(line, '\n')) fputc('\n', o);
        }
        fclose(f);
    }
    if (!done && !in) fprintf(o, "[%s]\n", section);
    if (!done) fprintf(o, "%s=%s\n", key, val);
    fclose(o);
    f = open_ini(path, "w");
    done = f && fwrite(out, 1, len, f) == len;
    if (f) fclose(f);
    free(out);
    return done;
}
