/*
 * Stand-in for the Windows command interpreter cmd.exe, as the update helper (OOPE, 007) starts it: "CMD.exe /C <script>"
 * for its update script, and through CreateProcess (stubs/Win32) for the script with which it deletes itself. It runs the
 * lines such scripts hold: labels, "goto <label>", "if exist <path> <command>", "del <path>", and any other line as a
 * program with its arguments ("<file>" <arguments>), waited for. After /C a batch file (.cmd, .bat) is run line by line,
 * anything else as one line. Built as bin/system32/CMD.exe and found, as on Windows, under %systemroot%.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/wait.h>
#include <unistd.h>

#define MAX_LINES 1024
#define MAX_LENGTH 4096

static char *lines[MAX_LINES];
static int count;

/* The next word of a line, "quoted" or bare; NULL at its end. */
static char *token(char **line)
{
    char *p = *line, *start;
    while (*p == ' ' || *p == '\t')
        p++;
    if (!*p)
        return NULL;
    if (*p == '"')
        for (start = ++p; *p && *p != '"'; p++)
            ;
    else
        for (start = p; *p && *p != ' ' && *p != '\t'; p++)
            ;
    if (*p)
        *p++ = 0;
    *line = p;
    return start;
}

/* The index of the line after ":<label>"; the end of the script when there is none. */
static int label(const char *name)
{
    for (int i = 0; i < count; i++)
        if (lines[i][0] == ':' && strcasecmp(lines[i] + 1, name) == 0)
            return i + 1;
    return count;
}

/* Runs a line (its words are cut in place) and returns the index of the line to run next. */
static int run(char *line, int next, int *status)
{
    char *rest = line, *word = token(&rest), *argv[64];
    if (!word || word[0] == ':')
        return next;
    if (strcasecmp(word, "goto") == 0)
        return (word = token(&rest)) ? label(word) : next;
    if (strcasecmp(word, "if") == 0)
    {
        char *test = token(&rest), *path = token(&rest);
        if (test && path && strcasecmp(test, "exist") == 0 && access(path, F_OK) == 0)
            return run(rest, next, status);
        return next;
    }
    if (strcasecmp(word, "del") == 0)
    {
        while ((word = token(&rest)))
            unlink(word);
        return next;
    }
    int argc = 0;
    for (argv[argc++] = word; argc < 63 && (argv[argc] = token(&rest)); argc++)
        ;
    argv[argc] = NULL;
    pid_t pid = fork();
    if (pid == 0)
    {
        execvp(word, argv);
        _exit(127);
    }
    if (pid < 0 || waitpid(pid, status, 0) < 0)
        *status = 1 << 8;
    return next;
}

int main(int argc, char **argv)
{
    char buffer[MAX_LENGTH];
    int status = 0;
    if (argc < 3 || strcasecmp(argv[1], "/C") != 0)
        return 1;
    size_t length = strlen(argv[2]);
    if (length < 4 || (strcasecmp(argv[2] + length - 4, ".cmd") != 0 && strcasecmp(argv[2] + length - 4, ".bat") != 0))
    {
        snprintf(buffer, sizeof buffer, "%s", argv[2]);
        run(buffer, 0, &status);
        return WEXITSTATUS(status);
    }
    FILE *script = fopen(argv[2], "r");
    if (!script)
        return 1;
    while (count < MAX_LINES && fgets(buffer, sizeof buffer, script))
    {
        buffer[strcspn(buffer, "\r\n")] = 0;
        lines[count++] = strdup(buffer);
    }
    fclose(script);
    for (int next = 0; next < count;)
    {
        snprintf(buffer, sizeof buffer, "%s", lines[next]);
        next = run(buffer, next + 1, &status);
    }
    return WEXITSTATUS(status);
}
