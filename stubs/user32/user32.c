/*
 * Stand-in for Windows' user32.dll, for running CalneVan under Mono on Linux.
 * Keeps a table of windows and a table of menus; SetParent also reparents
 * the X windows of Mono's X11 driver; hooks are accepted and never called;
 * everything else succeeds and does nothing.
 * Strings are UTF-16 (uint16_t). Handles stay below 0x7fffffff because
 * the C# side casts menu handles to int.
 *
 * Build: gcc -shared -fPIC -O2 -o libuser32.so user32.c
 */
#define _GNU_SOURCE
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <pthread.h>
#include <unistd.h>
#include <sys/syscall.h>
#include <dlfcn.h>

#define MF_CHECKED    0x0008
#define MF_POPUP      0x0010
#define MF_BYPOSITION 0x0400

#define HANDLE_BASE   0x7f000000  /* also used as a fake desktop window */

/* export NAME as another name for TARGET */
#define ALIAS(name, target) \
    extern __typeof(target) name __attribute__((alias(#target)));

typedef struct
{
    intptr_t h;
    intptr_t parent;
    uint16_t *cls;
    int tid;
    int pid;
} Window;

typedef struct
{
    int id;                 /* command id, or submenu handle for MF_POPUP */
    unsigned int flags;
    uint16_t *text;
} Item;

typedef struct
{
    intptr_t h;
    intptr_t owner;         /* window of a system menu, else 0 */
    Item *items;
    int count;
} Menu;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static Window *wins;
static int nwins;
static Menu **menus;
static int nmenus;
static intptr_t next_handle = HANDLE_BASE;

static intptr_t new_handle(void)
{
    return ++next_handle;   /* called with lock held */
}

static int tid_now(void)
{
    return (int)syscall(SYS_gettid);
}

/* ---------- UTF-16 helpers ---------- */

static int u16len(const uint16_t *s)
{
    int n = 0;
    while (s[n])
        n++;
    return n;
}

static uint16_t *u16dup(const uint16_t *s)
{
    if (s == NULL || (uintptr_t)s < 0x10000)   /* null or an atom */
        return NULL;
    int n = u16len(s);
    uint16_t *d = malloc((n + 1) * sizeof(uint16_t));
    if (d)
        memcpy(d, s, (n + 1) * sizeof(uint16_t));
    return d;
}

static int u16eq(const uint16_t *a, const uint16_t *b)
{
    if (a == NULL || b == NULL)
        return a == b;
    int n = u16len(a);
    return n == u16len(b) && memcmp(a, b, n * sizeof(uint16_t)) == 0;
}

/* ---------- windows ---------- */

static Window *find_win(intptr_t h)
{
    for (int i = 0; i < nwins; i++)
        if (wins[i].h == h)
            return &wins[i];
    return NULL;
}

/* all descendants of root, parents before children; lock held, caller frees */
static intptr_t *descendants(intptr_t root, int *count)
{
    intptr_t *out = malloc((nwins + 1) * sizeof(intptr_t));
    int n = 0;
    if (out == NULL)
    {
        *count = 0;
        return NULL;
    }
    for (int k = -1; k < n; k++)
    {
        intptr_t p = k < 0 ? root : out[k];
        for (int i = 0; i < nwins; i++)
        {
            if (wins[i].parent != p || wins[i].h == root)
                continue;
            int seen = 0;
            for (int j = 0; j < n; j++)
                if (out[j] == wins[i].h)
                    seen = 1;
            if (!seen)
                out[n++] = wins[i].h;
        }
    }
    *count = n;
    return out;
}

void *CreateWindowExW(int exStyle, const uint16_t *className, const uint16_t *windowName,
                      int style, int x, int y, int width, int height,
                      void *parent, void *menu, void *instance, void *param)
{
    pthread_mutex_lock(&lock);
    Window *p = realloc(wins, (nwins + 1) * sizeof(Window));
    if (p == NULL)
    {
        pthread_mutex_unlock(&lock);
        return NULL;
    }
    wins = p;
    Window *w = &wins[nwins++];
    w->h = new_handle();
    w->parent = (intptr_t)parent;
    w->cls = u16dup(className);
    w->tid = tid_now();
    w->pid = getpid();
    intptr_t h = w->h;
    pthread_mutex_unlock(&lock);
    return (void *)h;
}
ALIAS(CreateWindowEx, CreateWindowExW)

static void free_menu_at(int i)
{
    Menu *m = menus[i];
    for (int k = 0; k < m->count; k++)
        free(m->items[k].text);
    free(m->items);
    free(m);
    menus[i] = menus[--nmenus];
}

static void remove_win(intptr_t h)
{
    for (int i = 0; i < nwins; i++)
    {
        if (wins[i].h != h)
            continue;
        free(wins[i].cls);
        memmove(&wins[i], &wins[i + 1], (nwins - i - 1) * sizeof(Window));
        nwins--;
        break;
    }
    for (int i = 0; i < nmenus; i++)     /* its system menu goes too */
    {
        if (menus[i]->owner == h)
        {
            free_menu_at(i);
            break;
        }
    }
}

int DestroyWindow(void *hWnd)
{
    int n;
    pthread_mutex_lock(&lock);
    intptr_t *list = descendants((intptr_t)hWnd, &n);
    for (int i = 0; i < n; i++)
        remove_win(list[i]);
    remove_win((intptr_t)hWnd);
    pthread_mutex_unlock(&lock);
    free(list);
    return 1;
}

typedef int (*EnumProc)(intptr_t hWnd, intptr_t lParam);

int EnumChildWindows(void *hWndParent, EnumProc cb, intptr_t lParam)
{
    int n;
    pthread_mutex_lock(&lock);
    intptr_t *list = descendants((intptr_t)hWndParent, &n);
    pthread_mutex_unlock(&lock);
    /* call back without the lock, the callback may call us again */
    for (int i = 0; i < n && cb; i++)
        if (!cb(list[i], lParam))
            break;
    free(list);
    return 1;
}

int GetClassNameW(void *hWnd, uint16_t *buf, int max)
{
    int n = 0;
    pthread_mutex_lock(&lock);
    Window *w = find_win((intptr_t)hWnd);
    if (w && w->cls && buf && max > 0)
    {
        n = u16len(w->cls);
        if (n > max - 1)
            n = max - 1;
        memcpy(buf, w->cls, n * sizeof(uint16_t));
        buf[n] = 0;
    }
    pthread_mutex_unlock(&lock);
    return n;
}
ALIAS(GetClassName, GetClassNameW)

void *FindWindowExW(void *parent, void *childAfter, const uint16_t *className,
                    const uint16_t *windowName)
{
    intptr_t found = 0;
    pthread_mutex_lock(&lock);
    int i = 0;
    if (childAfter)
    {
        while (i < nwins && wins[i].h != (intptr_t)childAfter)
            i++;
        i++;    /* past childAfter; past the end if it is unknown */
    }
    for (; i < nwins; i++)
    {
        Window *w = &wins[i];
        if (parent && w->parent != (intptr_t)parent)
            continue;
        if (className && !u16eq(className, w->cls))
            continue;
        found = w->h;
        break;
    }
    pthread_mutex_unlock(&lock);
    return (void *)found;
}
ALIAS(FindWindowEx, FindWindowExW)

int GetWindowThreadProcessId(void *hWnd, int *processId)
{
    int tid = tid_now(), pid = getpid();
    pthread_mutex_lock(&lock);
    Window *w = find_win((intptr_t)hWnd);
    if (w)
    {
        tid = w->tid;
        pid = w->pid;
    }
    pthread_mutex_unlock(&lock);
    if (processId)
        *processId = pid;
    return tid;
}

/* ---------- Mono's X11 windows ----------
 * Under Mono's X11 driver a control's Handle is its X client window, whose X
 * parent is the control's whole window. SetParent makes that whole window an
 * X child of the parent, as Windows makes it a child window. libX11 is loaded
 * at run time, so the build needs neither its headers nor -lX11.
 */

typedef unsigned long XID;

typedef struct
{
    int type;
    void *display;
    XID resourceid;
    unsigned long serial;
    unsigned char error_code;
    unsigned char request_code;
    unsigned char minor_code;
} XErrorEvent;

typedef int (*XErrorHandler)(void *display, XErrorEvent *ev);

#define BadWindow               3
#define BadDrawable             9
#define CreateNotify            16
#define SubstructureNotifyMask  (1L << 19)

static void *xdpy;                  /* the stand-in's own display connection */
static XErrorHandler mono_handler;  /* Mono's handler, which ours hands on to */
static pthread_mutex_t xlock = PTHREAD_MUTEX_INITIALIZER;
static XID *xtree;                  /* reparented windows and all below them */
static int nxtree;
static int (*pXQueryTree)(void *, XID, XID *, XID *, XID **, unsigned int *);
static int (*pXTranslateCoordinates)(void *, XID, XID, int, int, int *, int *, XID *);
static int (*pXReparentWindow)(void *, XID, XID, int, int);
static int (*pXSelectInput)(void *, XID, long);
static int (*pXNextEvent)(void *, long *);
static int (*pXFree)(void *);
static int (*pXSync)(void *, int);

static int in_xtree(XID w)
{
    for (int i = 0; i < nxtree; i++)
        if (xtree[i] == w)
            return 1;
    return 0;
}

/*
 * When the parent window closes, X destroys the reparented windows with it, as
 * Windows does, and Mono's later requests on them fail: no error here. Errors
 * on our own connection are ours. Every other error goes to Mono's handler.
 */
static int on_x_error(void *display, XErrorEvent *ev)
{
    if (display == xdpy)
        return 0;
    if (ev->error_code == BadWindow || ev->error_code == BadDrawable)
    {
        pthread_mutex_lock(&xlock);
        int gone = in_xtree(ev->resourceid);
        pthread_mutex_unlock(&xlock);
        if (gone)
            return 0;
    }
    return mono_handler ? mono_handler(display, ev) : 0;
}

/* note a window and everything below it, and hear of the windows made in them */
static void x_track(XID w)
{
    XID root, parent, *kids = NULL;
    unsigned int n = 0;
    pthread_mutex_lock(&xlock);
    if (!in_xtree(w))
    {
        XID *p = realloc(xtree, (nxtree + 1) * sizeof(XID));
        if (p)
        {
            xtree = p;
            xtree[nxtree++] = w;
        }
    }
    pthread_mutex_unlock(&xlock);
    pXSelectInput(xdpy, w, SubstructureNotifyMask);
    if (pXQueryTree(xdpy, w, &root, &parent, &kids, &n))
    {
        for (unsigned int i = 0; i < n; i++)
            x_track(kids[i]);
    }
    if (kids)
        pXFree(kids);
}

static void *x_watch(void *arg)
{
    union
    {
        int type;
        long l[24];                 /* an XEvent */
    } ev;
    for (;;)
    {
        pXNextEvent(xdpy, ev.l);
        if (ev.type == CreateNotify)
            x_track((XID)ev.l[5]);  /* XCreateWindowEvent.window */
    }
    return NULL;
}

/* open libX11 and our connection once; lock held */
static int x_open(void)
{
    static int tried;
    pthread_t watcher;
    if (tried)
        return xdpy != NULL;
    tried = 1;
    void *lib = dlopen("libX11.so.6", RTLD_NOW);
    if (lib == NULL)
        return 0;
    void *(*pXOpenDisplay)(const char *) = dlsym(lib, "XOpenDisplay");
    XErrorHandler (*pXSetErrorHandler)(XErrorHandler) = dlsym(lib, "XSetErrorHandler");
    pXQueryTree = dlsym(lib, "XQueryTree");
    pXTranslateCoordinates = dlsym(lib, "XTranslateCoordinates");
    pXReparentWindow = dlsym(lib, "XReparentWindow");
    pXSelectInput = dlsym(lib, "XSelectInput");
    pXNextEvent = dlsym(lib, "XNextEvent");
    pXFree = dlsym(lib, "XFree");
    pXSync = dlsym(lib, "XSync");
    if (!pXOpenDisplay || !pXSetErrorHandler || !pXQueryTree || !pXTranslateCoordinates
        || !pXReparentWindow || !pXSelectInput || !pXNextEvent || !pXFree || !pXSync)
        return 0;
    xdpy = pXOpenDisplay(NULL);
    if (xdpy == NULL)
        return 0;
    mono_handler = pXSetErrorHandler(on_x_error);
    pthread_create(&watcher, NULL, x_watch, NULL);
    return 1;
}

/* make the child's whole window an X child of parent, at the same place on the screen */
static void x_reparent(XID child, XID parent)
{
    XID root, whole, *kids = NULL, dummy;
    unsigned int n;
    int x, y, px, py;
    if (!x_open() || !pXQueryTree(xdpy, child, &root, &whole, &kids, &n))
        return;
    if (kids)
        pXFree(kids);
    if (pXTranslateCoordinates(xdpy, whole, root, 0, 0, &x, &y, &dummy)
        && pXTranslateCoordinates(xdpy, parent, root, 0, 0, &px, &py, &dummy))
    {
        pXReparentWindow(xdpy, whole, parent, x - px, y - py);
        x_track(whole);
    }
    pXSync(xdpy, 0);
}

void *SetParent(void *child, void *newParent)
{
    intptr_t old = HANDLE_BASE;
    pthread_mutex_lock(&lock);
    Window *w = find_win((intptr_t)child);
    if (w)
    {
        if (w->parent)
            old = w->parent;
        w->parent = (intptr_t)newParent;
    }
    else if (child && newParent)
    {
        x_reparent((XID)child, (XID)newParent);
    }
    pthread_mutex_unlock(&lock);
    return (void *)old;
}

/* ---------- menus ---------- */

static Menu *find_menu(intptr_t h)
{
    for (int i = 0; i < nmenus; i++)
        if (menus[i]->h == h)
            return menus[i];
    return NULL;
}

static Menu *add_menu(intptr_t owner)
{
    Menu **p = realloc(menus, (nmenus + 1) * sizeof(Menu *));
    if (p == NULL)
        return NULL;
    menus = p;
    Menu *m = calloc(1, sizeof(Menu));
    if (m == NULL)
        return NULL;
    m->h = new_handle();
    m->owner = owner;
    menus[nmenus++] = m;
    return m;
}

void *GetSystemMenu(void *hWnd, int bRevert)
{
    intptr_t h = 0;
    pthread_mutex_lock(&lock);
    Menu *m = NULL;
    for (int i = 0; i < nmenus; i++)
        if (menus[i]->owner == (intptr_t)hWnd)
            m = menus[i];
    if (m == NULL && hWnd)
        m = add_menu((intptr_t)hWnd);
    if (m)
        h = m->h;
    pthread_mutex_unlock(&lock);
    return (void *)h;
}

void *CreatePopupMenu(void)
{
    intptr_t h = 0;
    pthread_mutex_lock(&lock);
    Menu *m = add_menu(0);
    if (m)
        h = m->h;
    pthread_mutex_unlock(&lock);
    return (void *)h;
}

int InsertMenuW(void *hMenu, int position, int flags, int itemId, const uint16_t *text)
{
    int ok = 0;
    pthread_mutex_lock(&lock);
    Menu *m = find_menu((intptr_t)hMenu);
    Item *p = m ? realloc(m->items, (m->count + 1) * sizeof(Item)) : NULL;
    if (p)
    {
        m->items = p;
        int at = m->count;
        if (flags & MF_BYPOSITION)
        {
            if (position >= 0 && position < m->count)
                at = position;
        }
        else
        {
            for (int i = 0; i < m->count; i++)
            {
                if (!(m->items[i].flags & MF_POPUP) && m->items[i].id == position)
                {
                    at = i;
                    break;
                }
            }
        }
        memmove(&m->items[at + 1], &m->items[at], (m->count - at) * sizeof(Item));
        m->items[at].id = itemId;
        m->items[at].flags = (unsigned int)flags & ~MF_BYPOSITION;
        m->items[at].text = u16dup(text);
        m->count++;
        ok = 1;
    }
    pthread_mutex_unlock(&lock);
    return ok;
}
ALIAS(InsertMenu, InsertMenuW)

/* find an item by position, or by command id in the menu and its submenus */
static Item *find_item(intptr_t hMenu, unsigned int id, unsigned int flags, int depth)
{
    Menu *m = find_menu(hMenu);
    if (m == NULL || depth > 32)
        return NULL;
    if (flags & MF_BYPOSITION)
        return id < (unsigned int)m->count ? &m->items[id] : NULL;
    for (int i = 0; i < m->count; i++)
    {
        Item *it = &m->items[i];
        if (it->flags & MF_POPUP)
        {
            Item *sub = find_item((intptr_t)(unsigned int)it->id, id, flags, depth + 1);
            if (sub)
                return sub;
        }
        else if ((unsigned int)it->id == id)
        {
            return it;
        }
    }
    return NULL;
}

unsigned int CheckMenuItem(void *hMenu, unsigned int id, unsigned int uCheck)
{
    unsigned int old = 0xFFFFFFFF;
    pthread_mutex_lock(&lock);
    Item *it = find_item((intptr_t)hMenu, id, uCheck, 0);
    if (it)
    {
        old = it->flags & MF_CHECKED;
        it->flags = (it->flags & ~MF_CHECKED) | (uCheck & MF_CHECKED);
    }
    pthread_mutex_unlock(&lock);
    return old;
}

int GetMenuState(void *hMenu, int id, int uFlags)
{
    int state = -1;
    pthread_mutex_lock(&lock);
    Item *it = find_item((intptr_t)hMenu, (unsigned int)id, (unsigned int)uFlags, 0);
    if (it)
        state = (int)it->flags;
    pthread_mutex_unlock(&lock);
    return state;
}

/* ---------- hooks: handles only, never called ---------- */

void *SetWindowsHookExW(int idHook, void *lpfn, void *hMod, int dwThreadId)
{
    pthread_mutex_lock(&lock);
    intptr_t h = new_handle();
    pthread_mutex_unlock(&lock);
    return (void *)h;
}
ALIAS(SetWindowsHookEx, SetWindowsHookExW)

int UnhookWindowsHookEx(void *hhk)
{
    return 1;
}

void *CallNextHookEx(void *hhk, int nCode, void *wParam, void *lParam)
{
    return NULL;
}

/* ---------- the rest: succeed, do nothing ---------- */

int AddClipboardFormatListener(void *hWnd)
{
    return 1;
}

int RemoveClipboardFormatListener(void *hWnd)
{
    return 1;
}

int PostMessageW(void *hWnd, unsigned int msg, void *wParam, void *lParam)
{
    return 1;
}
ALIAS(PostMessage, PostMessageW)

typedef struct
{
    unsigned int length, flags, showCmd;
    int ptMinPosition[2];
    int ptMaxPosition[2];
    int rcNormalPosition[4];
} WINDOWPLACEMENT;

int GetWindowPlacement(void *hWnd, WINDOWPLACEMENT *p)
{
    if (p == NULL)
        return 0;
    p->showCmd = 1;     /* SW_SHOWNORMAL */
    return 1;
}

int ShowWindow(void *hWnd, int nCmdShow)
{
    return 1;
}

int SetForegroundWindow(void *hWnd)
{
    return 1;
}

void *GetForegroundWindow(void)
{
    return NULL;
}

int SetWindowPos(void *hWnd, int hWndInsertAfter, int x, int y, int cx, int cy, int flags)
{
    return 1;
}
