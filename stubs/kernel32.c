/*
 * Stand-in for the Windows kernel32 library, so the launcher runs under Mono on Linux: built as
 * libkernel32.so and found through LD_LIBRARY_PATH. It is not Windows. Processes are real: a
 * process "handle" from OpenProcess is its pid, and its path is read from /proc/<pid>/exe. The job
 * object is plain (no kill on close, no membership) and no debugger is ever reported.
 */
#include <limits.h>
#include <stdint.h>
#include <stdio.h>
#include <unistd.h>

static int proximo_job = 1;

void *CreateJobObject(void *atributos, const char *nome) { return (void *)(intptr_t)proximo_job++; }
int SetInformationJobObject(void *job, int classe, void *info, int tamanho) { return job != 0; }
int AssignProcessToJobObject(void *job, void *processo) { return job != 0; }
int IsProcessInJob(void *processo, void *job, int *resultado) { *resultado = 0; return 1; }
int CheckRemoteDebuggerPresent(void *processo, int *presente) { *presente = 0; return 1; }
int CloseHandle(void *h) { return 1; }

void *OpenProcess(int acesso, int herdar, int pid)
{
    char p[64];
    snprintf(p, sizeof p, "/proc/%d", pid);
    return pid > 0 && access(p, F_OK) == 0 ? (void *)(intptr_t)pid : 0;
}

/* Writes the path as UTF-16, as Windows' W functions do; *tamanho is the buffer size in
   characters on entry and the path length on return. */
int QueryFullProcessImageNameW(void *processo, int flags, uint16_t *nome, int *tamanho)
{
    char link[64], alvo[PATH_MAX];
    snprintf(link, sizeof link, "/proc/%d/exe", (int)(intptr_t)processo);
    ssize_t n = readlink(link, alvo, sizeof alvo - 1);
    if (n <= 0 || n >= *tamanho) return 0;
    for (ssize_t i = 0; i < n; i++) nome[i] = (unsigned char)alvo[i];
    nome[n] = 0;
    *tamanho = (int)n;
    return 1;
}
