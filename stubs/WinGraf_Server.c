/*
 * Stand-in for WinGraf_Server.dll, the native file-transfer service that the program drives
 * through DllImport. The real service is not part of this project; this small replacement keeps
 * only the calls the program makes: it listens on the set TCP port of this machine, takes
 * controllers ("PAC <id>") and agents ("LOGIN <name> <password>", checked against account.txt),
 * queues the NetState codes, appends login and logout lines to tmphis.txt and writes user keys.
 * Built with gcc into libWinGraf_Server.so, the name Mono loads for WinGraf_Server.dll.
 */
#include <netinet/in.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <time.h>
#include <unistd.h>
#include <arpa/inet.h>

enum { LOGIN = 1, LOGOUT = 2, SERVER_START = 7, SERVER_STOP = 8 };

/* The node layouts of Agent_DS and PACID_DS in Server.cs. */
typedef struct Agent_DS { char IP[32]; char login_name[32]; short ID; struct Agent_DS *pnext; } Agent_DS;
typedef struct PACID_DS { short port_id; struct PACID_DS *pnext; } PACID_DS;

/* One connection: kind 0 until its first line, 1 for a controller, 2 for a logged-in agent. */
typedef struct Conn { int fd, kind; short id; char ip[32], name[32]; struct Conn *next; } Conn;
typedef struct Account { char name[64], password[64]; } Account;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static int port, listen_fd = -1;
static int events[256], ev_head, ev_count;
static Conn *conns;
static Account *accounts;
static int account_count;
static short next_agent_id;
static Agent_DS *agent_list;
static PACID_DS *pac_list;

/* Callers hold the lock. When the queue is full the oldest code is dropped. */
static void queue_event(int code)
{
    if (ev_count == 256) { ev_head = (ev_head + 1) % 256; ev_count--; }
    events[(ev_head + ev_count++) % 256] = code;
}

/* Appends "yyyy/M/d,HH:mm:ss,<name>,<what>" to tmphis.txt in the working folder. */
static void append_history(const char *name, const char *what)
{
    time_t now = time(NULL);
    struct tm t;
    FILE *f = fopen("tmphis.txt", "a");
    if (!f) return;
    localtime_r(&now, &t);
    fprintf(f, "%d/%d/%d,%02d:%02d:%02d,%s,%s\n", t.tm_year + 1900, t.tm_mon + 1, t.tm_mday,
            t.tm_hour, t.tm_min, t.tm_sec, name, what);
    fclose(f);
}

/* Reads account.txt, "name,password,root_dir" a line. Callers hold the lock. */
static void load_accounts(void)
{
    char line[1024];
    FILE *f = fopen("account.txt", "r");
    free(accounts);
    accounts = NULL;
    account_count = 0;
    if (!f) return;
    while (fgets(line, sizeof line, f)) {
        char *comma = strchr(line, ','), *comma2 = comma ? strchr(comma + 1, ',') : NULL;
        if (!comma2) continue;
        accounts = realloc(accounts, (account_count + 1) * sizeof *accounts);
        snprintf(accounts[account_count].name, 64, "%.*s", (int)(comma - line), line);
        snprintf(accounts[account_count].password, 64, "%.*s", (int)(comma2 - comma - 1), comma + 1);
        account_count++;
    }
    fclose(f);
}

static int account_matches(const char *name, const char *password)
{
    for (int i = 0; i < account_count; i++)
        if (!strcmp(accounts[i].name, name) && !strcmp(accounts[i].password, password)) return 1;
    return 0;
}

/* Serves one connection: its first line says what it is; it then stays listed until it closes. */
static void *serve(void *arg)
{
    Conn *c = arg, **p;
    char line[256], name[64], password[64], rest[256];
    int n = 0, id;
    while (n < (int)sizeof line - 1 && recv(c->fd, line + n, 1, 0) == 1 && line[n] != '\n') n++;
    line[n] = 0;
    pthread_mutex_lock(&lock);
    if (sscanf(line, "PAC %d", &id) == 1) {
        c->kind = 1;
        c->id = (short)id;
    } else if (sscanf(line, "LOGIN %63s %63s", name, password) == 2 && account_matches(name, password)) {
        c->kind = 2;
        c->id = ++next_agent_id;
        snprintf(c->name, sizeof c->name, "%s", name);
        queue_event(LOGIN);
        append_history(c->name, "Login");
    }
    pthread_mutex_unlock(&lock);
    if (c->kind)
        while (recv(c->fd, rest, sizeof rest, 0) > 0);
    pthread_mutex_lock(&lock);
    if (c->kind == 2) {
        queue_event(LOGOUT);
        append_history(c->name, "Logout");
    }
    for (p = &conns; *p != c; p = &(*p)->next);
    *p = c->next;
    pthread_mutex_unlock(&lock);
    close(c->fd);
    free(c);
    return NULL;
}

static void *accept_loop(void *arg)
{
    int fd = (int)(long)arg;
    for (;;) {
        struct sockaddr_in addr;
        socklen_t len = sizeof addr;
        pthread_t th;
        int client = accept(fd, (struct sockaddr *)&addr, &len);
        if (client < 0) break;  /* ServerStop shut the listener down */
        Conn *c = calloc(1, sizeof *c);
        c->fd = client;
        inet_ntop(AF_INET, &addr.sin_addr, c->ip, sizeof c->ip);
        pthread_mutex_lock(&lock);
        c->next = conns;
        conns = c;
        pthread_mutex_unlock(&lock);
        pthread_create(&th, NULL, serve, c);
        pthread_detach(th);
    }
    return NULL;
}

/* Keeps the port for the next ServerStart; 0 turns file transfer off (no listener). */
int ServerSetPorts(int val)
{
    port = val;
    return 1;
}

void ServerStart(void)
{
    pthread_mutex_lock(&lock);
    load_accounts();
    if (port != 0 && listen_fd < 0) {
        struct sockaddr_in addr = { 0 };
        int one = 1, fd = socket(AF_INET, SOCK_STREAM, 0);
        pthread_t th;
        addr.sin_family = AF_INET;
        addr.sin_addr.s_addr = htonl(INADDR_ANY);
        addr.sin_port = htons((unsigned short)port);
        setsockopt(fd, SOL_SOCKET, SO_REUSEADDR, &one, sizeof one);
        if (bind(fd, (struct sockaddr *)&addr, sizeof addr) == 0 && listen(fd, 16) == 0) {
            listen_fd = fd;
            pthread_create(&th, NULL, accept_loop, (void *)(long)fd);
            pthread_detach(th);
        } else {
            close(fd);
        }
    }
    queue_event(SERVER_START);
    pthread_mutex_unlock(&lock);
}

/* Closes the listener and every connection; their threads then log the agents out. */
void ServerStop(void)
{
    pthread_mutex_lock(&lock);
    if (listen_fd >= 0) {
        shutdown(listen_fd, SHUT_RDWR);
        close(listen_fd);
    }
    listen_fd = -1;
    for (Conn *c = conns; c; c = c->next) shutdown(c->fd, SHUT_RDWR);
    queue_event(SERVER_STOP);
    pthread_mutex_unlock(&lock);
}

void RefreshList(void)
{
    pthread_mutex_lock(&lock);
    load_accounts();
    pthread_mutex_unlock(&lock);
}

/* The oldest queued NetState code, or 0 when nothing happened. */
int GetServerStatus(void)
{
    int code = 0;
    pthread_mutex_lock(&lock);
    if (ev_count) { code = events[ev_head]; ev_head = (ev_head + 1) % 256; ev_count--; }
    pthread_mutex_unlock(&lock);
    return code;
}

/* Each list stays valid until the next call of the same function, which frees it. */
int GetAgentID_List(Agent_DS **list)
{
    pthread_mutex_lock(&lock);
    while (agent_list) { Agent_DS *next = agent_list->pnext; free(agent_list); agent_list = next; }
    for (Conn *c = conns; c; c = c->next) {
        if (c->kind != 2) continue;
        Agent_DS *node = calloc(1, sizeof *node);
        snprintf(node->IP, sizeof node->IP, "%s", c->ip);
        snprintf(node->login_name, sizeof node->login_name, "%s", c->name);
        node->ID = c->id;
        node->pnext = agent_list;
        agent_list = node;
    }
    *list = agent_list;
    pthread_mutex_unlock(&lock);
    return 1;
}

int GetPORTID_List(PACID_DS **list)
{
    pthread_mutex_lock(&lock);
    while (pac_list) { PACID_DS *next = pac_list->pnext; free(pac_list); pac_list = next; }
    for (Conn *c = conns; c; c = c->next) {
        if (c->kind != 1) continue;
        PACID_DS *node = calloc(1, sizeof *node);
        node->port_id = c->id;
        node->pnext = pac_list;
        pac_list = node;
    }
    *list = pac_list;
    pthread_mutex_unlock(&lock);
    return 1;
}

/* Writes a new random key to "<name>-key.bin" in the working folder. */
void Generate_UserKey(char *name, int len)
{
    char path[300];
    unsigned char key[32];
    FILE *rnd = fopen("/dev/urandom", "rb"), *f;
    if (!rnd || fread(key, 1, sizeof key, rnd) != sizeof key) { if (rnd) fclose(rnd); return; }
    fclose(rnd);
    snprintf(path, sizeof path, "%.*s-key.bin", len, name);
    f = fopen(path, "wb");
    if (!f) return;
    fwrite(key, 1, sizeof key, f);
    fclose(f);
}
