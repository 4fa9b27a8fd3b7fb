/*
 * Stand-in for the controller's AdaptStream.dll, and for the controller itself: the controller
 * at a URL is a folder on this machine, and its service's streams are the files in it.
 * It exports the nine functions that src/AdaptStream.cs declares. Strings arrive and go back as
 * UTF-16; the file system takes UTF-8. A result of 0 or more is success, a negative one (-errno)
 * failure. Built by AdaptStream.targets into AdaptStream.dll.so.
 */
#include <errno.h>
#include <fcntl.h>
#include <iconv.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

#define MAX_CLIENTS 64
#define MAX_STREAMS 64

struct client
{
    int connected;
    char *folder;
    int fds[MAX_STREAMS];
    char *names[MAX_STREAMS];
    char error[1024];
};

static struct client clients[MAX_CLIENTS];
static char general_error[1024];

/* Converts the given bytes of a string between encodings; the result is malloc'd and NUL-terminated. */
static char *recode(const char *to, const char *from, const char *in, size_t bytes)
{
    size_t out_left = bytes * 2 + 4;
    char *out = calloc(1, out_left), *pos = out;
    iconv_t cd = iconv_open(to, from);
    char *in_pos = (char *)in;
    if (cd != (iconv_t)-1)
    {
        iconv(cd, &in_pos, &bytes, &pos, &out_left);
        iconv_close(cd);
    }
    return out;
}

static char *utf8(const uint16_t *text)
{
    size_t length = 0;
    while (text[length])
        length++;
    return recode("UTF-8", "UTF-16LE", (const char *)text, length * 2);
}

static struct client *connected(int client)
{
    return client >= 0 && client < MAX_CLIENTS && clients[client].connected ? &clients[client] : NULL;
}

/* Sets the client's error text from the operation, the stream's name if known, and errno. */
static int fail(struct client *c, const char *operation, const char *name)
{
    int err = errno;
    if (name)
        snprintf(c->error, sizeof c->error, "%s %s: %s", operation, name, strerror(err));
    else
        snprintf(c->error, sizeof c->error, "%s: %s", operation, strerror(err));
    return -err;
}

/* Checks the descriptor and returns its system file descriptor, or -1 with errno set. */
static int system_fd(struct client *c, int fileDescriptor)
{
    if (fileDescriptor < 0 || fileDescriptor >= MAX_STREAMS || c->fds[fileDescriptor] < 0)
    {
        errno = EBADF;
        return -1;
    }
    return c->fds[fileDescriptor];
}

int Connect(const uint16_t *Url, uint32_t clientID, int32_t *client)
{
    char *url = utf8(Url);
    struct stat info;
    int i, err = 0;
    (void)clientID;
    if (stat(url, &info) != 0)
        err = errno;
    else if (!S_ISDIR(info.st_mode))
        err = ENOTDIR;
    for (i = 0; !err && i < MAX_CLIENTS && clients[i].connected; i++)
        ;
    if (!err && i == MAX_CLIENTS)
        err = EMFILE;
    if (err)
    {
        snprintf(general_error, sizeof general_error, "Cannot connect to controller %s: %s", url,
                 strerror(err));
        free(url);
        return -err;
    }
    clients[i].connected = 1;
    clients[i].folder = url;
    clients[i].error[0] = '\0';
    for (int s = 0; s < MAX_STREAMS; s++)
        clients[i].fds[s] = -1;
    *client = i;
    return 0;
}

void Disconnect(int client)
{
    struct client *c = connected(client);
    if (!c)
        return;
    for (int s = 0; s < MAX_STREAMS; s++)
    {
        if (c->fds[s] >= 0)
        {
            close(c->fds[s]);
            free(c->names[s]);
        }
    }
    free(c->folder);
    c->connected = 0;
    c->error[0] = '\0';
}

int Open(int client, const uint16_t *name, int openMode, int pMode, int *fileDescriptor)
{
    struct client *c = connected(client);
    char *stream, *path;
    int s, flags, fd;
    if (!c)
        return -EBADF;
    stream = utf8(name);
    for (s = 0; s < MAX_STREAMS && c->fds[s] >= 0; s++)
        ;
    fd = -1;
    errno = EMFILE;
    if (s < MAX_STREAMS)
    {
        flags = (openMode & 0x0002) ? O_RDWR : (openMode & 0x0001) ? O_WRONLY : O_RDONLY;
        if (openMode & 0x0200)
            flags |= O_CREAT;
        path = malloc(strlen(c->folder) + strlen(stream) + 2);
        sprintf(path, "%s/%s", c->folder, stream);
        fd = open(path, flags, pMode ? pMode : 0666);
        free(path);
    }
    if (fd < 0)
    {
        int result = fail(c, "Cannot open stream", stream);
        free(stream);
        return result;
    }
    c->fds[s] = fd;
    c->names[s] = stream;
    *fileDescriptor = s;
    return 0;
}

int Close(int client, int fileDescriptor)
{
    struct client *c = connected(client);
    int fd;
    if (!c)
        return -EBADF;
    fd = system_fd(c, fileDescriptor);
    if (fd < 0 || close(fd) != 0)
        return fail(c, "Cannot close stream", fd < 0 ? NULL : c->names[fileDescriptor]);
    c->fds[fileDescriptor] = -1;
    free(c->names[fileDescriptor]);
    return 0;
}

/* Read and Write: moves bytes between data and the stream, counting them in done. */
static int transfer(int client, int fileDescriptor, int bytes, int *done, unsigned char *data, int writing)
{
    struct client *c = connected(client);
    ssize_t count;
    int fd;
    if (!c)
        return -EBADF;
    fd = system_fd(c, fileDescriptor);
    if (fd < 0 || (count = writing ? write(fd, data, bytes) : read(fd, data, bytes)) < 0)
        return fail(c, writing ? "Cannot write stream" : "Cannot read stream",
                    fd < 0 ? NULL : c->names[fileDescriptor]);
    *done = (int)count;
    return 0;
}

int Read(int client, int fileDescriptor, int bytesToRead, int *bytesRead, unsigned char *data)
{
    return transfer(client, fileDescriptor, bytesToRead, bytesRead, data, 0);
}

int Write(int client, int fileDescriptor, int bytesToWrite, int *bytesWritten,
          const unsigned char *data)
{
    return transfer(client, fileDescriptor, bytesToWrite, bytesWritten, (unsigned char *)data, 1);
}

void FreeString(void *str)
{
    free(str);
}

static int copy_error(const char *text, uint16_t **refErrorMsg)
{
    if (!text[0])
        return -ENODATA;
    *refErrorMsg = (uint16_t *)recode("UTF-16LE", "UTF-8", text, strlen(text));
    return 0;
}

int GetLastErrorInfo(int client, uint16_t **refErrorMsg)
{
    struct client *c = connected(client);
    return c ? copy_error(c->error, refErrorMsg) : -EBADF;
}

int GetLastErrorInfoGeneral(uint16_t **refErrorMsg)
{
    return copy_error(general_error, refErrorMsg);
}
