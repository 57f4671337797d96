/*
 * Stand-in for the CNC kernel OCAPI.dll (Linux shared object libocapi.so).
 * OCAPIServer.exe.config maps OCAPI.dll and its ordinals onto these names:
 *   #402 OCAPILocalInit, #39 NcAdvise, #40 NcUnadvise, #91 KrnlAPI.
 * The kernel itself is not rebuilt: advised listeners are kept in a table and
 * OCAPIRaiseEvent (called by tests and tries) hands a CNC event to each of them.
 * For tries of a started server, the setting CNC_EVENT_FIFO names a named pipe:
 * each line "nEventID nParam" written to it is raised as a CNC event.
 */
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

typedef void (*RawCncEventHandler)(void *lpParam, int nEventID, int nParam);

#define MAX_LISTENER 64

static struct { RawCncEventHandler pfn; void *lpParam; } g_Listener[MAX_LISTENER];
static pthread_mutex_t g_Lock = PTHREAD_MUTEX_INITIALIZER;
int OCAPIRaiseEvent(int nEventID, int nParam);

static void *EventFifoRoutine(void *szPath)
{
    int nEventID, nParam;
    FILE *fp;
    while ((fp = fopen((const char *)szPath, "r")) != NULL) {
        while (fscanf(fp, "%d %d", &nEventID, &nParam) == 2)
            OCAPIRaiseEvent(nEventID, nParam);
        fclose(fp);
    }
    return NULL;
}

/* local init for config.ini: the stand-in has no config to load; it opens CNC_EVENT_FIFO if set */
void OCAPILocalInit(void)
{
    const char *szPath = getenv("CNC_EVENT_FIFO");
    pthread_t thread;
    if (szPath == NULL || *szPath == '\0')
        return;
    mkfifo(szPath, 0600);
    if (pthread_create(&thread, NULL, EventFifoRoutine, (void *)szPath) == 0)
        pthread_detach(thread);
}

/* registers a CNC event listener; the cookie is its slot + 1 */
int NcAdvise(RawCncEventHandler lpfnListener, void *objLink, int *lpdwCookie)
{
    int i;
    pthread_mutex_lock(&g_Lock);
    for (i = 0; i < MAX_LISTENER; i++) {
        if (g_Listener[i].pfn == NULL) {
            g_Listener[i].pfn = lpfnListener;
            g_Listener[i].lpParam = objLink;
            *lpdwCookie = i + 1;
            pthread_mutex_unlock(&g_Lock);
            return 0;
        }
    }
    pthread_mutex_unlock(&g_Lock);
    return -1;
}

int NcUnadvise(int dwCookie)
{
    if (dwCookie < 1 || dwCookie > MAX_LISTENER)
        return -1;
    pthread_mutex_lock(&g_Lock);
    g_Listener[dwCookie - 1].pfn = NULL;
    pthread_mutex_unlock(&g_Lock);
    return 0;
}

/* number of advised listeners */
int OCAPIListenerCount(void)
{
    int i, n = 0;
    pthread_mutex_lock(&g_Lock);
    for (i = 0; i < MAX_LISTENER; i++)
        if (g_Listener[i].pfn != NULL)
            n++;
    pthread_mutex_unlock(&g_Lock);
    return n;
}

/* raises a CNC event: every advised listener is called with it */
int OCAPIRaiseEvent(int nEventID, int nParam)
{
    RawCncEventHandler pfn[MAX_LISTENER];
    void *lpParam[MAX_LISTENER];
    int i, n = 0;
    pthread_mutex_lock(&g_Lock);
    for (i = 0; i < MAX_LISTENER; i++) {
        if (g_Listener[i].pfn != NULL) {
            pfn[n] = g_Listener[i].pfn;
            lpParam[n++] = g_Listener[i].lpParam;
        }
    }
    pthread_mutex_unlock(&g_Lock);
    for (i = 0; i < n; i++)
        pfn[i](lpParam[i], nEventID, nParam);
    return n;
}

/*
 * Kernel call: the output is the input echoed back, the rest of the output
 * zeroed; the result is 0 (S_OK), or -1 when a size is negative.
 */
int KrnlAPI(int dwCode, const unsigned char *pBufferIn, int dwSizeIn, unsigned char *pBufferOut, int dwSizeOut)
{
    int n;
    (void)dwCode;
    if (dwSizeIn < 0 || dwSizeOut < 0)
        return -1;
    n = dwSizeIn < dwSizeOut ? dwSizeIn : dwSizeOut;
    if (n > 0)
        memcpy(pBufferOut, pBufferIn, n);
    if (dwSizeOut > n)
        memset(pBufferOut + n, 0, dwSizeOut - n);
    return 0;
}
