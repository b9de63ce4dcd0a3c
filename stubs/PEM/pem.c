/* Plain stand-in for the native performance engine PEM\PEM.dll, which is not in the tree.
   It exports the VB_* entry points that PEM (VallaNo.Services.PEM) declares, with the layouts
   that PEM marshals: enums as int, the structs by pointer, array fields as SAFEARRAY pointers
   (the .NET Framework default) and product names as ANSI BSTRs.
   Its answers come from a simple model, not from measured data: IOPS from disk count times the
   per-disk IOPS of the disk type, the RAID write penalty, the read/write mix and cache hits,
   capped by node and front-end port limits; response time rises with intensity like a single
   queue (rt0 / (1 - u)). StoreOnce models: base capacity and throughput plus expansion kits.
   .NET on Linux does not marshal array fields (SAFEARRAY is Windows-only), so there the entry
   points whose structs hold arrays are reachable from native code only; their arrays are malloc'd. */
#include <math.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

enum { OK = 0, NODE_LIMITED = 1, FRONTEND_LIMITED = 2, APPROX = 5,
       ERR_PRODUCT = -1, ERR_CONFIG = -2, ERR_WORKLOAD = -3, ERR_MEMORY = -4, ERR_ARG = -5 };
enum { SEQUENTIAL = 2, HOME_DIR = 3 };
#define NPOINTS 32

typedef struct { uint32_t cElements; int32_t lLbound; } SABOUND;
typedef struct { uint16_t cDims, fFeatures; uint32_t cbElements, cLocks; void *pvData; SABOUND b[1]; } SAFEARRAY;

typedef struct { int product, numNodes, numPorts, numChassis, numDisks, portType, diskType, raidLevel, volType, afcDisks; } Config;
typedef struct { int accessMode, protocol, blockSize, readPct, dramPct, afcPct; } Workload;
typedef struct { SAFEARRAY *rt, *iops; } PerfData;
typedef struct { SAFEARRAY *value; } PerfList;
typedef struct { SAFEARRAY *product, *numNodes, *portType, *diskType, *raidLevel, *minDisks, *toDisks; } ConfigList;
typedef struct { SAFEARRAY *capacity, *kits, *throughput, *count, *models; } ReturnList;
typedef struct { int product, emulation, shelves, minCapacity, maxCapacity, minPerformance, maxPerformance; } SOConfig;

/* Block array families: per-node IOPS and MB/s ceilings, disks per node, host port types. */
typedef struct { double nodeIops, nodeMBps; int disksPerNode; int ports[4]; } Family;
static const Family FAM[] = {
    { 40000, 1500, 120, { 1, 2, 3, 4 } },   /* 7000 */
    { 75000, 2500, 240, { 2, 4 } },         /* 8000 */
    { 150000, 5000, 288, { 2, 7, 4 } },     /* 9000 / 20000 */
    { 60000, 2000, 480, { 1, 4 } },         /* 10000 */
    { 200000, 6000, 72, { 2, 7, 4 } },      /* 600 */
};
typedef struct { int id; const char *name; int fam, maxNodes, flashOnly; } Product;
static const Product PROD[] = {
    { 1, "StoreServ 7200", 0, 2, 0 }, { 2, "StoreServ 7400", 0, 4, 0 }, { 3, "StoreServ 7450", 0, 4, 1 },
    { 4, "StoreServ 10000", 3, 8, 0 }, { 7, "StoreServ 7200c", 0, 2, 0 }, { 8, "StoreServ 7400c", 0, 4, 0 },
    { 9, "StoreServ 7440c", 0, 4, 0 }, { 10, "StoreServ 7450c", 0, 4, 1 }, { 11, "StoreServ 8200", 1, 2, 0 },
    { 12, "StoreServ 8400", 1, 4, 0 }, { 13, "StoreServ 8440", 1, 4, 0 }, { 14, "StoreServ 8450", 1, 4, 1 },
    { 15, "StoreServ 20450", 2, 4, 1 }, { 16, "StoreServ 20800", 2, 8, 0 }, { 17, "StoreServ 20850", 2, 8, 1 },
    { 27, "StoreServ 20840", 2, 8, 0 }, { 33, "StoreServ 20800R2", 2, 8, 0 }, { 34, "StoreServ 20840R2", 2, 8, 0 },
    { 35, "StoreServ 20850R2", 2, 8, 1 }, { 36, "StoreServ 9450", 2, 4, 1 }, { 45, "3PAR 630", 4, 2, 1 },
    { 46, "3PAR 650", 4, 4, 1 }, { 47, "3PAR 670", 4, 4, 1 },
};
#define NPROD (int)(sizeof PROD / sizeof *PROD)
/* StoreOnce models: SKU, base and kit capacity (TB), kits, base and per-kit MB/s. */
typedef struct { int id; const char *name, *sku, *kitSku; int baseTB, kitTB, maxKits, baseMBps, kitMBps; } SOModel;
static const SOModel SO[] = {
    { 40, "StoreOnce 3620", "SO3620", "SO36KIT", 16, 16, 1, 1000, 300 },
    { 41, "StoreOnce 3640", "SO3640", "SO36KIT", 36, 36, 2, 1500, 400 },
    { 42, "StoreOnce 5200", "SO5200", "SO52KIT", 72, 72, 5, 3000, 500 },
    { 43, "StoreOnce 5250", "SO5250", "SO52KIT", 108, 108, 8, 4000, 600 },
    { 44, "StoreOnce 5650", "SO5650", "SO56KIT", 216, 216, 8, 6000, 800 },
};
#define NSO (int)(sizeof SO / sizeof *SO)
static const double EMULATION[] = { 0.6, 0.55, 0.7, 1.0, 1.6 }; /* NFS, CIFS, VTL, Catalyst HBW, LBW */

/* Per disk type (index = DiskType): random IOPS, MB/s, service time (ms). */
static const double DISK_IOPS[] = { 0, 75, 150, 200, 30000, 20000, 15000, 18000, 20000, 35000 };
static const double DISK_MBPS[] = { 0, 100, 150, 180, 400, 400, 350, 400, 450, 800 };
static const double DISK_MS[] = { 0, 8.0, 4.5, 3.0, 0.2, 0.25, 0.3, 0.28, 0.25, 0.15 };
/* Per port type (index = PortType): IOPS and MB/s per port. */
static const double PORT_IOPS[] = { 0, 60000, 100000, 10000, 60000, 50000, 100000, 150000 };
static const double PORT_MBPS[] = { 0, 800, 1600, 110, 1100, 600, 1200, 3200 };
/* Per volume type: share of the array that is left after thin, dedup and compression work. */
static const double VOLUME[] = { 0, 1.0, 0.95, 0.75, 0.8, 0.78, 0.6 };
static const double PROTOCOL[] = { 1.0, 0.8, 0.85 }; /* RAW, SMB3, NFS4 */

static const Product *product(int id) { for (int i = 0; i < NPROD; i++) if (PROD[i].id == id) return &PROD[i]; return NULL; }
static const SOModel *so_model(int id) { for (int i = 0; i < NSO; i++) if (SO[i].id == id) return &SO[i]; return NULL; }
static int is_flash(int disk) { return disk >= 4; }
static int raid_base(int raid) { return raid > 3 ? raid - 3 : raid; } /* the _NW_10 variants */

static SAFEARRAY *sa_new(uint32_t cb, uint32_t n)
{
    SAFEARRAY *a = calloc(1, sizeof *a);
    if (!a) return NULL;
    a->cDims = 1; a->cbElements = cb; a->b[0].cElements = n;
    a->pvData = calloc(n ? n : 1, cb);
    if (!a->pvData) { free(a); return NULL; }
    return a;
}
static void sa_free(SAFEARRAY *a) { if (a) { free(a->pvData); free(a); } }
static int sa_len(const SAFEARRAY *a) { return a && a->pvData ? (int)a->b[0].cElements : 0; }
static int set_list(PerfList *l, const int *v, int n)
{
    sa_free(l->value);
    if (!(l->value = sa_new(sizeof(int32_t), n))) return ERR_MEMORY;
    memcpy(l->value->pvData, v, n * sizeof(int32_t));
    return OK;
}

static int node_ok(const Product *p, int nodes) { return nodes >= 2 && nodes <= p->maxNodes && nodes % 2 == 0; }
static int port_ok(const Product *p, int port)
{
    for (int i = 0; i < 4; i++) if (port && FAM[p->fam].ports[i] == port) return 1;
    return 0;
}
static int disk_ok(const Product *p, int disk)
{
    if (disk < 1 || disk > 8) return 0; /* no FMD in these arrays */
    if (p->flashOnly) return is_flash(disk);
    return p->fam != 3 || disk <= 5;
}
static int raid_ok(int disk, int raid) { raid = raid_base(raid); return raid >= 1 && raid <= 3 && !(disk == 1 && raid == 2); }
static int volume_ok(int disk, int vol) { return vol >= 1 && vol <= 6 && (is_flash(disk) || vol <= 2); }
static void disk_range(const Product *p, int nodes, int disk, int raid, int *min, int *max)
{
    static const int perSet[] = { 0, 2, 4, 8 };
    *min = nodes * perSet[raid_base(raid)];
    *max = nodes * FAM[p->fam].disksPerNode / (is_flash(disk) ? 2 : 1);
}

static int check(const Config *c, const Workload *w)
{
    const Product *p = product(c->product);
    int min, max;
    if (!p) return ERR_PRODUCT;
    if (!node_ok(p, c->numNodes) || !disk_ok(p, c->diskType) || !raid_ok(c->diskType, c->raidLevel)
        || !volume_ok(c->diskType, c->volType) || (c->numPorts > 0 && !port_ok(p, c->portType))) return ERR_CONFIG;
    disk_range(p, c->numNodes, c->diskType, c->raidLevel, &min, &max);
    if (c->numDisks < min || c->numDisks > max || c->afcDisks < 0) return ERR_CONFIG;
    if (w->accessMode < 1 || w->accessMode > 3 || w->protocol < 0 || w->protocol > 2 || w->blockSize <= 0
        || w->readPct < 0 || w->readPct > 100 || w->dramPct < 0 || w->afcPct < 0 || w->dramPct + w->afcPct > 100) return ERR_WORKLOAD;
    return OK;
}

/* Highest IOPS of a valid config and workload, its response time when idle (ms), and the limit. */
static int model(const Config *c, const Workload *w, double *maxOps, double *rt0)
{
    static const double randPenalty[] = { 0, 2, 4, 6 }, seqPenalty[] = { 0, 2, 1.25, 8.0 / 6 };
    const Family *f = &FAM[product(c->product)->fam];
    int raid = raid_base(c->raidLevel), seq = w->accessMode == SEQUENTIAL;
    double kb = w->blockSize / 1024.0, r = w->readPct / 100.0, wr = 1 - r;
    double hit = (w->dramPct + (c->afcDisks > 0 ? w->afcPct : 0)) / 100.0;
    double mbps = DISK_MBPS[c->diskType], perDisk = mbps * 1024 / kb;
    if (!seq) perDisk = fmin(DISK_IOPS[c->diskType] * (w->accessMode == HOME_DIR ? 0.5 : 1), perDisk);
    double share = VOLUME[c->volType] * PROTOCOL[w->protocol];
    double diskOps = r * (1 - hit) + wr * (seq ? seqPenalty[raid] : randPenalty[raid]);
    double backend = diskOps > 0 ? c->numDisks * perDisk / diskOps * share : INFINITY;
    double node = c->numNodes * fmin(f->nodeIops, f->nodeMBps * 1024 / kb) * share;
    double front = c->numPorts > 0 ? c->numPorts * fmin(PORT_IOPS[c->portType], PORT_MBPS[c->portType] * 1024 / kb) : INFINITY;
    *maxOps = fmin(backend, fmin(node, front));
    /* reads missing the cache wait for the disk, cached reads and writes only for the nodes */
    *rt0 = r * (1 - hit) * DISK_MS[c->diskType] + r * hit * 0.1 + wr * 0.3 + kb / (mbps * 1024) * 1000;
    return *maxOps == front ? FRONTEND_LIMITED : *maxOps == node ? NODE_LIMITED : OK;
}
static double intensity(int i) { return 0.97 * (i + 1) / NPOINTS; }

int VB_getPerformance(Config *c, Workload *w, PerfData *out)
{
    double maxOps, rt0;
    int rc = check(c, w);
    out->rt = out->iops = NULL;
    if (rc < 0) return rc;
    rc = model(c, w, &maxOps, &rt0);
    out->rt = sa_new(sizeof(double), NPOINTS);
    out->iops = sa_new(sizeof(double), NPOINTS);
    if (!out->rt || !out->iops) { sa_free(out->rt); sa_free(out->iops); out->rt = out->iops = NULL; return ERR_MEMORY; }
    for (int i = 0; i < NPOINTS; i++) {
        ((double *)out->rt->pvData)[i] = rt0 / (1 - intensity(i));
        ((double *)out->iops->pvData)[i] = maxOps * intensity(i);
    }
    return rc;
}

/* Reads y at x along a curve whose x rises; outside the curve the nearest end is an approximation. */
static int along(const PerfData *d, int xIsRt, double x, double *y)
{
    int n = sa_len(d->rt) < sa_len(d->iops) ? sa_len(d->rt) : sa_len(d->iops);
    const double *X = (const double *)(xIsRt ? d->rt : d->iops)->pvData, *Y = (const double *)(xIsRt ? d->iops : d->rt)->pvData;
    if (n == 0 || x <= 0) return ERR_ARG;
    if (x < X[0]) { *y = Y[0]; return APPROX; }
    if (x > X[n - 1]) { *y = Y[n - 1]; return APPROX; }
    for (int i = 1; i < n; i++)
        if (x <= X[i]) { *y = Y[i - 1] + (Y[i] - Y[i - 1]) * (x - X[i - 1]) / (X[i] - X[i - 1]); return OK; }
    *y = Y[0];
    return OK;
}
int VB_getOPS(PerfData *d, double rt, double *ops) { return d->rt && d->iops ? along(d, 1, rt, ops) : ERR_ARG; }
int VB_getRT(PerfData *d, double ops, double *rt) { return d->rt && d->iops ? along(d, 0, ops, rt) : ERR_ARG; }

int VB_getPeakIntensity(PerfData *d, int *idx)
{
    int n = sa_len(d->iops);
    const double *iops = n ? d->iops->pvData : NULL;
    if (!n) return ERR_ARG;
    *idx = 0;
    for (int i = 1; i < n; i++) if (iops[i] > iops[*idx]) *idx = i;
    return OK;
}
/* The last point whose response time is within 4 times that of the first. */
int VB_getPreferredIntensity(PerfData *d, int *idx)
{
    int n = sa_len(d->rt) < sa_len(d->iops) ? sa_len(d->rt) : sa_len(d->iops);
    const double *rt = n ? d->rt->pvData : NULL;
    if (!n) return ERR_ARG;
    *idx = 0;
    for (int i = 1; i < n && rt[i] <= 4 * rt[0]; i++) *idx = i;
    return OK;
}

int VB_getNumProducts(int *products) { *products = NPROD + NSO; return OK; }

int VB_getProductName(int id, char **name)
{
    const Product *p = product(id);
    const SOModel *s = so_model(id);
    const char *text = p ? p->name : s ? s->name : NULL;
    if (!text) return ERR_PRODUCT;
    size_t n = strlen(text);
    char *bstr = calloc(1, 8 + n + 2); /* BSTR: byte length just before the text */
    if (!bstr) return ERR_MEMORY;
    *(uint32_t *)(bstr + 4) = (uint32_t)n;
    memcpy(bstr + 8, text, n);
    *name = bstr + 8;
    return OK;
}

int VB_getNodeValues(int id, PerfList *values)
{
    const Product *p = product(id);
    int v[4], n = 0;
    if (!p) return ERR_PRODUCT;
    for (int nodes = 2; nodes <= p->maxNodes; nodes += 2) v[n++] = nodes;
    return set_list(values, v, n);
}
int VB_getPortTypeValues(int id, int nodes, PerfList *values)
{
    const Product *p = product(id);
    int n = 0;
    if (!p) return ERR_PRODUCT;
    if (!node_ok(p, nodes)) return ERR_CONFIG;
    while (n < 4 && FAM[p->fam].ports[n]) n++;
    values->value = NULL; /* an out parameter: nothing came in to free */
    return set_list(values, FAM[p->fam].ports, n);
}
int VB_getDiskTypeValues(int id, int nodes, int port, PerfList *values)
{
    const Product *p = product(id);
    int v[10], n = 0;
    if (!p) return ERR_PRODUCT;
    if (!node_ok(p, nodes) || !port_ok(p, port)) return ERR_CONFIG;
    for (int d = 1; d <= 9; d++) if (disk_ok(p, d)) v[n++] = d;
    return set_list(values, v, n);
}
int VB_getRaidValues(int id, int nodes, int port, int disk, PerfList *values)
{
    const Product *p = product(id);
    int v[3], n = 0;
    if (!p) return ERR_PRODUCT;
    if (!node_ok(p, nodes) || !port_ok(p, port) || !disk_ok(p, disk)) return ERR_CONFIG;
    for (int r = 1; r <= 3; r++) if (raid_ok(disk, r)) v[n++] = r;
    return set_list(values, v, n);
}
int VB_getVolumeValues(int id, int nodes, int port, int disk, int raid, PerfList *values)
{
    const Product *p = product(id);
    int v[6], n = 0;
    if (!p) return ERR_PRODUCT;
    if (!node_ok(p, nodes) || !port_ok(p, port) || !disk_ok(p, disk) || !raid_ok(disk, raid)) return ERR_CONFIG;
    for (int t = 1; t <= 6; t++) if (volume_ok(disk, t)) v[n++] = t;
    return set_list(values, v, n);
}
int VB_getDiskCountRange(int id, int nodes, int port, int disk, int raid, int volume, int *min, int *max)
{
    const Product *p = product(id);
    if (!p) return ERR_PRODUCT;
    if (!node_ok(p, nodes) || !port_ok(p, port) || !disk_ok(p, disk) || !raid_ok(disk, raid) || !volume_ok(disk, volume)) return ERR_CONFIG;
    disk_range(p, nodes, disk, raid, min, max);
    return OK;
}

/* Every product, node count, disk type and RAID level that reaches targetOps within targetRT,
   from the fewest disks that do so up to the most the array takes (first port type, full volumes). */
int VB_getConfigs(Workload *w, double targetOps, double targetRT, ConfigList *out)
{
    enum { MAXC = NPROD * 4 * 9 * 3 };
    static int col[7][MAXC];
    SAFEARRAY **fields = &out->product;
    int n = 0;
    if (targetOps <= 0 || targetRT <= 0) return ERR_ARG;
    for (int i = 0; i < NPROD; i++)
        for (int nodes = 2; nodes <= PROD[i].maxNodes; nodes += 2)
            for (int disk = 1; disk <= 9; disk++)
                for (int raid = 1; raid <= 3; raid++) {
                    Config c = { PROD[i].id, nodes, 0, nodes / 2, 0, FAM[PROD[i].fam].ports[0], disk, raid, 1, 0 };
                    int min, max, lo, hi;
                    double ops, rt0;
                    if (!disk_ok(&PROD[i], disk) || !raid_ok(disk, raid)) continue;
                    disk_range(&PROD[i], nodes, disk, raid, &min, &max);
                    c.numDisks = max;
                    if ((lo = check(&c, w)) < 0) return lo;
                    for (lo = min, hi = max + 1; lo < hi;) { /* fewest disks meeting the target */
                        c.numDisks = (lo + hi) / 2;
                        model(&c, w, &ops, &rt0);
                        if (targetRT > rt0 && ops * fmin(0.97, 1 - rt0 / targetRT) >= targetOps) hi = c.numDisks; else lo = c.numDisks + 1;
                    }
                    if (lo > max) continue;
                    int row[7] = { c.product, nodes, c.portType, disk, raid, lo, max };
                    for (int k = 0; k < 7; k++) col[k][n] = row[k];
                    n++;
                }
    for (int k = 0; k < 7; k++) {
        sa_free(fields[k]);
        if (!(fields[k] = sa_new(sizeof(int32_t), n))) return ERR_MEMORY;
        memcpy(fields[k]->pvData, col[k], n * sizeof(int32_t));
    }
    return n ? OK : ERR_CONFIG;
}

static double so_mbps(const SOModel *s, int kits, int emulation) { return (s->baseMBps + kits * s->kitMBps) * EMULATION[emulation]; }

int VB_getThroughput(SOConfig *c, double *throughput)
{
    const SOModel *s = so_model(c->product);
    if (!s) return ERR_PRODUCT;
    if (c->emulation < 0 || c->emulation > 4 || c->shelves < 0 || c->shelves > s->maxKits) return ERR_ARG;
    *throughput = so_mbps(s, c->shelves, c->emulation);
    return OK;
}

/* One match per entry: a model with kits (units appliances), written as the byte stream that
   PEM's UnMarshall reads: kits, count and SKU count as 16-bit values, then 5 SKU slots of
   8 zero-padded characters and a 16-bit item count. */
enum { BY_CAP, BY_MBPS, MULTI };
static int match(const SOConfig *c, ReturnList *out, int how)
{
    enum { MAXE = NSO * 9, MODEL_BYTES = 56 };
    int cap[MAXE], kits[MAXE], mbps[MAXE], n = 0;
    uint8_t bytes[MAXE * MODEL_BYTES] = { 0 };
    if (c->product && !so_model(c->product)) return ERR_PRODUCT;
    if (c->emulation < 0 || c->emulation > 4 || c->minCapacity < 0 || c->minPerformance < 0) return ERR_ARG;
    for (int i = 0; i < NSO; i++) {
        const SOModel *s = &SO[i];
        if (c->product && c->product != s->id) continue;
        for (int k = 0; k <= s->maxKits; k++) {
            int units = 1, tb = s->baseTB + k * s->kitTB;
            if (how == MULTI) { /* the fewest kits that let whole appliances reach the capacity */
                int full = s->baseTB + s->maxKits * s->kitTB;
                units = c->minCapacity > full ? (c->minCapacity + full - 1) / full : 1;
                if (units * tb < c->minCapacity) continue;
            }
            int tp = (int)(units * so_mbps(s, k, c->emulation));
            tb *= units;
            if (how != BY_MBPS && (tb < c->minCapacity || (c->maxCapacity > 0 && tb > c->maxCapacity))) continue;
            if (how != BY_CAP && (tp < c->minPerformance || (c->maxPerformance > 0 && tp > c->maxPerformance))) continue;
            uint8_t *m = bytes + n * MODEL_BYTES;
            m[0] = (uint8_t)k; m[2] = (uint8_t)units; m[4] = k ? 2 : 1;
            strncpy((char *)m + 6, s->sku, 8); m[14] = 1;
            if (k) { strncpy((char *)m + 16, s->kitSku, 8); m[24] = (uint8_t)k; }
            cap[n] = tb; kits[n] = k; mbps[n] = tp; n++;
            if (how == MULTI) break;
        }
    }
    SAFEARRAY **f = &out->capacity;
    const int *cols[3] = { cap, kits, mbps };
    for (int i = 0; i < 5; i++) sa_free(f[i]);
    for (int i = 0; i < 4; i++) {
        if (!(f[i] = sa_new(sizeof(int32_t), n))) return ERR_MEMORY;
        for (int j = 0; j < n; j++) ((int32_t *)f[i]->pvData)[j] = i < 3 ? cols[i][j] : 1;
    }
    if (!(f[4] = sa_new(1, n * MODEL_BYTES))) return ERR_MEMORY;
    memcpy(f[4]->pvData, bytes, n * MODEL_BYTES);
    return n ? OK : ERR_CONFIG;
}
int VB_getModelsByCap(SOConfig *c, ReturnList *out) { return match(c, out, BY_CAP); }
int VB_getModelsByMBPS(SOConfig *c, ReturnList *out) { return match(c, out, BY_MBPS); }
int VB_getMultiModels(SOConfig *c, ReturnList *out) { return match(c, out, MULTI); }
