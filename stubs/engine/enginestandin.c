/* Stands in for the native game engine that hosts the mod: binds every INTL_ internal call of
 * BelroTo.Sdk to a C function. Most answer zero / false / null by return kind; a few give the
 * answers the mod needs to run (command line, log, time, user directory, the signed-in Steam
 * account, handles, user data, window, screen size, a hosted session's mode and own player, the world's scene (its bounds) and terrain (its tiles' heights), spawned props and agents, a text widget's text, an entity's view filter flags
 * (an agent: alive until it dies, its actions' progress over their duration), body instance ids, a blank animator,
 * the view's camera and the ray through a screen point, a ray's hit on the terrain, the widget on top under a point,
 * blank art and models, the models an entity holds, the meshes and materials added to a model made in code, asset folders empty but for one marker blueprint). No physics, rendering or networking.
 * Built by build.sh; not linked against libmono: the symbols come from the running mono. */
#include <mono/metadata/appdomain.h>
#include <mono/metadata/class.h>
#include <mono/metadata/exception.h>
#include <mono/metadata/image.h>
#include <mono/metadata/loader.h>
#include <mono/metadata/metadata.h>
#include <mono/metadata/object.h>
#include <mono/metadata/reflection.h>
#include <mono/metadata/tokentype.h>
#include <math.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>

/* Exported by mono; its header is not installed. A P/Invoke runs in a GC-safe region, and the
 * embedding API must be called from an unsafe one. */
void *mono_threads_enter_gc_unsafe_region(void **stackdata);
void mono_threads_exit_gc_unsafe_region(void *cookie, void **stackdata);

#define IMPL_INTERNAL_CALL 0x1000
#define FIELD_STATIC 0x10
#define TYPE_ABSTRACT 0x80
#define TYPE_INTERFACE 0x20
#define HANDLE_BASE 0x10000
#define HANDLE_STEP 16

/* ---- state set by the host (launcher or test fixture) ---- */
static pthread_mutex_t lock;
static int g_argc;
static char **g_argv;
static char *g_user_dir, *g_version;
static int g_dedicated;
static struct timespec g_start;
static int g_verbose;
static MonoImage *g_image;

/* ---- native objects: handle = HANDLE_BASE + index * HANDLE_STEP ---- */
typedef struct { int64_t id; intptr_t model; } ModelInst;
typedef struct { uint32_t obj, user; int live, open, blank, added; intptr_t parent; float pos[2], size[2];
	ModelInst *models; int nmodels; int64_t model_seq; char *text; uint32_t hidden_flags; } Obj;
static Obj *objs;
static int nobjs, capobjs;
static intptr_t g_focus;
static int g_blank; /* objects made now are blank placeholder art */
static int32_t g_pressed[8], g_raised[8];
static int g_npressed, g_nraised;
static int32_t g_was_pressed[8];
static int g_nwas_pressed;
static float g_mouse[2];

typedef struct { char *key; uint32_t obj; } Cached;
static Cached *cache;
static int ncache, capcache;

static Obj *obj_of(intptr_t h)
{
	intptr_t i = (h - HANDLE_BASE) / HANDLE_STEP;
	if (h < HANDLE_BASE || i >= nobjs) return NULL;
	return &objs[i];
}

static intptr_t new_handle(MonoObject *o)
{
	pthread_mutex_lock(&lock);
	if (nobjs == capobjs) {
		capobjs = capobjs ? capobjs * 2 : 256;
		objs = realloc(objs, capobjs * sizeof(Obj));
	}
	Obj *e = &objs[nobjs];
	memset(e, 0, sizeof *e);
	e->live = 1;
	e->obj = o ? mono_gchandle_new(o, 0) : 0;
	e->blank = g_blank;
	intptr_t h = HANDLE_BASE + (intptr_t)nobjs++ * HANDLE_STEP;
	pthread_mutex_unlock(&lock);
	return h;
}

static void set_handle_object(intptr_t h, MonoObject *o)
{
	pthread_mutex_lock(&lock);
	Obj *e = obj_of(h);
	if (e && !e->obj) e->obj = mono_gchandle_new(o, 0);
	pthread_mutex_unlock(&lock);
}

static MonoObject *handle_object(intptr_t h)
{
	pthread_mutex_lock(&lock);
	Obj *e = obj_of(h);
	MonoObject *o = (e && e->obj) ? mono_gchandle_get_target(e->obj) : NULL;
	pthread_mutex_unlock(&lock);
	return o;
}

static char *utf8(MonoString *s) { return s ? mono_string_to_utf8(s) : NULL; }
static MonoString *mstr(const char *s) { return s ? mono_string_new(mono_domain_get(), s) : NULL; }

/* A managed wrapper of class k around a fresh handle: its (IntPtr) constructor when it has one,
 * else the PointerObject field is set directly, as an engine does. */
static MonoObject *make_object(MonoClass *k)
{
	if (!k || (mono_class_get_flags(k) & (TYPE_ABSTRACT | TYPE_INTERFACE))) return NULL;
	intptr_t h = new_handle(NULL);
	MonoObject *o = mono_object_new(mono_domain_get(), k);
	MonoMethod *m, *ctor = NULL;
	void *iter = NULL;
	while (!ctor && (m = mono_class_get_methods(k, &iter))) {
		MonoMethodSignature *sig = mono_method_signature(m);
		void *pi = NULL;
		if (!strcmp(mono_method_get_name(m), ".ctor") && mono_signature_get_param_count(sig) == 1
		    && mono_type_get_type(mono_signature_get_params(sig, &pi)) == MONO_TYPE_I)
			ctor = m;
	}
	if (ctor) {
		MonoObject *exc = NULL;
		void *args[1] = { &h };
		mono_runtime_invoke(ctor, o, args, &exc);
		if (exc) return NULL;
	} else {
		MonoClassField *f = NULL;
		for (MonoClass *c = k; c && !f; c = mono_class_get_parent(c))
			f = mono_class_get_field_from_name(c, "_ptr");
		if (f) mono_field_set_value(o, f, &h);
	}
	set_handle_object(h, o);
	return o;
}

/* The same object for the same key (assets looked up by path, the world window, blank art). */
static MonoObject *cached(const char *key, MonoClass *k)
{
	pthread_mutex_lock(&lock);
	for (int i = 0; i < ncache; i++)
		if (!strcmp(cache[i].key, key)) {
			MonoObject *o = mono_gchandle_get_target(cache[i].obj);
			pthread_mutex_unlock(&lock);
			return o;
		}
	MonoObject *o = make_object(k);
	if (o) {
		if (ncache == capcache) cache = realloc(cache, (capcache = capcache ? capcache * 2 : 64) * sizeof(Cached));
		cache[ncache].key = strdup(key);
		cache[ncache++].obj = mono_gchandle_new(o, 0);
	}
	pthread_mutex_unlock(&lock);
	return o;
}

/* ---- answers by return kind ---- */
typedef struct { float v[1]; } F1; typedef struct { float v[2]; } F2;
typedef struct { float v[3]; } F3; typedef struct { float v[4]; } F4;
typedef struct { double v[1]; } D1; typedef struct { double v[2]; } D2;
typedef struct { int64_t a; } I1; typedef struct { int64_t a, b; } II;
typedef struct { int64_t a; double b; } IS; typedef struct { double a; int64_t b; } SI;
typedef struct { double a, b; } SS;
typedef struct { int32_t x, y; } V2i;

static void z_void(void) { }
static int64_t z_int(void) { return 0; }
static float z_float(void) { return 0; }
static double z_double(void) { return 0; }
static void *z_ptr(void) { return NULL; }
#define ZS(T) static T z_##T(void) { T r; memset(&r, 0, sizeof r); return r; }
ZS(F1) ZS(F2) ZS(F3) ZS(F4) ZS(D1) ZS(D2) ZS(I1) ZS(II) ZS(IS) ZS(SI) ZS(SS)

/* Structs over 16 bytes are returned through memory: one function per size, so the callee
 * writes exactly that many bytes. */
#define BIG(n) typedef struct { unsigned char b[n]; } B##n; \
	static B##n z_B##n(void) { B##n r; memset(&r, 0, sizeof r); return r; }
#define BIG10(n) BIG(n##0) BIG(n##1) BIG(n##2) BIG(n##3) BIG(n##4) BIG(n##5) BIG(n##6) BIG(n##7) BIG(n##8) BIG(n##9)
BIG(17) BIG(18) BIG(19) BIG10(2) BIG10(3) BIG10(4) BIG10(5) BIG10(6) BIG10(7) BIG10(8) BIG10(9)
BIG10(10) BIG10(11) BIG10(12) BIG10(13) BIG10(14) BIG10(15) BIG10(16) BIG10(17) BIG10(18) BIG10(19)
BIG10(20) BIG10(21) BIG10(22) BIG10(23) BIG10(24) BIG10(25)
#undef BIG
#define BIG(n) case n: return (void *)z_B##n;
static void *big_zero(int size)
{
	switch (size) {
	BIG(17) BIG(18) BIG(19) BIG10(2) BIG10(3) BIG10(4) BIG10(5) BIG10(6) BIG10(7) BIG10(8) BIG10(9)
	BIG10(10) BIG10(11) BIG10(12) BIG10(13) BIG10(14) BIG10(15) BIG10(16) BIG10(17) BIG10(18) BIG10(19)
	BIG10(20) BIG10(21) BIG10(22) BIG10(23) BIG10(24) BIG10(25)
	}
	return NULL;
}

/* Flattened leaves of a value type: offset, size, float-ness (for the register class). */
typedef struct { int off, size, fp; char code; } Leaf;

static void type_code(MonoType *t, char *buf, int *n, Leaf *leaves, int *nl, int base);

static void struct_code(MonoClass *k, char *buf, int *n, Leaf *leaves, int *nl, int base)
{
	MonoClassField *f;
	void *iter = NULL;
	buf[(*n)++] = '{';
	while ((f = mono_class_get_fields(k, &iter)))
		if (!(mono_field_get_flags(f) & FIELD_STATIC))
			type_code(mono_field_get_type(f), buf, n, leaves, nl,
				  base + mono_field_get_offset(f) - 2 * (int)sizeof(void *));
	buf[(*n)++] = '}';
}

static void type_code(MonoType *t, char *buf, int *n, Leaf *leaves, int *nl, int base)
{
	char c;
	int size = 0, fp = 0;
	if (*n > 200) return;
	if (mono_type_is_byref(t)) { buf[(*n)++] = 'r'; return; }
	switch (mono_type_get_type(t)) {
	case MONO_TYPE_VOID: c = 'v'; break;
	case MONO_TYPE_BOOLEAN: c = 'b'; size = 1; break;
	case MONO_TYPE_I1: case MONO_TYPE_U1: c = 'B'; size = 1; break;
	case MONO_TYPE_I2: case MONO_TYPE_U2: case MONO_TYPE_CHAR: c = 'h'; size = 2; break;
	case MONO_TYPE_I4: case MONO_TYPE_U4: c = 'i'; size = 4; break;
	case MONO_TYPE_I8: case MONO_TYPE_U8: c = 'l'; size = 8; break;
	case MONO_TYPE_R4: c = 'f'; size = 4; fp = 1; break;
	case MONO_TYPE_R8: c = 'd'; size = 8; fp = 1; break;
	case MONO_TYPE_I: case MONO_TYPE_U: case MONO_TYPE_PTR: case MONO_TYPE_FNPTR: c = 'p'; size = 8; break;
	case MONO_TYPE_STRING: c = 's'; size = 8; break;
	case MONO_TYPE_VALUETYPE: case MONO_TYPE_GENERICINST: {
		MonoClass *k = mono_class_from_mono_type(t);
		if (mono_class_is_enum(k)) { type_code(mono_class_enum_basetype(k), buf, n, leaves, nl, base); return; }
		if (mono_class_is_valuetype(k)) { struct_code(k, buf, n, leaves, nl, base); return; }
		c = 'o'; size = 8; break;
	}
	default: c = 'o'; size = 8; break;
	}
	buf[(*n)++] = c;
	if (leaves && size && *nl < 64) leaves[(*nl)++] = (Leaf){ base, size, fp, c };
}

static void *zero_for_struct(MonoClass *k, int *bad)
{
	char buf[256];
	int n = 0, nl = 0, nf = 0, nd = 0;
	Leaf lv[64];
	struct_code(k, buf, &n, lv, &nl, 0);
	int size = mono_class_value_size(k, NULL);
	if (size > 16) { void *f = big_zero(size); if (!f) *bad = size; return f; }
	for (int i = 0; i < nl; i++) { nf += lv[i].code == 'f'; nd += lv[i].code == 'd'; }
	if (nl && nf == nl && nf * 4 == size)
		return nf == 1 ? (void *)z_F1 : nf == 2 ? (void *)z_F2 : nf == 3 ? (void *)z_F3 : (void *)z_F4;
	if (nl && nd == nl && nd * 8 == size) return nd == 1 ? (void *)z_D1 : (void *)z_D2;
	int sse[2] = { 1, 1 }, any[2] = { 0, 0 };
	for (int i = 0; i < nl; i++) {
		int e = lv[i].off / 8;
		if (e > 1) continue;
		any[e] = 1;
		if (!lv[i].fp) sse[e] = 0;
	}
	if (size <= 8) return sse[0] && any[0] ? (void *)z_D1 : (void *)z_I1;
	if (sse[0] && sse[1]) return (void *)z_SS;
	if (sse[0]) return (void *)z_SI;
	if (sse[1]) return (void *)z_IS;
	return (void *)z_II;
}

/* ---- real answers ---- */
static double now(void)
{
	struct timespec t;
	clock_gettime(CLOCK_MONOTONIC, &t);
	return (t.tv_sec - g_start.tv_sec) + (t.tv_nsec - g_start.tv_nsec) / 1e9;
}

static void print_line(const char *prefix, MonoString *s)
{
	char *t = utf8(s);
	printf("%s%s\n", prefix, t ? t : "");
	fflush(stdout);
	if (t) mono_free(t);
}

static const char *log_prefix[] = { "[Info] ", "[Warning] ", "[Error] ", "[Dev] ", "[DevTrace] " };
static void r_log(int32_t type, MonoString *text) { print_line(type >= 0 && type < 5 ? log_prefix[type] : "[Log] ", text); }
static void r_message(MonoString *text) { print_line("[Message] ", text); }
/* As the engine shuts down: Game.OnExiting, then the process ends. */
static void r_exit(void)
{
	MonoClass *game = mono_class_from_name(g_image, "BelroTo.Sdk.Internals", "Game");
	MonoMethod *m = game ? mono_class_get_method_from_name(game, "OnExiting", 0) : NULL;
	MonoObject *exc = NULL;
	if (m) mono_runtime_invoke(m, NULL, NULL, &exc);
	printf("[Engine] exit\n");
	fflush(NULL);
	_exit(0);
}
/* A fatal error is an exception thrown at the caller: the host hands it to Engine.OnUnhandledException
 * and ends the process when no handler takes it. */
static void r_fatal(MonoString *name, MonoString *text)
{
	char *n = utf8(name), *t = utf8(text), msg[4096];
	snprintf(msg, sizeof msg, "%s: %s", n ? n : "", t ? t : "");
	if (n) mono_free(n);
	if (t) mono_free(t);
	mono_raise_exception(mono_exception_from_name_msg(mono_get_corlib(), "System", "Exception", msg));
}
static double r_time(void) { return now(); }

/* "key value" in the engine's command line; a key without a value answers "". */
static MonoString *r_cmdline(MonoString *key)
{
	if (!g_argc) return NULL;
	if (!key) {
		size_t len = 1;
		for (int i = 0; i < g_argc; i++) len += strlen(g_argv[i]) + 1;
		char *line = calloc(1, len);
		for (int i = 0; i < g_argc; i++) { if (i) strcat(line, " "); strcat(line, g_argv[i]); }
		MonoString *r = mstr(line);
		free(line);
		return r;
	}
	char *k = utf8(key);
	MonoString *r = NULL;
	for (int i = 0; i < g_argc; i++)
		if (!strcmp(g_argv[i], k)) {
			const char *v = i + 1 < g_argc ? g_argv[i + 1] : "";
			r = mstr(*v == '-' || *v == '+' ? "" : v);
			break;
		}
	mono_free(k);
	return r;
}

static int32_t r_dedicated(void) { return g_dedicated; }
/* The session the engine keeps: a server once Host succeeds (it always does: no sockets are opened),
 * none after Stop. No connection is made and no player joins. */
static int32_t g_net_mode;
static uint32_t r_net_host(int32_t port, MonoString *pw, MonoString *over, MonoArray *files) { g_net_mode = 2; return 0; }
/* A client once Connect succeeds (it always does: no connection is made), as Host makes a server. */
static uint32_t r_net_connect(MonoString *addr, int32_t port, MonoString *pw, MonoString *over, MonoArray *files) { g_net_mode = 1; return 0; }
static void r_net_stop(void) { g_net_mode = 0; }
static int32_t r_net_mode(void) { return g_net_mode; }
/* In a session the local machine is a player of it: the server's own player (id 0). */
static MonoObject *r_my_player(void)
{
	return g_net_mode ? cached("Network.MyPlayer", mono_class_from_name(g_image, "BelroTo.Sdk.Internals.Network", "Player")) : NULL;
}
/* Player 0 is the server's: on a server its own player, on a client the server it is connected to. */
static MonoObject *r_player_by_id(int32_t id)
{
	if (id != 0 || !g_net_mode) return NULL;
	return cached(g_net_mode == 2 ? "Network.MyPlayer" : "Network.ServerPlayer", mono_class_from_name(g_image, "BelroTo.Sdk.Internals.Network", "Player"));
}
/* A network message holds what was put in it (no bits are kept; nothing is sent): never empty. */
static uint32_t r_msg_size(intptr_t p) { return 1; }
static MonoString *r_user_dir(void) { return mstr(g_user_dir); }
static MonoString *r_version(void) { return mstr(g_version ? g_version : "1.0.0"); }
/* Signed in to Steam: one fixed account. */
static MonoString *r_steam_name(void) { return mstr("Player"); }
static uint64_t r_steam_id(void) { return 76561197960265729ULL; }
static V2i r_ui_size(void) { V2i r = { 1920, 1080 }; return r; }
static V2i r_texture_size(intptr_t p) { V2i r = { 64, 64 }; return r; }
static int32_t r_one(void) { return 1; }
static F2 r_mouse(void) { F2 r = { { g_mouse[0], g_mouse[1] } }; return r; }

static intptr_t r_create(MonoObject *o) { return new_handle(o); }
static intptr_t r_create_handle(void) { return new_handle(NULL); }

static MonoObject *r_get_user(intptr_t p)
{
	pthread_mutex_lock(&lock);
	Obj *e = obj_of(p);
	MonoObject *o = e && e->user ? mono_gchandle_get_target(e->user) : NULL;
	pthread_mutex_unlock(&lock);
	return o;
}

static void r_set_user(intptr_t p, MonoObject *v)
{
	pthread_mutex_lock(&lock);
	Obj *e = obj_of(p);
	if (e) {
		if (e->user) mono_gchandle_free(e->user);
		e->user = v ? mono_gchandle_new(v, 0) : 0;
	}
	pthread_mutex_unlock(&lock);
}

static void r_finalize(intptr_t p, MonoObject *o)
{
	pthread_mutex_lock(&lock);
	Obj *e = obj_of(p);
	if (e && e->live) {
		if (e->obj) mono_gchandle_free(e->obj);
		if (e->user) mono_gchandle_free(e->user);
		e->obj = e->user = 0;
		e->live = 0;
		free(e->models);
		e->models = NULL;
		e->nmodels = 0;
	}
	if (g_focus == p) g_focus = 0;
	pthread_mutex_unlock(&lock);
}

/* An entity keeps the models added to it, in order, each under an id unique in the entity. */
static int64_t r_add_model(intptr_t p, intptr_t model)
{
	pthread_mutex_lock(&lock);
	Obj *e = obj_of(p);
	int64_t id = 0;
	if (e) {
		e->models = realloc(e->models, (e->nmodels + 1) * sizeof(ModelInst));
		e->models[e->nmodels++] = (ModelInst){ id = ++e->model_seq, model };
	}
	pthread_mutex_unlock(&lock);
	return id;
}
static int64_t r_add_model_ref(intptr_t p, intptr_t model, void *transform) { return r_add_model(p, model); }
/* A blueprint's model is a blank one at the blueprint's path; an entity made from it holds that model. */
static MonoObject *blank_cached(const char *key, MonoClass *k);
static const char *asset_key(intptr_t p);
static intptr_t ptr_of(MonoObject *o)
{
	intptr_t h = 0;
	MonoClassField *f = NULL;
	for (MonoClass *c = o ? mono_object_get_class(o) : NULL; c && !f; c = mono_class_get_parent(c))
		f = mono_class_get_field_from_name(c, "_ptr");
	if (f) mono_field_get_value(o, f, &h);
	return h;
}
static MonoObject *r_blueprint_model(intptr_t blueprint, int32_t index)
{
	const char *path = asset_key(blueprint);
	char key[1024];
	snprintf(key, sizeof key, "BelroTo.Sdk.Internals.Model|%s", path && *path != '#' ? path : "/blank");
	return blank_cached(key, mono_class_from_name(g_image, "BelroTo.Sdk.Internals", "Model"));
}
static MonoObject *r_blueprint_entity(intptr_t blueprint, int32_t mode, int32_t physics, void *interactions)
{
	MonoObject *e = make_object(mono_class_from_name(g_image, "BelroTo.Sdk.Internals", "Entity"));
	MonoObject *model = r_blueprint_model(blueprint, 0);
	if (ptr_of(e) && ptr_of(model)) r_add_model(ptr_of(e), ptr_of(model));
	return e;
}
/* An entity keeps the animator set on it (nothing animates it); else it has the blank animator. */
typedef struct { intptr_t entity, animator; } Animated;
static Animated *animated;
static int nanimated;
static void r_set_animator(intptr_t p, intptr_t animator)
{
	pthread_mutex_lock(&lock);
	int i = 0;
	while (i < nanimated && animated[i].entity != p) i++;
	if (i == nanimated) animated = realloc(animated, ++nanimated * sizeof(Animated));
	animated[i] = (Animated){ p, animator };
	pthread_mutex_unlock(&lock);
}
static MonoObject *r_get_animator(intptr_t p)
{
	intptr_t a = 0;
	pthread_mutex_lock(&lock);
	for (int i = 0; i < nanimated; i++) if (animated[i].entity == p) a = animated[i].animator;
	pthread_mutex_unlock(&lock);
	return a ? handle_object(a) : cached("Animator", mono_class_from_name(g_image, "BelroTo.Sdk.Internals", "Animator"));
}
/* Body instances added to an entity get ids unique in the process (no physics runs). */
static int64_t r_add_body(void)
{
	static int64_t seq;
	pthread_mutex_lock(&lock);
	int64_t id = ++seq;
	pthread_mutex_unlock(&lock);
	return id;
}
static int64_t r_add_animated_model(intptr_t p, intptr_t model, int32_t bone, void *transform) { return r_add_model(p, model); }
static ModelInst *model_at(intptr_t p, int32_t i) { Obj *e = obj_of(p); return e && i >= 0 && i < e->nmodels ? &e->models[i] : NULL; }
static int32_t r_model_count(intptr_t p) { Obj *e = obj_of(p); return e ? e->nmodels : 0; }
static MonoObject *r_model_at(intptr_t p, int32_t i) { ModelInst *m = model_at(p, i); return m ? handle_object(m->model) : NULL; }
static int64_t r_model_id(intptr_t p, int32_t i) { ModelInst *m = model_at(p, i); return m ? m->id : 0; }
static void r_set_model(intptr_t p, int32_t i, intptr_t model) { ModelInst *m = model_at(p, i); if (m) m->model = model; }
static int32_t r_find_model(intptr_t p, int64_t id)
{
	Obj *e = obj_of(p);
	for (int i = 0; e && i < e->nmodels; i++) if (e->models[i].id == id) return i;
	return -1;
}
static void r_remove_model(intptr_t p, int32_t i)
{
	Obj *e = obj_of(p);
	if (!model_at(p, i)) return;
	memmove(&e->models[i], &e->models[i + 1], (e->nmodels - i - 1) * sizeof(ModelInst));
	e->nmodels--;
}
static void r_clear_models(intptr_t p) { Obj *e = obj_of(p); if (e) e->nmodels = 0; }

static void r_focus(intptr_t p) { g_focus = p; }
static void r_unfocus(intptr_t p) { if (g_focus == p) g_focus = 0; }
static F2 r_get_pos(intptr_t p) { Obj *e = obj_of(p); F2 r = { { e ? e->pos[0] : 0, e ? e->pos[1] : 0 } }; return r; }
static F2 r_get_size(intptr_t p) { Obj *e = obj_of(p); F2 r = { { e ? e->size[0] : 0, e ? e->size[1] : 0 } }; return r; }
static void r_set_pos(intptr_t p, float *v) { Obj *e = obj_of(p); if (e && v) memcpy(e->pos, v, sizeof e->pos); }
static void r_set_size(intptr_t p, float *v) { Obj *e = obj_of(p); if (e && v) memcpy(e->size, v, sizeof e->size); }

static int32_t r_key_down(int32_t key)
{
	for (int i = 0; i < g_npressed; i++) if (g_pressed[i] == key) return 1;
	return 0;
}
static int32_t r_key_raised(int32_t key)
{
	for (int i = 0; i < g_nraised; i++) if (g_raised[i] == key) return 1;
	return 0;
}
/* A key is clicked on the first frame it is down: it was not down the frame before, or it was
 * released since. */
static int32_t r_key_clicked(int32_t key)
{
	if (!r_key_down(key)) return 0;
	if (r_key_raised(key)) return 1;
	for (int i = 0; i < g_nwas_pressed; i++) if (g_was_pressed[i] == key) return 0;
	return 1;
}

/* The engine's raisers on a wrapper (Window.OnOpened ...); an exception goes on into the caller. */
static void raise0(intptr_t p, const char *name)
{
	MonoObject *o = handle_object(p), *exc = NULL;
	MonoMethod *m = NULL;
	for (MonoClass *c = o ? mono_object_get_class(o) : NULL; c && !m; c = mono_class_get_parent(c))
		m = mono_class_get_method_from_name(c, name, 0);
	if (m) mono_runtime_invoke(m, o, NULL, &exc);
	if (exc) mono_raise_exception((MonoException *)exc);
}
/* A window that was never sized opens at the screen size. */
static void r_open(intptr_t p)
{
	Obj *e = obj_of(p);
	V2i screen = r_ui_size();
	if (e && !e->size[0] && !e->size[1]) { e->size[0] = screen.x; e->size[1] = screen.y; }
	static int seq;
	if (e) e->open = ++seq;
	raise0(p, "OnOpened");
}
static void r_close(intptr_t p) { Obj *e = obj_of(p); if (e) e->open = 0; raise0(p, "OnClosed"); }
/* A window is on top while it is open and no window opened after it is still open. */
static int r_on_top(intptr_t p)
{
	Obj *e = obj_of(p);
	if (!e || !e->open) return 0;
	for (int i = 0; i < nobjs; i++)
		if (objs[i].open > e->open) return 0;
	return 1;
}
/* An entity is seen by every view until its view filter flags are set (kept as the flags it lacks). */
static uint32_t r_view_filter(intptr_t p) { Obj *e = obj_of(p); return e ? ~e->hidden_flags : ~0u; }
static void r_set_view_filter(intptr_t p, uint32_t flags) { Obj *e = obj_of(p); if (e) e->hidden_flags = ~flags; }
/* A text widget keeps the text set on it (a text box: what was typed into it). */
static MonoString *r_get_text(intptr_t p) { Obj *e = obj_of(p); return e && e->text ? mstr(e->text) : NULL; }
static void r_set_text(intptr_t p, MonoString *text)
{
	Obj *e = obj_of(p);
	char *t = utf8(text);
	if (e) { free(e->text); e->text = t ? strdup(t) : NULL; }
	if (t) mono_free(t);
}
/* A widget added to a container is drawn over the ones added before it. */
static void r_add_widget(intptr_t p, intptr_t child) { static int seq; Obj *e = obj_of(child); if (e) { e->parent = p; e->added = ++seq; } }
static void r_remove_widget(intptr_t p, intptr_t child) { Obj *e = obj_of(child); if (e && e->parent == p) e->parent = 0; }
static F2 r_screen_pos(intptr_t p)
{
	F2 r = { { 0, 0 } };
	for (Obj *e = obj_of(p); e; e = obj_of(e->parent)) { r.v[0] += e->pos[0]; r.v[1] += e->pos[1]; }
	return r;
}

static MonoObject *blank_cached(const char *key, MonoClass *k)
{
	g_blank = 1;
	MonoObject *o = cached(key, k);
	g_blank = 0;
	return o;
}

/* A blank model (an asset) has one part whose mesh is a cube of side 2 around the origin: the mod
 * reads model shapes (torch spots on the towers of the main menu's movie). */
typedef struct { float pos[3], normal[3], tangent[3], tangent_dir, uv[2]; uint32_t color; } Vertex;
static const float box_v[8][3] = { {-1,-1,-1}, {1,-1,-1}, {1,1,-1}, {-1,1,-1}, {-1,-1,1}, {1,-1,1}, {1,1,1}, {-1,1,1} };
static const uint32_t box_i[36] = { 0,2,1, 0,3,2, 4,5,6, 4,6,7, 0,1,5, 0,5,4, 2,3,7, 2,7,6, 3,0,4, 3,4,7, 1,2,6, 1,6,5 };
static int is_blank(intptr_t p) { Obj *e = obj_of(p); return e && e->blank; }
/* A model made in code keeps the meshes and materials added to it as parts (alive), answered by part: per LOD, in the
 * order added. Its part count stays 0 as before: copies, removed parts and LODs of such models are not kept. */
typedef struct { intptr_t model; uint32_t mesh, material; int32_t lod; } Part;
static Part *parts;
static int nparts;
static int32_t r_add_part(intptr_t p, int32_t lod, intptr_t mesh, intptr_t material, uint32_t tint)
{
	MonoObject *m = handle_object(mesh), *t = handle_object(material);
	pthread_mutex_lock(&lock);
	int32_t n = 0;
	for (int i = 0; i < nparts; i++) n += parts[i].model == p && parts[i].lod == lod;
	parts = realloc(parts, (nparts + 1) * sizeof(Part));
	parts[nparts++] = (Part){ p, m ? mono_gchandle_new(m, 0) : 0, t ? mono_gchandle_new(t, 0) : 0, lod };
	pthread_mutex_unlock(&lock);
	return n;
}
static Part *part_at(intptr_t p, int32_t lod, int32_t part)
{
	for (int i = 0; i < nparts; i++) if (parts[i].model == p && parts[i].lod == lod && part-- == 0) return &parts[i];
	return NULL;
}
static int32_t r_part_count(intptr_t p, int32_t lod) { return is_blank(p) && lod == 0; }
/* A blank agent action runs from 0 to 1 over one second. */
static float r_blank_one(intptr_t p) { return is_blank(p) ? 1 : 0; }
static MonoObject *r_model_mesh(intptr_t p, int32_t lod, int32_t part)
{
	if (!is_blank(p)) { Part *q = part_at(p, lod, part); return q && q->mesh ? mono_gchandle_get_target(q->mesh) : NULL; }
	return lod == 0 && part == 0
		? blank_cached("blank mesh", mono_class_from_name(g_image, "BelroTo.Sdk.Internals", "Mesh")) : NULL;
}
static MonoObject *r_model_material(intptr_t p, int32_t lod, int32_t part)
{
	if (!is_blank(p)) { Part *q = part_at(p, lod, part); return q && q->material ? mono_gchandle_get_target(q->material) : NULL; }
	return lod == 0 && part == 0
		? blank_cached("blank material", mono_class_from_name(g_image, "BelroTo.Sdk.Internals", "Material")) : NULL;
}
/* The one named model the stand-in holds: the keep, a building (the model Data/ModelExplosionData.json lists), its
 * bounds a box of side 8 round the origin (radius 6.9: the construction demo keeps the models over 2); its mesh is the
 * blank cube. */
static const char *known_model = "/mod/buildings/fortifications/keep/keep";
static void r_model_bounds(intptr_t p, float *min, float *max)
{
	const char *k = asset_key(p);
	float half = k && !strcmp(k, known_model) ? 4 : 1;
	for (int i = 0; is_blank(p) && i < 3; i++) { min[i] = -half; max[i] = half; }
}
static int32_t r_vertex_count(intptr_t p) { return is_blank(p) ? 8 : 0; }
static int32_t r_index_count(intptr_t p) { return is_blank(p) ? 36 : 0; }
static int32_t r_index(intptr_t p, int32_t i) { return is_blank(p) && i >= 0 && i < 36 ? (int32_t)box_i[i] : 0; }
static Vertex r_vertex(intptr_t p, int32_t i)
{
	Vertex v;
	memset(&v, 0, sizeof v);
	if (is_blank(p) && i >= 0 && i < 8) memcpy(v.pos, box_v[i], sizeof v.pos);
	return v;
}
static int32_t r_vertex_next(intptr_t p, int32_t *i) { return ++*i < r_vertex_count(p); }

/* A blank action spans frame 0 to 0: the frame markers the mod reads from an action's metadata all
 * answer "0"; other keys are absent. */
static MonoString *r_metadata(intptr_t p, MonoString *key)
{
	static const char *frames[] = { "ssStart", "ssMiddle", "ssEnd", "end" };
	char *k = utf8(key);
	int hit = 0;
	for (size_t i = 0; k && is_blank(p) && i < sizeof frames / sizeof *frames; i++) hit |= !strcmp(k, frames[i]);
	if (k) mono_free(k);
	return hit ? mstr("0") : NULL;
}

static MonoObject *r_asset_path(MonoReflectionType *type, MonoString *path, MonoBoolean allow_null)
{
	if (!type || !path) return NULL;
	MonoClass *k = mono_class_from_mono_type(mono_reflection_type_get_type(type));
	char *p = utf8(path), key[1024];
	snprintf(key, sizeof key, "%s.%s|%s", mono_class_get_namespace(k), mono_class_get_name(k), p);
	mono_free(p);
	return blank_cached(key, k);
}

/* The one named asset the stand-in holds: the marker blueprint on which the barracks stands its
 * character (a prop of the main menu's map). An asset found by path has a GUID made from its path. */
static const char *known_blueprint = "/mod/x-misc/spawn_point";
typedef struct { uint64_t a, b; } Guid;
static Guid path_guid(const char *s)
{
	Guid g = { 14695981039346656037ULL, 7809847782465536322ULL };
	for (; *s; s++) { g.a = (g.a ^ (unsigned char)*s) * 1099511628211ULL; g.b = (g.b ^ (unsigned char)*s) * 1099511628211ULL; }
	return g;
}
static MonoObject *r_asset_guid(MonoReflectionType *type, Guid guid, MonoBoolean allow_null)
{
	if (!type) return NULL;
	MonoClass *k = mono_class_from_mono_type(mono_reflection_type_get_type(type));
	Guid kg = path_guid(known_blueprint);
	if (kg.a == guid.a && kg.b == guid.b) return r_asset_path(type, mstr(known_blueprint), allow_null);
	char key[256];
	/* An asset looked up by its path before is the asset its GUID names. */
	size_t n = snprintf(key, sizeof key, "%s.%s|", mono_class_get_namespace(k), mono_class_get_name(k));
	for (int i = 0; i < ncache; i++) {
		if (strncmp(cache[i].key, key, n) || cache[i].key[n] == '#') continue;
		Guid pg = path_guid(cache[i].key + n);
		if (pg.a == guid.a && pg.b == guid.b) return mono_gchandle_get_target(cache[i].obj);
	}
	snprintf(key, sizeof key, "%s.%s|#%016llx%016llx", mono_class_get_namespace(k), mono_class_get_name(k),
		 (unsigned long long)guid.a, (unsigned long long)guid.b);
	return blank_cached(key, k);
}

/* No art is authored: an asset folder holds only the known blueprint, when it lies in it, and the
 * assets looked up by path before that lie in it (the props a placeholder map names). */
static MonoArray *r_asset_many(MonoReflectionType *type, MonoString *path, MonoBoolean recursive)
{
	if (!type) return NULL;
	MonoClass *k = mono_class_from_mono_type(mono_reflection_type_get_type(type));
	char *p = utf8(path), prefix[1024];
	size_t m = 0;
	int blueprints = p && !strcmp(mono_class_get_name(k), "Blueprint"), listed = p != NULL, hit = 0;
	MonoObject *found[256];
	if (blueprints) r_asset_path(type, mstr(known_blueprint), 0);
	if (listed) { /* any kind of asset looked up by path before lies in its folder */
		m = snprintf(prefix, sizeof prefix, "%s.%s|%s/", mono_class_get_namespace(k), mono_class_get_name(k), p);
		if (m >= 2 && prefix[m - 2] == '/') prefix[--m] = 0; /* a folder given as "/mod/" or the root "/" */
	}
	for (int i = 0; listed && i < ncache && hit < 256; i++)
		if (!strncmp(cache[i].key, prefix, m) && cache[i].key[m] && (recursive || !strchr(cache[i].key + m, '/')))
			found[hit++] = mono_gchandle_get_target(cache[i].obj);
	if (p) mono_free(p);
	MonoArray *a = mono_array_new(mono_domain_get(), k, hit);
	for (int i = 0; i < hit; i++) mono_array_setref(a, i, found[i]);
	return a;
}

/* The key an asset was looked up by: its path, or '#' and its GUID. */
static const char *asset_key(intptr_t p)
{
	MonoObject *o = handle_object(p);
	for (int i = 0; o && i < ncache; i++)
		if (mono_gchandle_get_target(cache[i].obj) == o && strchr(cache[i].key, '|')) return strchr(cache[i].key, '|') + 1;
	return NULL;
}
static MonoString *r_asset_get_path(intptr_t p) { const char *k = asset_key(p); return k && *k != '#' ? mstr(k) : NULL; }
static Guid r_asset_get_guid(intptr_t p)
{
	const char *k = asset_key(p);
	Guid g = { 0, 0 };
	if (k && *k != '#') return path_guid(k);
	if (k) sscanf(k + 1, "%16llx%16llx", (unsigned long long *)&g.a, (unsigned long long *)&g.b);
	return g;
}

/* The world's bounds as World.Create sets them: the scene's bounding volume. */
static float g_bounds[6];
static void r_world_create(float *min, float *max) { memcpy(g_bounds, min, 3 * sizeof(float)); memcpy(g_bounds + 3, max, 3 * sizeof(float)); }
static void r_scene_bounds(intptr_t p, float *min, float *max) { memcpy(min, g_bounds, 3 * sizeof(float)); memcpy(max, g_bounds + 3, 3 * sizeof(float)); }

/* The terrain the scene made: its tile count, tile size and offset. */
static V2i g_tiles;
static float g_tile_size;
static F2 g_terrain_offset;
/* Its tiles (below). */
typedef struct { intptr_t h; V2i at; int32_t res; float *height; } TTile;
static TTile *ttiles;
static int nttiles;
static MonoObject *r_create_terrain(intptr_t scene, V2i *tiles, float size, F2 *offset)
{
	g_tiles = *tiles;
	for (int i = 0; i < nttiles; i++) free(ttiles[i].height);
	nttiles = 0;
	g_tile_size = size;
	g_terrain_offset = *offset;
	return cached("Scene.Terrain", mono_class_from_name(g_image, "BelroTo.Sdk.Internals", "Terrain"));
}
static V2i r_terrain_tiles(intptr_t p) { return g_tiles; }

/* The terrain's tiles, as the mod made them: coordinates, resolution and heights (row by row),
 * which the terrain painter reads and writes. A new terrain starts with none. */
static TTile *ttile_of(intptr_t h) { for (int i = 0; i < nttiles; i++) if (ttiles[i].h == h) return &ttiles[i]; return NULL; }
static TTile *ttile_at(V2i *c) { for (int i = 0; c && i < nttiles; i++) if (ttiles[i].at.x == c->x && ttiles[i].at.y == c->y) return &ttiles[i]; return NULL; }
static intptr_t r_tile_create(MonoObject *o, intptr_t terrain, V2i *at, int32_t res, intptr_t material, MonoArray *physics, MonoArray *heights, MonoArray *materials)
{
	ttiles = realloc(ttiles, ++nttiles * sizeof *ttiles);
	TTile *t = &ttiles[nttiles - 1];
	V2i zero = { 0, 0 };
	t->h = new_handle(o);
	t->at = at ? *at : zero;
	t->res = res > 0 ? res : 0;
	t->height = calloc((size_t)t->res * t->res + 1, sizeof(float));
	size_t n = heights ? mono_array_length(heights) : 0;
	if (n > (size_t)t->res * t->res) n = (size_t)t->res * t->res;
	if (n) memcpy(t->height, mono_array_addr(heights, float, 0), n * sizeof(float));
	return t->h;
}
static float *ttile_px(intptr_t p, V2i *c)
{
	TTile *t = ttile_of(p);
	return t && c && c->x >= 0 && c->y >= 0 && c->x < t->res && c->y < t->res ? &t->height[(size_t)c->y * t->res + c->x] : NULL;
}
static V2i r_tile_coords(intptr_t p) { TTile *t = ttile_of(p); V2i z = { 0, 0 }; return t ? t->at : z; }
static int32_t r_tile_res(intptr_t p) { TTile *t = ttile_of(p); return t ? t->res : 0; }
static float r_tile_height(intptr_t p, V2i *c) { float *f = ttile_px(p, c); return f ? *f : 0; }
static void r_tile_set_height(intptr_t p, V2i *c, float v) { float *f = ttile_px(p, c); if (f) *f = v; }
static void r_tile_set_heights(intptr_t p, MonoArray *a)
{
	TTile *t = ttile_of(p);
	if (!t || !a) return;
	size_t n = mono_array_length(a);
	if (n > (size_t)t->res * t->res) n = (size_t)t->res * t->res;
	if (n) memcpy(t->height, mono_array_addr(a, float, 0), n * sizeof(float));
}
static int32_t r_has_tile(intptr_t terrain, V2i *c) { return ttile_at(c) != NULL; }
/* The terrain's height at a place: its tile's nearest height point, as TerrainPixel maps them
 * (none where no tile lies). */
static int terrain_height(float x, float y, float *h)
{
	x -= g_terrain_offset.v[0];
	y -= g_terrain_offset.v[1];
	V2i c = { (int)floorf(x / g_tile_size), (int)floorf(y / g_tile_size) };
	TTile *t = ttile_at(&c);
	if (!t) return 0;
	float per = (t->res - 1) / g_tile_size;
	V2i px = { (int)lroundf((x - c.x * g_tile_size) * per), (int)lroundf((y - c.y * g_tile_size) * per) };
	*h = t->height[(size_t)px.y * t->res + px.x];
	return 1;
}
/* A ray (its direction as long as the ray) meets the terrain where it first reaches the tiles'
 * heights from above (or on) them, walked in steps of a quarter of the height points' spacing
 * over the terrain's extent; props and agents are not met. A query meets it when its filter's mask
 * asks for the terrain (bit 2, the mod's PhysicsObjectFlags.Terrain) or for anything (0). The hit
 * holds the position (RaycastFlags.Position) and no entity or body. */
static int32_t r_raycast(intptr_t scene, float *o, float *d, int32_t flags, uint32_t *filter, void *hit)
{
	if ((filter[1] && !(filter[1] & 4)) || !nttiles) return 0;
	float lo = 0, hi = 1, h;
	for (int a = 0; a < 2; a++) {
		float min = g_terrain_offset.v[a], max = min + (a ? g_tiles.y : g_tiles.x) * g_tile_size;
		if (!d[a] && (o[a] < min || o[a] > max)) return 0;
		if (!d[a]) continue;
		float f0 = (min - o[a]) / d[a], f1 = (max - o[a]) / d[a];
		if (f0 > f1) { float f = f0; f0 = f1; f1 = f; }
		if (f0 > lo) lo = f0;
		if (f1 < hi) hi = f1;
	}
	float step = g_tile_size / (ttiles[0].res - 1) / 4 / sqrtf(d[0] * d[0] + d[1] * d[1] + d[2] * d[2]);
	int above = 0;
	for (float f = lo; f <= hi; f += step) {
		float p[3] = { o[0] + d[0] * f, o[1] + d[1] * f, o[2] + d[2] * f };
		if (!terrain_height(p[0], p[1], &h)) continue;
		if (p[2] >= h) above = 1;
		if (p[2] > h || !above) continue;
		MonoClass *k = mono_class_from_name(g_image, "BelroTo.Sdk.Internals", "RaycastHit");
		int32_t position = 1, header = 2 * sizeof(void *);
		memset(hit, 0, mono_class_value_size(k, NULL));
		memcpy((char *)hit + mono_field_get_offset(mono_class_get_field_from_name(k, "Position")) - header, p, sizeof p);
		memcpy((char *)hit + mono_field_get_offset(mono_class_get_field_from_name(k, "Flags")) - header, &position, sizeof position);
		return 1;
	}
	return 0;
}
static MonoObject *r_get_tile(intptr_t terrain, V2i *c) { TTile *t = ttile_at(c); return t ? handle_object(t->h) : NULL; }
static float r_terrain_tile_size(intptr_t p) { return g_tile_size; }
static F2 r_terrain_offset(intptr_t p) { return g_terrain_offset; }

/* Props and agents spawned in the world, by id (one id space): their place, blueprint or creature,
 * and entity. Kind 0 is a prop, 1 an agent, 2 a local agent. */
typedef struct { uint32_t obj, asset, entity; int live, kind; B40 t; double played[4]; float duration[4]; int dead; int player; } Placed;
static Placed *placed;
static int nplaced;
static Placed *placed_of(int32_t id) { return id >= 0 && id < nplaced && placed[id].live ? &placed[id] : NULL; }
static MonoObject *target(uint32_t h) { return h ? mono_gchandle_get_target(h) : NULL; }
static MonoObject *spawn(const char *cls, int kind, B40 *t, intptr_t asset)
{
	MonoClass *k = mono_class_from_name(g_image, "BelroTo.Sdk.Internals", cls), *g = k;
	MonoObject *o = mono_object_new(mono_domain_get(), k), *a = handle_object(asset);
	MonoObject *e = make_object(mono_class_from_name(g_image, "BelroTo.Sdk.Internals", "Entity"));
	int32_t id = nplaced;
	while (g && strcmp(mono_class_get_name(g), "GameObject")) g = mono_class_get_parent(g);
	if (g) mono_field_set_value(o, mono_class_get_field_from_name(g, "_id"), &id);
	placed = realloc(placed, ++nplaced * sizeof *placed);
	placed[id] = (Placed){ mono_gchandle_new(o, 0), a ? mono_gchandle_new(a, 0) : 0, e ? mono_gchandle_new(e, 0) : 0, 1, kind, *t };
	return o;
}
static int32_t iterate(int32_t *id, int kind)
{
	for (int32_t i = *id + 1; i < nplaced; i++) if (placed[i].live && placed[i].kind == kind) { *id = i; return 1; }
	return 0;
}
static MonoObject *r_spawn_prop(B40 *t, intptr_t bp) { return spawn("Prop", 0, t, bp); }
static MonoObject *r_spawn_agent(B40 *t, intptr_t creature, int32_t local) { return spawn("Agent", local ? 2 : 1, t, creature); }
static int32_t r_iterate_prop(int32_t *id) { return iterate(id, 0); }
static int32_t r_iterate_agent(int32_t *id) { return iterate(id, 1); }
static int32_t r_iterate_local_agent(int32_t *id) { return iterate(id, 2); }
static MonoObject *r_placed(int32_t id) { Placed *r = placed_of(id); return r ? target(r->obj) : NULL; }
static B40 r_placed_pos(int32_t id) { Placed *r = placed_of(id); B40 z = z_B40(); return r ? r->t : z; }
static void r_placed_set_pos(int32_t id, B40 *t) { Placed *r = placed_of(id); if (r && t) r->t = *t; }
static MonoObject *r_placed_asset(int32_t id) { Placed *r = placed_of(id); return r ? target(r->asset) : NULL; }
static MonoObject *r_placed_entity(int32_t id) { Placed *r = placed_of(id); return r ? target(r->entity) : NULL; }
/* A removed prop or agent is no longer valid: its Id reads -1. */
static void unplace(Placed *r)
{
	MonoObject *o = target(r->obj);
	MonoClass *g = o ? mono_object_get_class(o) : NULL;
	int32_t none = -1;
	while (g && strcmp(mono_class_get_name(g), "GameObject")) g = mono_class_get_parent(g);
	if (g) mono_field_set_value(o, mono_class_get_field_from_name(g, "_id"), &none);
	r->live = 0;
}
static void r_placed_remove(int32_t id, int32_t keep) { Placed *r = placed_of(id); if (r) unplace(r); }
/* An agent's action per channel runs from 0 to 1 over its duration from the time it was played (no
 * animation runs), on the frames' clock (below); a progress set moves that time. A channel nothing
 * was played on stays at 0. */
static double g_frames_time;
static int32_t r_play_action(int32_t id, int32_t ch, intptr_t action, int32_t mode, float speed, float weight, float progress)
{
	Placed *r = placed_of(id);
	if (r && ch >= 0 && ch < 4) { r->played[ch] = g_frames_time; r->duration[ch] = r_blank_one(action); }
	return r != NULL;
}
static float r_action_progress(int32_t id, int32_t ch)
{
	Placed *r = placed_of(id);
	float p = r && ch >= 0 && ch < 4 && r->duration[ch] ? (g_frames_time - r->played[ch]) / r->duration[ch] : 0;
	return p < 1 ? p : 1;
}
static void r_set_action_progress(int32_t id, int32_t ch, float v) { Placed *r = placed_of(id); if (r && ch >= 0 && ch < 4) r->played[ch] = g_frames_time - v * r->duration[ch]; }
/* A spawned agent is alive until it dies. */
static int32_t r_agent_alive(int32_t id) { Placed *r = placed_of(id); return r && !r->dead; }
static void r_agent_die(int32_t id) { Placed *r = placed_of(id); if (r) r->dead = 1; }
/* The player an agent is controlled by (kept as id + 1; 0: none), and a player's agent. */
static MonoObject *r_player_by_id(int32_t id);
static void r_agent_set_player(int32_t id, int32_t player) { Placed *r = placed_of(id); if (r) r->player = player + 1; }
static MonoObject *r_agent_player(int32_t id) { Placed *r = placed_of(id); return r && r->player ? r_player_by_id(r->player - 1) : NULL; }
static MonoObject *r_player_agent(int32_t player)
{
	for (int i = 0; i < nplaced; i++)
		if (placed[i].live && placed[i].kind && placed[i].player == player + 1) return target(placed[i].obj);
	return NULL;
}
static void clear(int kind, int kind2) { for (int i = 0; i < nplaced; i++) if (placed[i].live && (placed[i].kind == kind || placed[i].kind == kind2)) unplace(&placed[i]); }
static void r_clear_props(void) { clear(0, 0); }
static void r_clear_agents(void) { clear(1, 2); }
static void r_clear_world(void) { clear(0, 0); clear(1, 2); }

/* The view keeps the camera the code sets: its transform (rotation x y z w, translation, scale) and its
 * vertical aperture in degrees. */
static float g_camera[10] = { 0, 0, 0, 1, 0, 0, 0, 1, 1, 1 }, g_aperture = 90;
static void r_set_camera(intptr_t p, float *t, float aperture, float near, float far) { memcpy(g_camera, t, sizeof g_camera); g_aperture = aperture; }
/* v rotated by the quaternion q (x y z w). */
static void rotate(const float *q, const float *v, float *out)
{
	float t[3] = { 2 * (q[1] * v[2] - q[2] * v[1]), 2 * (q[2] * v[0] - q[0] * v[2]), 2 * (q[0] * v[1] - q[1] * v[0]) };
	for (int i = 0; i < 3; i++) out[i] = v[i] + q[3] * t[i] + q[(i + 1) % 3] * t[(i + 2) % 3] - q[(i + 2) % 3] * t[(i + 1) % 3];
}
/* The ray from the camera through a point of the screen (0..1 of its size, from the top left): a
 * transform at the camera whose forward (y) points along the ray, the camera's rotation turned
 * onto it. */
static B40 r_unproject(intptr_t p, float *at)
{
	static const float axes[3][3] = { { 1, 0, 0 }, { 0, 1, 0 }, { 0, 0, 1 } };
	V2i screen = r_ui_size();
	float right[3], forward[3], up[3], d[3], q[4], r[10], n = 0;
	float tan_y = tanf(g_aperture * (float)M_PI / 360), tan_x = tan_y * screen.x / screen.y;
	rotate(g_camera, axes[0], right);
	rotate(g_camera, axes[1], forward);
	rotate(g_camera, axes[2], up);
	for (int i = 0; i < 3; i++) d[i] = forward[i] + (2 * at[0] - 1) * tan_x * right[i] + (1 - 2 * at[1]) * tan_y * up[i];
	for (int i = 0; i < 3; i++) n += d[i] * d[i];
	for (int i = 0; i < 3; i++) d[i] /= sqrtf(n);
	/* The turn from the camera's forward onto the ray (cross and 1 + dot, normalised), then the camera's. */
	float turn[4] = { forward[1] * d[2] - forward[2] * d[1], forward[2] * d[0] - forward[0] * d[2], forward[0] * d[1] - forward[1] * d[0],
			  1 + forward[0] * d[0] + forward[1] * d[1] + forward[2] * d[2] };
	n = sqrtf(turn[0] * turn[0] + turn[1] * turn[1] + turn[2] * turn[2] + turn[3] * turn[3]);
	for (int i = 0; i < 4; i++) turn[i] /= n;
	const float *c = g_camera;
	q[3] = turn[3] * c[3] - turn[0] * c[0] - turn[1] * c[1] - turn[2] * c[2];
	for (int i = 0; i < 3; i++) q[i] = turn[3] * c[i] + c[3] * turn[i] + turn[(i + 1) % 3] * c[(i + 2) % 3] - turn[(i + 2) % 3] * c[(i + 1) % 3];
	memcpy(r, q, sizeof q);
	memcpy(r + 4, g_camera + 4, 3 * sizeof(float));
	r[7] = r[8] = r[9] = 1;
	B40 b;
	memcpy(&b, r, sizeof b);
	return b;
}
/* A blank animator: every bone the root's child, at the identity. */
static B40 r_identity(intptr_t p, int32_t bone) { float t[10] = { 0, 0, 0, 1, 0, 0, 0, 1, 1, 1 }; B40 b; memcpy(&b, t, sizeof b); return b; }

static MonoObject *r_asset_copy(intptr_t p)
{
	MonoObject *o = handle_object(p);
	return o ? make_object(mono_object_get_class(o)) : NULL;
}

/* Methods whose answer is an object of their return class: a new one per call, or one for all. */
#define NSLOTS 32
static MonoClass *slot_class[NSLOTS];
static int slot_single[NSLOTS];
static const char *slot_name[NSLOTS];
static MonoObject *slot_call(int i)
{
	return slot_single[i] ? cached(slot_name[i], slot_class[i]) : make_object(slot_class[i]);
}
#define SLOT(i) static MonoObject *slot_##i(void) { return slot_call(i); }
#define SLOTS8(a) SLOT(a##0) SLOT(a##1) SLOT(a##2) SLOT(a##3) SLOT(a##4) SLOT(a##5) SLOT(a##6) SLOT(a##7)
SLOT(0) SLOT(1) SLOT(2) SLOT(3) SLOT(4) SLOT(5) SLOT(6) SLOT(7) SLOT(8) SLOT(9)
SLOT(10) SLOT(11) SLOT(12) SLOT(13) SLOT(14) SLOT(15) SLOT(16) SLOT(17) SLOT(18) SLOT(19)
SLOT(20) SLOT(21) SLOT(22) SLOT(23) SLOT(24) SLOT(25) SLOT(26) SLOT(27) SLOT(28) SLOT(29)
SLOT(30) SLOT(31)
static void *slot_fn[NSLOTS] = {
	slot_0, slot_1, slot_2, slot_3, slot_4, slot_5, slot_6, slot_7, slot_8, slot_9,
	slot_10, slot_11, slot_12, slot_13, slot_14, slot_15, slot_16, slot_17, slot_18, slot_19,
	slot_20, slot_21, slot_22, slot_23, slot_24, slot_25, slot_26, slot_27, slot_28, slot_29,
	slot_30, slot_31 };
static int nslots;

#define SINGLE ((void *)1)
#define NEW ((void *)2)
/* Class "*" matches any class (then a differing signature is passed over silently). */
/* A SINGLE answer is one object per method, or per key when one is given (a getter and its creator);
 * a NEW answer is a fresh blank object of the return class per call. */
static const struct { const char *cls, *name, *sig; void *fn; const char *key; } answers[] = {
	{ "Engine", "INTL_Log", "v:is", r_log },
	{ "Engine", "INTL_Fatal", "v:ss", r_fatal },
	{ "Engine", "INTL_Exit", "v:", r_exit },
	{ "Engine", "INTL_GetAppTime", "d:", r_time },
	{ "Engine", "INTL_GetCommandLine", "s:s", r_cmdline },
	{ "Engine", "INTL_GetSteamName", "s:", r_steam_name },
	{ "Engine", "INTL_GetSteamId", "l:", r_steam_id },
	{ "World", "INTL_GetTime", "d:", r_time },
	{ "World", "INTL_GetWindow", "o:", SINGLE },
	{ "World", "INTL_GetScene", "o:", SINGLE },
	{ "World", "INTL_GetView", "o:", SINGLE },
	{ "ModelWidget", "INTL_GetView", "o:p", NEW },
	{ "Scene", "INTL_GetTerrain", "o:p", SINGLE, "Scene.Terrain" },
	{ "World", "INTL_Create", "v:rr", r_world_create },
	{ "Scene", "INTL_GetBoundingVolume", "v:prr", r_scene_bounds },
	{ "Scene", "INTL_CreateTerrain", "o:prfr", r_create_terrain },
	{ "Terrain", "INTL_GetNumTiles", "{ii}:p", r_terrain_tiles },
	{ "Terrain", "INTL_GetTileSize", "f:p", r_terrain_tile_size },
	{ "Terrain", "INTL_GetOffset", "{ff}:p", r_terrain_offset },
	{ "Terrain", "INTL_HasTile", "b:pr", r_has_tile },
	{ "Terrain", "INTL_GetTile", "o:pr", r_get_tile },
	{ "TerrainTile", "INTL_Create", "p:opripooo", r_tile_create },
	{ "TerrainTile", "INTL_GetCoords", "{ii}:p", r_tile_coords },
	{ "TerrainTile", "INTL_GetResolution", "i:p", r_tile_res },
	{ "TerrainTile", "INTL_GetHeight", "f:pr", r_tile_height },
	{ "TerrainTile", "INTL_SetHeight", "v:prf", r_tile_set_height },
	{ "TerrainTile", "INTL_SetAllHeights", "v:po", r_tile_set_heights },
	{ "Game", "INTL_Message", "v:si", r_message },
	{ "Game", "INTL_IsDedicatedServer", "b:", r_dedicated },
	{ "Network", "INTL_Host", "i:isso", r_net_host },
	{ "Network", "INTL_Connect", "i:sisso", r_net_connect },
	{ "Network", "INTL_Stop", "v:", r_net_stop },
	{ "Network", "INTL_GetMode", "i:", r_net_mode },
	{ "Network", "INTL_GetMyPlayer", "o:", r_my_player },
	{ "Message", "INTL_GetSize", "i:p", r_msg_size },
	{ "Network", "INTL_GetPlayerById", "o:i", r_player_by_id },
	{ "Player", "INTL_GetName", "s:i", r_steam_name },
	{ "Game", "INTL_GetUserDirectoryPath", "s:", r_user_dir },
	{ "Game", "INTL_GetReleaseVersion", "s:", r_version },
	{ "UI", "INTL_GetSize", "{ii}:", r_ui_size },
	{ "UI", "INTL_GetMousePosition", "{ff}:", r_mouse },
	{ "ScriptingObject", "INTL_GetUserData", "o:p", r_get_user },
	{ "ScriptingObject", "INTL_SetUserData", "v:po", r_set_user },
	{ "ScriptingObject", "INTL_Finalize", "v:po", r_finalize },
	{ "Assets", "INTL_GetFromPath", "o:osb", r_asset_path },
	{ "Assets", "INTL_GetFromGuid", "o:o{ihhBBBBBBBB}b", r_asset_guid },
	{ "Assets", "INTL_GetMany", "o:osb", r_asset_many },
	{ "Assets", "INTL_CreateCopy", "o:p", r_asset_copy },
	{ "Asset", "INTL_GetMetadata", "s:ps", r_metadata },
	{ "Asset", "INTL_GetPath", "s:p", r_asset_get_path },
	{ "Asset", "INTL_GetGuid", "{ihhBBBBBBBB}:p", r_asset_get_guid },
	{ "World", "INTL_SpawnProp", "o:rp", r_spawn_prop },
	{ "World", "INTL_IterateProp", "b:r", r_iterate_prop },
	{ "World", "INTL_GetPropById", "o:i", r_placed },
	{ "World", "INTL_ClearProps", "v:", r_clear_props },
	{ "World", "INTL_SpawnAgent", "o:rpb", r_spawn_agent },
	{ "World", "INTL_IterateAgent", "b:r", r_iterate_agent },
	{ "World", "INTL_GetAgentById", "o:i", r_placed },
	{ "World", "INTL_IterateLocalAgent", "b:r", r_iterate_local_agent },
	{ "World", "INTL_GetLocalAgentById", "o:i", r_placed },
	{ "World", "INTL_ClearAgents", "v:", r_clear_agents },
	{ "World", "INTL_Clear", "v:", r_clear_world },
	{ "Prop", "INTL_GetBlueprint", "o:i", r_placed_asset },
	{ "*", "INTL_GetPosition", "{{ffff}{fff}{fff}}:i", r_placed_pos },
	{ "*", "INTL_SetPosition", "v:ir", r_placed_set_pos },
	{ "*", "INTL_GetEntity", "o:i", r_placed_entity },
	{ "*", "INTL_Remove", "v:ib", r_placed_remove },
	{ "Agent", "INTL_PlayAction", "b:iipifff", r_play_action },
	{ "Agent", "INTL_GetActionProgress", "f:ii", r_action_progress },
	{ "Agent", "INTL_SetActionProgress", "v:iif", r_set_action_progress },
	{ "Agent", "INTL_IsAlive", "b:i", r_agent_alive },
	{ "Agent", "INTL_Die", "v:i", r_agent_die },
	{ "Agent", "INTL_SetPlayer", "v:ii", r_agent_set_player },
	{ "Agent", "INTL_GetPlayer", "o:i", r_agent_player },
	{ "Player", "INTL_GetAgent", "o:i", r_player_agent },
	{ "Body", "INTL_GetShape", "o:pi", SINGLE },
	{ "Animator", "INTL_GetBoneLocalTransform", "{{ffff}{fff}{fff}}:pi", r_identity },
	{ "Animator", "INTL_GetBoneTransform", "{{ffff}{fff}{fff}}:pi", r_identity },
	{ "View", "INTL_SetCamera", "v:prfff", r_set_camera },
	{ "View", "INTL_Unproject", "{{ffff}{fff}{fff}}:pr", r_unproject },
	{ "Scene", "INTL_Raycast", "b:prrirr", r_raycast },
	{ "Entity", "INTL_AddBodyInstance", "{l}:pprir", r_add_body },
	{ "Entity", "INTL_AddAnimatedBodyInstance", "{l}:ppirir", r_add_body },
	{ "Entity", "INTL_GetLightInstanceLight", "o:pi", NEW },
	{ "Blueprint", "INTL_CreateEntity", "o:piir", r_blueprint_entity },
	{ "Blueprint", "INTL_GetModel", "o:pi", r_blueprint_model },
	{ "Entity", "INTL_SetAnimator", "v:pp", r_set_animator },
	{ "Entity", "INTL_GetAnimator", "o:p", r_get_animator },
	{ "Entity", "INTL_AddModelInstance", "{l}:ppr", r_add_model_ref },
	{ "Entity", "INTL_AddAnimatedModelInstance", "{l}:ppir", r_add_animated_model },
	{ "Entity", "INTL_GetModelInstanceCount", "i:p", r_model_count },
	{ "Entity", "INTL_GetModelInstanceModel", "o:pi", r_model_at },
	{ "Entity", "INTL_GetModelInstanceId", "{l}:pi", r_model_id },
	{ "Entity", "INTL_SetModelInstanceModel", "v:pip", r_set_model },
	{ "Entity", "INTL_FindModelInstance", "i:p{l}", r_find_model },
	{ "Entity", "INTL_RemoveModelInstance", "v:pi", r_remove_model },
	{ "Entity", "INTL_ClearModelInstances", "v:p", r_clear_models },
	{ "Entity", "INTL_GetViewFilterFlags", "i:p", r_view_filter },
	{ "Entity", "INTL_SetViewFilterFlags", "v:pi", r_set_view_filter },
	{ "Model", "INTL_AddPart", "i:pippi", r_add_part },
	{ "Model", "INTL_GetPartCount", "i:pi", r_part_count },
	{ "Model", "INTL_GetMesh", "o:pii", r_model_mesh },
	{ "Model", "INTL_GetMaterial", "o:pii", r_model_material },
	{ "Model", "INTL_GetBoundingVolume", "v:prr", r_model_bounds },
	{ "MeshVertexCollection", "INTL_GetCount", "i:p", r_vertex_count },
	{ "MeshVertexCollection", "INTL_Get", "{{fff}{fff}{fff}f{ff}i}:pi", r_vertex },
	{ "MeshVertexEnumerator", "INTL_MoveNext", "b:pr", r_vertex_next },
	{ "MeshVertexEnumerator", "INTL_GetCurrent", "{{fff}{fff}{fff}f{ff}i}:pi", r_vertex },
	{ "MeshIndexCollection", "INTL_GetCount", "i:p", r_index_count },
	{ "MeshIndexCollection", "INTL_Get", "i:pi", r_index },
	{ "Font", "INTL_GetMaterial", "o:p", SINGLE },
	{ "Material", "INTL_GetTextureCount", "i:p", r_one },
	{ "Material", "INTL_GetTexture", "o:pi", SINGLE },
	{ "AgentAction", "INTL_GetAnimation", "o:p", SINGLE },
	{ "AgentAction", "INTL_GetSkeleton", "o:p", SINGLE },
	{ "AgentAction", "INTL_GetEndTime", "f:p", r_blank_one },
	{ "AgentAction", "INTL_GetDuration", "f:p", r_blank_one },
	{ "Texture", "INTL_GetSize", "{ii}:p", r_texture_size },
	{ "Input", "INTL_KeyDown", "b:i", r_key_down },
	{ "Input", "INTL_KeyClicked", "b:i", r_key_clicked },
	{ "Input", "INTL_KeyRaised", "b:i", r_key_raised },
	{ "Window", "INTL_Open", "v:p", r_open },
	{ "TextWidget", "INTL_GetText", "s:p", r_get_text },
	{ "TextWidget", "INTL_SetText", "v:ps", r_set_text },
	{ "Window", "INTL_Close", "v:p", r_close },
	{ "Window", "INTL_GetOnTop", "b:p", r_on_top },
	{ "ContainerWidget", "INTL_AddWidget", "v:pp", r_add_widget },
	{ "ContainerWidget", "INTL_RemoveWidget", "v:pp", r_remove_widget },
	{ "Widget", "INTL_GetScreenPosition", "{ff}:p", r_screen_pos },
	{ "*", "INTL_ObtainFocus", "v:p", r_focus },
	{ "*", "INTL_LoseFocus", "v:p", r_unfocus },
	{ "*", "INTL_GetPosition", "{ff}:p", r_get_pos },
	{ "*", "INTL_SetPosition", "v:pr", r_set_pos },
	{ "*", "INTL_GetSize", "{ff}:p", r_get_size },
	{ "*", "INTL_SetSize", "v:pr", r_set_size },
};

static void *answer_for(MonoMethod *m, MonoClass *k, const char *cls, const char *name, const char *sig, const char *full)
{
	for (size_t i = 0; i < sizeof answers / sizeof *answers; i++) {
		int any = !strcmp(answers[i].cls, "*");
		if (strcmp(answers[i].name, name) || (!any && strcmp(answers[i].cls, cls))) continue;
		if (strcmp(answers[i].sig, sig)) {
			if (!any) fprintf(stderr, "enginestandin: %s has signature %s, expected %s: answers by return kind\n", full, sig, answers[i].sig);
			continue;
		}
		if (answers[i].fn != SINGLE && answers[i].fn != NEW) return answers[i].fn;
		if (nslots == NSLOTS) break;
		slot_class[nslots] = mono_class_from_mono_type(mono_signature_get_return_type(mono_method_signature(m)));
		slot_single[nslots] = answers[i].fn == SINGLE;
		slot_name[nslots] = strdup(answers[i].key ? answers[i].key : full);
		return slot_fn[nslots++];
	}
	return NULL;
}

static void *zero_for(MonoMethod *m, const char *name, const char *sig, const char *full)
{
	MonoType *rt = mono_signature_get_return_type(mono_method_signature(m));
	int create = !strncmp(name, "INTL_Create", 11);
	switch (sig[0]) {
	case 'v': return z_void;
	case 'f': return z_float;
	case 'd': return z_double;
	case 'p':
		if (create) return sig[2] == 'o' ? (void *)r_create : (void *)r_create_handle;
		return z_ptr;
	case 'o': case 's': {
		MonoClass *k = sig[0] == 'o' ? mono_class_from_mono_type(rt) : NULL;
		if (create && k && nslots < NSLOTS && !(mono_class_get_flags(k) & (TYPE_ABSTRACT | TYPE_INTERFACE))
		    && mono_type_get_type(rt) == MONO_TYPE_CLASS) {
			slot_class[nslots] = k;
			slot_name[nslots] = strdup(full);
			return slot_fn[nslots++];
		}
		return z_ptr;
	}
	case '{': {
		int bad = 0;
		void *f = zero_for_struct(mono_class_from_mono_type(rt), &bad);
		if (!f) fprintf(stderr, "enginestandin: %s returns a struct of %d bytes: left unbound\n", full, bad);
		return f;
	}
	default: return z_int;
	}
}

static void class_name(MonoClass *k, char *buf, size_t len)
{
	MonoClass *outer = mono_class_get_nesting_type(k);
	if (outer) {
		class_name(outer, buf, len);
		snprintf(buf + strlen(buf), len - strlen(buf), "/%s", mono_class_get_name(k));
	} else if (*mono_class_get_namespace(k))
		snprintf(buf, len, "%s.%s", mono_class_get_namespace(k), mono_class_get_name(k));
	else
		snprintf(buf, len, "%s", mono_class_get_name(k));
}

/* ---- API for the host (P/Invoke) ---- */

/* argv: the engine's command line (what INTL_GetCommandLine sees). */
void enginestandin_configure(int argc, char **argv, const char *user_dir, int dedicated, const char *version)
{
	for (int i = 0; i < g_argc; i++) free(g_argv[i]);
	free(g_argv);
	g_argv = calloc(argc + 1, sizeof(char *));
	for (int i = 0; i < argc; i++) g_argv[i] = strdup(argv[i]);
	g_argc = argc;
	free(g_user_dir);
	g_user_dir = user_dir ? strdup(user_dir) : NULL;
	free(g_version);
	g_version = version ? strdup(version) : NULL;
	g_dedicated = dedicated;
}

static int bind_image(const char *assembly_name);

/* Binds the INTL_ internal calls of a loaded assembly; returns how many, or -1 when it is not loaded. */
int enginestandin_bind(const char *assembly_name)
{
	void *stackdata, *cookie = mono_threads_enter_gc_unsafe_region(&stackdata);
	int bound = bind_image(assembly_name);
	mono_threads_exit_gc_unsafe_region(cookie, &stackdata);
	return bound;
}

static int bind_image(const char *assembly_name)
{
	static int init;
	if (!init) {
		pthread_mutexattr_t a;
		pthread_mutexattr_init(&a);
		pthread_mutexattr_settype(&a, PTHREAD_MUTEX_RECURSIVE);
		pthread_mutex_init(&lock, &a);
		clock_gettime(CLOCK_MONOTONIC, &g_start);
		g_verbose = getenv("ENGINESTANDIN_VERBOSE") != NULL;
		init = 1;
	}
	MonoImage *img = mono_image_loaded(assembly_name);
	if (!img) return -1;
	g_image = img;
	int rows = mono_image_get_table_rows(img, MONO_TABLE_TYPEDEF), bound = 0;
	for (int i = 2; i <= rows; i++) {
		MonoClass *k = mono_class_get(img, MONO_TOKEN_TYPE_DEF | i);
		if (!k) continue;
		char cls[512];
		class_name(k, cls, sizeof cls);
		MonoMethod *m;
		void *iter = NULL;
		while ((m = mono_class_get_methods(k, &iter))) {
			uint32_t iflags = 0;
			mono_method_get_flags(m, &iflags);
			if (!(iflags & IMPL_INTERNAL_CALL)) continue;
			MonoMethodSignature *s = mono_method_signature(m);
			if (!s) continue;
			char sig[256], full[768];
			int n = 0;
			void *pi = NULL;
			MonoType *t;
			type_code(mono_signature_get_return_type(s), sig, &n, NULL, NULL, 0);
			sig[n++] = ':';
			while ((t = mono_signature_get_params(s, &pi)) && n < 200) type_code(t, sig, &n, NULL, NULL, 0);
			sig[n] = 0;
			const char *name = mono_method_get_name(m);
			snprintf(full, sizeof full, "%s::%s", cls, name);
			void *fn = answer_for(m, k, mono_class_get_name(k), name, sig, full);
			if (g_verbose) fprintf(stderr, "enginestandin: %s %s%s\n", full, sig, fn ? " (answered)" : "");
			if (!fn) fn = zero_for(m, name, sig, full);
			if (!fn) continue;
			mono_add_internal_call(full, fn);
			bound++;
		}
	}
	return bound;
}

/* Managed wrappers created through the engine and still alive, as GC handles (for frame raisers). */
int enginestandin_objects(uint32_t *out, int max)
{
	int n = 0;
	pthread_mutex_lock(&lock);
	for (int i = 0; i < nobjs && n < max; i++)
		if (objs[i].live && objs[i].obj) out[n++] = objs[i].obj;
	pthread_mutex_unlock(&lock);
	return n;
}

/* A widget is shown while it is in an open window (a hidden control's widget is taken out of it). */
static int shown(Obj *e)
{
	while (obj_of(e->parent)) e = obj_of(e->parent);
	return e->open;
}

/* GC handle of the focused widget while it is shown, or 0. */
uint32_t enginestandin_focus(void)
{
	Obj *e = obj_of(g_focus);
	return e && e->live && shown(e) ? e->obj : 0;
}

/* Keys pressed and released this frame and the mouse position, as the launcher's input lines set them. */
void enginestandin_input(int npressed, const int32_t *pressed, int nraised, const int32_t *raised, float mouse_x, float mouse_y)
{
	g_nwas_pressed = g_npressed;
	memcpy(g_was_pressed, g_pressed, sizeof g_pressed);
	g_npressed = npressed < 8 ? npressed : 8;
	memcpy(g_pressed, pressed, g_npressed * sizeof(int32_t));
	g_nraised = nraised < 8 ? nraised : 8;
	memcpy(g_raised, raised, g_nraised * sizeof(int32_t));
	g_mouse[0] = mouse_x;
	g_mouse[1] = mouse_y;
}

/* A frame ran for dt seconds: the engine's animations move on after the frame's scripts ran. */
void enginestandin_frame(float dt) { g_frames_time += dt; }

/* GC handle of the widget that holds a widget (for raisers that pass an unhandled event on), or 0. */
uint32_t enginestandin_parent(uint32_t widget)
{
	uint32_t r = 0;
	pthread_mutex_lock(&lock);
	for (int i = 0; i < nobjs && !r; i++)
		if (objs[i].live && objs[i].obj == widget) {
			Obj *p = obj_of(objs[i].parent);
			r = p && p->live ? p->obj : 0;
		}
	pthread_mutex_unlock(&lock);
	return r;
}

/* Widgets are drawn window by window in the order they opened, each container before the widgets
 * in it, in the order they were added: whether a is drawn after (over) b. */
static int path(Obj *e, int *seq)
{
	int n = 0;
	for (; e && n < 256; e = obj_of(e->parent)) seq[n++] = e->parent ? e->added : e->open;
	return n;
}
static int drawn_after(Obj *a, Obj *b)
{
	int sa[256], sb[256], na = path(a, sa), nb = path(b, sb);
	while (na && nb && sa[na - 1] == sb[nb - 1]) { na--; nb--; }
	return !nb || (na && sa[na - 1] > sb[nb - 1]);
}

/* A scroll view shows (and takes clicks for) only the part of its content inside its own rect. */
static int clipped_out(Obj *e, float x, float y)
{
	for (Obj *a = obj_of(e->parent); a; a = obj_of(a->parent)) {
		MonoObject *o = a->obj ? mono_gchandle_get_target(a->obj) : NULL;
		if (!o || strcmp(mono_class_get_name(mono_object_get_class(o)), "ScrollableWidget")) continue;
		F2 p = r_screen_pos(HANDLE_BASE + (intptr_t)(a - objs) * HANDLE_STEP);
		if (x < p.v[0] || y < p.v[1] || x >= p.v[0] + a->size[0] || y >= p.v[1] + a->size[1]) return 1;
	}
	return 0;
}

/* Whether a widget holds another (or is it). */
static int holds(Obj *e, Obj *w)
{
	for (; w; w = obj_of(w->parent)) if (w == e) return 1;
	return 0;
}

/* GC handle of the widget of an open window on top under a screen point, or 0; with top_window,
 * the newest open window instead; with below, of the widgets drawn under that one and not holding it
 * (a click passes through a widget none of whose holders listens to keys). */
uint32_t enginestandin_hit(float x, float y, int top_window, uint32_t below)
{
	uint32_t best = 0;
	Obj *top = NULL, *under = NULL;
	pthread_mutex_lock(&lock);
	for (int i = 0; i < nobjs && below; i++) if (objs[i].live && objs[i].obj == below) under = &objs[i];
	for (int i = 0; i < nobjs; i++) {
		Obj *e = &objs[i];
		if (!e->live || !e->obj || !shown(e) || (under && (holds(e, under) || !drawn_after(under, e)))) continue;
		if (top_window) { if (!obj_of(e->parent)) best = e->obj; continue; }
		F2 p = r_screen_pos(HANDLE_BASE + (intptr_t)i * HANDLE_STEP);
		if (x >= p.v[0] && y >= p.v[1] && x < p.v[0] + e->size[0] && y < p.v[1] + e->size[1] && (!top || drawn_after(e, top)) && !clipped_out(e, x, y)) {
			best = e->obj;
			top = e;
		}
	}
	pthread_mutex_unlock(&lock);
	return best;
}
