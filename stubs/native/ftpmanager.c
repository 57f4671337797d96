/*
 * Stand-in for the FTP manager CallenoFTPManagerAPI.dll (Linux shared object libftpmanager.so),
 * with the exports that 003's RemoteFileServer calls; Calleno.dll.config maps the DLL onto it.
 * Each transfer is handed to libcurl (FTP, anonymous login) and done before the call returns,
 * so GetPercent answers 100 (done) or -1 (failed, see GetStatus).
 * Connect takes the server's address as the plug-ins' FileServerConfig.xml gives it: an IP,
 * or "ip:port" for a server on another port than 21. Remote paths are the CNC's own
 * (\DiskA\...): backslashes become '/', below the FTP server's root.
 * A listing is a buffer of 536-byte records (UTF-16 name at 0, int size at 512, ASCII
 * "y-m-d h:m:s" at 516), owned by the handle until the next listing or DisConnect.
 */
#include <curl/curl.h>
#include <iconv.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

enum { E_SUCCESS = 1, E_CONNECT_FAIL = -1, E_ERR_PATH = -3, E_LESS_SPACE = -4, E_ERR_DESTPATH = -6, E_OTHER_ERR = -99 };

#define RECORD_SIZE 536

typedef struct {
    CURL *curl;
    char szHost[256];
    char **pszDst, **pszSrc;   /* the queued paths (SetFilePath) */
    int nPath;
    int nPercent, eStatus;
    char szErr[CURL_ERROR_SIZE];
    unsigned char *pList;
} TManager;

typedef struct { char *p; size_t n; } TText;

/* the CNC path as a path below the FTP root: "/DiskA/x/y" */
static char *RemotePath(const char *szPath)
{
    char *sz = strdup(szPath), *p;
    for (p = sz; *p; p++)
        if (*p == '\\') *p = '/';
    if (sz[0] && sz[1] == ':') memmove(sz, sz + 2, strlen(sz + 2) + 1);
    return sz;
}

/* begins an operation on the handle's connection: ftp://host + the path (encoded) */
static CURLU *Begin(TManager *m, const char *szPath)
{
    CURLU *url = curl_url();
    char *szRemote = RemotePath(szPath);
    curl_url_set(url, CURLUPART_URL, m->szHost, 0);
    curl_url_set(url, CURLUPART_PATH, szRemote, CURLU_URLENCODE);
    free(szRemote);
    curl_easy_reset(m->curl);
    curl_easy_setopt(m->curl, CURLOPT_CURLU, url);
    curl_easy_setopt(m->curl, CURLOPT_ERRORBUFFER, m->szErr);
    curl_easy_setopt(m->curl, CURLOPT_CONNECTTIMEOUT, 5L);
    m->szErr[0] = 0;
    m->nPercent = 0;
    return url;
}

/* ends an operation: percent 100 and E_SUCCESS, or -1 and the error's status */
static int End(TManager *m, CURLU *url, CURLcode rc)
{
    curl_url_cleanup(url);
    m->nPercent = rc == CURLE_OK ? 100 : -1;
    switch (rc) {
    case CURLE_OK: m->eStatus = E_SUCCESS; break;
    case CURLE_COULDNT_RESOLVE_HOST: case CURLE_COULDNT_CONNECT: case CURLE_OPERATION_TIMEDOUT:
    case CURLE_LOGIN_DENIED: m->eStatus = E_CONNECT_FAIL; break;
    case CURLE_REMOTE_DISK_FULL: m->eStatus = E_LESS_SPACE; break;
    case CURLE_UPLOAD_FAILED: m->eStatus = E_ERR_DESTPATH; break;
    case CURLE_REMOTE_ACCESS_DENIED: case CURLE_REMOTE_FILE_NOT_FOUND: case CURLE_QUOTE_ERROR:
    case CURLE_FTP_COULDNT_RETR_FILE: case CURLE_READ_ERROR: m->eStatus = E_ERR_PATH; break;
    default: m->eStatus = E_OTHER_ERR; break;
    }
    if (rc != CURLE_OK && !m->szErr[0]) strcpy(m->szErr, curl_easy_strerror(rc));
    return rc == CURLE_OK;
}

static void ClearPaths(TManager *m)
{
    int i;
    for (i = 0; i < m->nPath; i++) { free(m->pszDst[i]); free(m->pszSrc[i]); }
    m->nPath = 0;
}

static size_t AddText(char *p, size_t nSize, size_t nCount, void *pText)
{
    TText *t = (TText *)pText;
    t->p = realloc(t->p, t->n + nSize * nCount + 1);
    memcpy(t->p + t->n, p, nSize * nCount);
    t->n += nSize * nCount;
    t->p[t->n] = 0;
    return nSize * nCount;
}

/* connects and logs in; the handle keeps the connection for the calls below */
int Connect(const char *szIP, void **pHandle)
{
    TManager *m = calloc(1, sizeof(TManager));
    snprintf(m->szHost, sizeof(m->szHost), "ftp://%s/", szIP);
    m->curl = curl_easy_init();
    CURLU *url = Begin(m, "/");
    curl_easy_setopt(m->curl, CURLOPT_NOBODY, 1L);
    if (!End(m, url, curl_easy_perform(m->curl))) {
        curl_easy_cleanup(m->curl);
        free(m);
        return 0;
    }
    *pHandle = m;
    return 1;
}

int DisConnect(void *h)
{
    TManager *m = (TManager *)h;
    ClearPaths(m);
    free(m->pszDst);
    free(m->pszSrc);
    free(m->pList);
    curl_easy_cleanup(m->curl);
    free(m);
    return 1;
}

/* queues a file: the destination on the server and the local source ("" for a delete) */
int SetFilePath(void *h, const char *szDst, const char *szSrc)
{
    TManager *m = (TManager *)h;
    m->pszDst = realloc(m->pszDst, (m->nPath + 1) * sizeof(char *));
    m->pszSrc = realloc(m->pszSrc, (m->nPath + 1) * sizeof(char *));
    m->pszDst[m->nPath] = RemotePath(szDst);
    m->pszSrc[m->nPath] = RemotePath(szSrc);
    m->nPath++;
    return 1;
}

/* sends the queued files, making missing folders on the server */
int UploadFiles(void *h)
{
    TManager *m = (TManager *)h;
    CURLcode rc = CURLE_OK;
    int i;
    for (i = 0; i < m->nPath && rc == CURLE_OK; i++) {
        struct stat st;
        FILE *fp = fopen(m->pszSrc[i], "rb");
        CURLU *url = Begin(m, m->pszDst[i]);
        if (fp == NULL || fstat(fileno(fp), &st) != 0) {
            rc = CURLE_READ_ERROR;
            snprintf(m->szErr, sizeof(m->szErr), "cannot read %s", m->pszSrc[i]);
        } else {
            curl_easy_setopt(m->curl, CURLOPT_UPLOAD, 1L);
            curl_easy_setopt(m->curl, CURLOPT_READDATA, fp);
            curl_easy_setopt(m->curl, CURLOPT_INFILESIZE_LARGE, (curl_off_t)st.st_size);
            curl_easy_setopt(m->curl, CURLOPT_FTP_CREATE_MISSING_DIRS, (long)CURLFTP_CREATE_DIR);
            rc = curl_easy_perform(m->curl);
        }
        if (fp) fclose(fp);
        End(m, url, rc);
    }
    ClearPaths(m);
    return rc == CURLE_OK;
}

/* deletes the queued files on the server */
int DeleteFiles(void *h)
{
    TManager *m = (TManager *)h;
    struct curl_slist *cmds = NULL;
    char sz[1024];
    int i, bOK;
    CURLU *url = Begin(m, "/");
    for (i = 0; i < m->nPath; i++) {
        snprintf(sz, sizeof(sz), "DELE %s", m->pszDst[i]);
        cmds = curl_slist_append(cmds, sz);
    }
    curl_easy_setopt(m->curl, CURLOPT_NOBODY, 1L);
    curl_easy_setopt(m->curl, CURLOPT_QUOTE, cmds);
    bOK = End(m, url, curl_easy_perform(m->curl));
    curl_slist_free_all(cmds);
    ClearPaths(m);
    return bOK;
}

/* lists the files of a folder on the server (MLSD) as 536-byte records */
int GetFileList(void *h, const char *szPath, unsigned char **ppBuf, int *pnLen)
{
    TManager *m = (TManager *)h;
    TText text = { NULL, 0 };
    char szDir[1024], *szLine, *pSave = NULL;
    int nCount = 0;
    iconv_t cv = iconv_open("UTF-16LE", "UTF-8");
    snprintf(szDir, sizeof(szDir), "%s/", szPath);
    CURLU *url = Begin(m, szDir);
    curl_easy_setopt(m->curl, CURLOPT_CUSTOMREQUEST, "MLSD");
    curl_easy_setopt(m->curl, CURLOPT_WRITEFUNCTION, AddText);
    curl_easy_setopt(m->curl, CURLOPT_WRITEDATA, &text);
    int bOK = End(m, url, curl_easy_perform(m->curl));
    free(m->pList);
    m->pList = calloc(1, 1);
    for (szLine = bOK && text.p ? strtok_r(text.p, "\r\n", &pSave) : NULL; szLine; szLine = strtok_r(NULL, "\r\n", &pSave)) {
        /* "type=file;size=12;modify=20240131090500; name" */
        char *szName = strstr(szLine, "; "), *szFact;
        unsigned char *rec;
        long nSize = 0;
        int y = 0, mo = 0, d = 0, hh = 0, mi = 0, ss = 0;
        if (szName == NULL || strstr(szLine, "type=file;") == NULL) continue;
        *szName = 0;
        szName += 2;
        if ((szFact = strstr(szLine, "size=")) != NULL) nSize = atol(szFact + 5);
        if ((szFact = strstr(szLine, "modify=")) != NULL) sscanf(szFact + 7, "%4d%2d%2d%2d%2d%2d", &y, &mo, &d, &hh, &mi, &ss);
        m->pList = realloc(m->pList, (size_t)(nCount + 1) * RECORD_SIZE);
        rec = m->pList + (size_t)nCount * RECORD_SIZE;
        memset(rec, 0, RECORD_SIZE);
        {
            char *pIn = szName, *pOut = (char *)rec;
            size_t nIn = strlen(szName), nOut = 510;
            iconv(cv, &pIn, &nIn, &pOut, &nOut);
        }
        memcpy(rec + 512, &(int){ (int)nSize }, 4);
        snprintf((char *)rec + 516, RECORD_SIZE - 516, "%d-%d-%d %d:%d:%d", y, mo, d, hh, mi, ss);
        nCount++;
    }
    iconv_close(cv);
    free(text.p);
    *ppBuf = m->pList;
    *pnLen = nCount * RECORD_SIZE;
    return bOK;
}

int GetPercent(void *h, int *pnPercent)
{
    *pnPercent = ((TManager *)h)->nPercent;
    return 1;
}

/* the last operation's status and message (a copy the caller's marshaller frees) */
int GetStatus(void *h, int *peStatus, char **pszErrMsg)
{
    *peStatus = ((TManager *)h)->eStatus;
    *pszErrMsg = strdup(((TManager *)h)->szErr);
    return 1;
}
