/*
 * Stand-in for MyDockLib.dll, the dock's native helper over the Windows shell.
 * Neither that DLL nor the Windows shell runs on Linux, so this file gives the exports that
 * LinkUtils and ShellUtils call, each doing the plain Linux equivalent of its name. The build
 * compiles it into libMyDockLib.so beside MyDock.dll, where Mono finds it for "MyDockLib.dll".
 * Strings come as UTF-16 (CharSet.Unicode), a StringBuilder is a UTF-16 buffer of 4000
 * characters, and a bool is a 4-byte int. The shell's own icon of an item is not drawn: a plain
 * grey square stands in for it.
 */
#define _GNU_SOURCE
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <unistd.h>
#include <fcntl.h>
#include <errno.h>
#include <sys/stat.h>
#include <sys/wait.h>

#define BUFFER_CHARS 4000

typedef uint16_t wchar16;

static int SizeMode = 16;

/* UTF-16 to a newly allocated UTF-8 string; NULL gives "". */
static char *ToUtf8(const wchar16 *s)
{
	size_t n = 0, o = 0;
	while (s && s[n]) n++;
	char *r = malloc(n * 3 + 1);
	for (size_t i = 0; i < n; i++) {
		uint32_t c = s[i];
		if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
			c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
		if (c < 0x80) r[o++] = c;
		else if (c < 0x800) { r[o++] = 0xC0 | c >> 6; r[o++] = 0x80 | (c & 0x3F); }
		else if (c < 0x10000) { r[o++] = 0xE0 | c >> 12; r[o++] = 0x80 | (c >> 6 & 0x3F); r[o++] = 0x80 | (c & 0x3F); }
		else { r[o++] = 0xF0 | c >> 18; r[o++] = 0x80 | (c >> 12 & 0x3F); r[o++] = 0x80 | (c >> 6 & 0x3F); r[o++] = 0x80 | (c & 0x3F); }
	}
	r[o] = 0;
	return r;
}

/* UTF-8 into a UTF-16 buffer of BUFFER_CHARS; a NULL buffer is skipped. */
static void PutUtf8(wchar16 *out, const char *s)
{
	const unsigned char *p = (const unsigned char *)s;
	size_t o = 0;
	if (!out) return;
	while (*p && o < BUFFER_CHARS - 2) {
		uint32_t c = *p++;
		int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
		if (more) c &= 0x3F >> more;
		while (more-- && (*p & 0xC0) == 0x80) c = c << 6 | (*p++ & 0x3F);
		if (c >= 0x10000) { c -= 0x10000; out[o++] = 0xD800 + (c >> 10); out[o++] = 0xDC00 + (c & 0x3FF); }
		else out[o++] = c;
	}
	out[o] = 0;
}

/* A path as Linux names it: like Mono under MONO_IOMAP, '\\' parts folders as '/' does. */
static char *ToPath(const wchar16 *s)
{
	char *r = ToUtf8(s);
	for (char *c = r; *c; c++) if (*c == '\\') *c = '/';
	return r;
}

static int Exists(const char *path)
{
	struct stat st;
	return path[0] && stat(path, &st) == 0;
}

int Shell_CheckExists(const wchar16 *Path, void *Pidl)
{
	char *path = ToPath(Path);
	int result = path[0] ? Exists(path) : Pidl != NULL;
	free(path);
	return result;
}

/* Splits a command line as a shell does: blanks part words, quotes group them, '\' escapes. */
static char **SplitArguments(const char *program, const char *line, char *words)
{
	char **argv = calloc(strlen(line) / 2 + 3, sizeof(char *));
	int argc = 0;
	argv[argc++] = (char *)program;
	while (*line) {
		while (*line == ' ' || *line == '\t' || *line == '\n') line++;
		if (!*line) break;
		argv[argc++] = words;
		char quote = 0;
		for (; *line && (quote || (*line != ' ' && *line != '\t' && *line != '\n')); line++) {
			if (quote == '\'' && *line == '\'') quote = 0;
			else if (quote == '\'') *words++ = *line;
			else if (*line == '\\' && line[1] && (!quote || strchr("\"\\$`", line[1]))) *words++ = *++line;
			else if (*line == quote) quote = 0;
			else if (!quote && (*line == '"' || *line == '\'')) quote = *line;
			else *words++ = *line;
		}
		*words++ = 0;
	}
	argv[argc] = NULL;
	return argv;
}

int Shell_Execute(const wchar16 *Path, const wchar16 *Arguments, const wchar16 *WorkingPath, void *Pidl)
{
	char *path = ToPath(Path), *args = ToUtf8(Arguments), *working = ToPath(WorkingPath);
	char *words = malloc(strlen(args) + 1);
	char **argv = SplitArguments(path, args, words);
	int started = 0, report[2], error = 0;
	(void)Pidl;
	if (path[0] && pipe2(report, O_CLOEXEC) == 0) {
		/* The child starts the program in a grandchild and ends at once, so nobody waits for the
		   program; the pipe closes on a successful exec and carries errno on a failed one. */
		pid_t child = fork();
		if (child == 0) {
			if (fork() == 0) {
				setsid();
				if (working[0] && chdir(working) != 0) error = errno;
				else { execvp(path, argv); error = errno; }
				(void)!write(report[1], &error, sizeof error);
				_exit(127);
			}
			_exit(0);
		}
		close(report[1]);
		if (child > 0) {
			waitpid(child, NULL, 0);
			started = read(report[0], &error, sizeof error) == 0;
		}
		close(report[0]);
	}
	free(argv); free(words); free(path); free(args); free(working);
	return started;
}

int Shell_GetTitle(const wchar16 *Path, void *Pidl, wchar16 *Result)
{
	char *path = ToPath(Path);
	struct stat st;
	int found = path[0] && stat(path, &st) == 0;
	(void)Pidl;
	if (found) {
		size_t n = strlen(path);
		while (n > 1 && path[n - 1] == '/') path[--n] = 0;
		char *name = strrchr(path, '/') ? strrchr(path, '/') + 1 : path;
		char *dot = strrchr(name, '.');
		if (!S_ISDIR(st.st_mode) && dot && dot != name) *dot = 0;
		PutUtf8(Result, name);
	} else PutUtf8(Result, "");
	free(path);
	return found;
}

int Pidl_GetSize(const unsigned char *Pidl)
{
	int size = 0;
	uint16_t cb;
	if (!Pidl) return 0;
	while (memcpy(&cb, Pidl + size, 2), cb != 0) size += cb;
	return size + 2;
}

void Pidl_Free(void *Pidl)
{
	free(Pidl);
}

int Shell_GetUrlPath(const wchar16 *Path, wchar16 *UrlOut)
{
	char *path = ToPath(Path), line[8192];
	FILE *f = fopen(path, "r");
	int inSection = 0, found = 0;
	free(path);
	PutUtf8(UrlOut, "");
	if (!f) return 0;
	while (!found && fgets(line, sizeof line, f)) {
		line[strcspn(line, "\r\n")] = 0;
		if (line[0] == '[') inSection = strncasecmp(line, "[InternetShortcut]", 18) == 0;
		else if (inSection && strncasecmp(line, "URL=", 4) == 0) { PutUtf8(UrlOut, line + 4); found = 1; }
	}
	fclose(f);
	return found;
}

/* A whole file read into memory; NULL when it cannot be read. */
static unsigned char *ReadAll(const wchar16 *Path, size_t *size)
{
	char *path = ToPath(Path);
	FILE *f = fopen(path, "rb");
	unsigned char *data = NULL;
	free(path);
	if (!f) return NULL;
	if (fseek(f, 0, SEEK_END) == 0 && (long)(*size = ftell(f)) >= 0 && fseek(f, 0, SEEK_SET) == 0) {
		data = malloc(*size + 1);
		if (fread(data, 1, *size, f) != *size) { free(data); data = NULL; }
		else data[*size] = 0;
	}
	fclose(f);
	return data;
}

static uint32_t Read32(const unsigned char *p) { return p[0] | p[1] << 8 | p[2] << 16 | (uint32_t)p[3] << 24; }
static uint16_t Read16(const unsigned char *p) { return p[0] | p[1] << 8; }

/* A shell link's parts, by the Shell Link Binary File Format. */
typedef struct {
	unsigned char *Data;
	size_t Size;
	const unsigned char *IdList, *LinkInfo, *Strings[5];
	int IdListSize, IconIndex, Unicode;
} ShellLink;

enum { LinkName, LinkRelativePath, LinkWorkingDir, LinkArguments, LinkIconLocation };

static int ReadShellLink(const wchar16 *Path, ShellLink *l)
{
	static const unsigned char clsid[16] = { 1, 0x14, 2, 0, 0, 0, 0, 0, 0xC0, 0, 0, 0, 0, 0, 0, 0x46 };
	memset(l, 0, sizeof *l);
	l->Data = ReadAll(Path, &l->Size);
	if (!l->Data || l->Size < 76 || Read32(l->Data) != 76 || memcmp(l->Data + 4, clsid, 16) != 0) {
		free(l->Data);
		return 0;
	}
	uint32_t flags = Read32(l->Data + 20);
	const unsigned char *p = l->Data + 76, *end = l->Data + l->Size;
	l->IconIndex = (int)Read32(l->Data + 56);
	l->Unicode = (flags & 0x80) != 0;
	if ((flags & 0x1) && p + 2 <= end) {
		l->IdListSize = Read16(p);
		l->IdList = p + 2;
		p += 2 + l->IdListSize;
	}
	if ((flags & 0x2) && p + 4 <= end) {
		l->LinkInfo = p;
		p += Read32(p);
	}
	for (int i = 0; i < 5; i++)
		if ((flags & (0x4 << i)) && p + 2 <= end) {
			l->Strings[i] = p;
			p += 2 + Read16(p) * (l->Unicode ? 2 : 1);
		}
	return 1;
}

/* A link's string: UTF-16 when Unicode, else one byte a character. */
static void PutLinkString(wchar16 *out, const unsigned char *s, int chars, int unicode, size_t at)
{
	if (!out) return;
	for (int i = 0; i < chars && at < BUFFER_CHARS - 1; i++)
		out[at++] = unicode ? Read16(s + 2 * i) : s[i];
	out[at] = 0;
}

/* One of the link's StringData entries: its 2-byte count of characters, then the characters. */
static void PutStringData(wchar16 *out, const unsigned char *s, int unicode)
{
	PutLinkString(out, s ? s + 2 : NULL, s ? Read16(s) : 0, unicode, 0);
}

static size_t Length16(const wchar16 *s)
{
	size_t n = 0;
	while (s[n]) n++;
	return n;
}

int Shell_GetLnkPath(const wchar16 *Path, wchar16 *PathOut, wchar16 *ArgumentsOut, wchar16 *WorkingPathOut, void **PidlOut, int *PidlSizeOut)
{
	ShellLink l;
	if (!ReadShellLink(Path, &l)) return 0;
	PutLinkString(PathOut, NULL, 0, 0, 0);
	if (PathOut && l.LinkInfo && (Read32(l.LinkInfo + 8) & 0x1)) {
		const unsigned char *info = l.LinkInfo;
		if (Read32(info + 4) >= 0x24 && Read32(info + 28)) {
			const unsigned char *base = info + Read32(info + 28), *suffix = info + Read32(info + 32);
			size_t n = 0, m = 0;
			while (Read16(base + 2 * n)) n++;
			while (Read16(suffix + 2 * m)) m++;
			PutLinkString(PathOut, base, n, 1, 0);
			PutLinkString(PathOut, suffix, m, 1, Length16(PathOut));
		} else {
			const unsigned char *base = info + Read32(info + 16), *suffix = info + Read32(info + 24);
			PutLinkString(PathOut, base, strlen((const char *)base), 0, 0);
			PutLinkString(PathOut, suffix, strlen((const char *)suffix), 0, Length16(PathOut));
		}
	}
	PutStringData(ArgumentsOut, l.Strings[LinkArguments], l.Unicode);
	PutStringData(WorkingPathOut, l.Strings[LinkWorkingDir], l.Unicode);
	if (PidlOut && l.IdList) {
		*PidlOut = malloc(l.IdListSize);
		memcpy(*PidlOut, l.IdList, l.IdListSize);
	}
	if (PidlSizeOut) *PidlSizeOut = l.IdList ? l.IdListSize : 0;
	free(l.Data);
	return 1;
}

int Shell_GetLnkIcon(const wchar16 *Path, wchar16 *IconPathOut, int *IconIndexOut)
{
	ShellLink l;
	if (!ReadShellLink(Path, &l)) return 0;
	PutStringData(IconPathOut, l.Strings[LinkIconLocation], l.Unicode);
	if (IconIndexOut) *IconIndexOut = l.IconIndex;
	free(l.Data);
	return 1;
}

int AdvancedResolveFile(const wchar16 *PathIn, wchar16 *PathOut)
{
	char *path = ToPath(PathIn), *found = NULL;
	if (Exists(path)) {
		char cwd[4096];
		found = malloc(strlen(path) + sizeof cwd + 2);
		if (path[0] == '/' || !getcwd(cwd, sizeof cwd)) strcpy(found, path);
		else sprintf(found, "%s/%s", cwd, path);
	} else if (path[0] && !strchr(path, '/') && getenv("PATH")) {
		char *dirs = strdup(getenv("PATH"));
		for (char *dir = strtok(dirs, ":"); dir && !found; dir = strtok(NULL, ":")) {
			found = malloc(strlen(dir) + strlen(path) + 2);
			sprintf(found, "%s/%s", dir, path);
			if (!Exists(found)) { free(found); found = NULL; }
		}
		free(dirs);
	}
	PutUtf8(PathOut, found ? found : "");
	free(found);
	free(path);
	return found != NULL;
}

int ShellGraphics_SetImageSizeMode(int FindLargeImages)
{
	SizeMode = FindLargeImages ? 32 : 16;
	return 1;
}

/* A new bottom-up 32-bit buffer: the handle and the bits are both its start, the bottom row. */
static uint32_t *NewDIB(int width, int height, void **BitmapHandle, void **BitsOut, int *Width, int *Height)
{
	uint32_t *pixels = malloc((size_t)width * height * 4);
	*BitmapHandle = pixels;
	*BitsOut = pixels;
	*Width = width;
	*Height = height;
	return pixels;
}

int ShellGraphics_LoadIconFromFile(const wchar16 *Path, int Index, void **BitmapHandle, void **BitsOut, int *Width, int *Height)
{
	size_t size = 0;
	unsigned char *data = ReadAll(Path, &size);
	const unsigned char *best = NULL;
	int bestWidth = 0, bestHeight = 0;
	(void)Index;
	if (data && size >= 6 && Read16(data) == 0 && Read16(data + 2) == 1)
		for (int i = 0; i < Read16(data + 4) && 6 + 16 * (size_t)(i + 1) <= size; i++) {
			const unsigned char *entry = data + 6 + 16 * i;
			uint32_t length = Read32(entry + 8), offset = Read32(entry + 12);
			if (offset + 40 > size || offset + length > size) continue;
			const unsigned char *dib = data + offset;
			int width = (int32_t)Read32(dib + 4), height = (int32_t)Read32(dib + 8) / 2;
			/* Only uncompressed 32-bit images whose pixels lie within the file. */
			if (Read32(dib) != 40 || Read16(dib + 14) != 32 || Read32(dib + 16) != 0 || width <= 0 || height <= 0) continue;
			if (40 + (size_t)width * height * 4 > length) continue;
			if (!best || abs(width - SizeMode) < abs(bestWidth - SizeMode)) {
				best = dib;
				bestWidth = width;
				bestHeight = height;
			}
		}
	if (!best) {
		free(data);
		return 0;
	}
	uint32_t *pixels = NewDIB(bestWidth, bestHeight, BitmapHandle, BitsOut, Width, Height);
	for (int i = 0; i < bestWidth * bestHeight; i++) {
		const unsigned char *s = best + 40 + 4 * i;
		uint32_t a = s[3];
		pixels[i] = a << 24 | (s[2] * a / 255) << 16 | (s[1] * a / 255) << 8 | s[0] * a / 255;
	}
	free(data);
	return 1;
}

int ShellGraphics_LoadIconOfFile(const wchar16 *Path, void *Pidl, void **BitmapHandle, void **BitsOut, int *Width, int *Height)
{
	char *path = ToPath(Path);
	int found = Exists(path) || Pidl != NULL;
	free(path);
	if (!found) return 0;
	uint32_t *pixels = NewDIB(SizeMode, SizeMode, BitmapHandle, BitsOut, Width, Height);
	for (int i = 0; i < SizeMode * SizeMode; i++) pixels[i] = 0xFF808080;
	return 1;
}

void *FreeDIB(void **hbm)
{
	free(*hbm);
	*hbm = NULL;
	return NULL;
}
