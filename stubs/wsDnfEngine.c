/*
 * Stand-in for wsDnfEngine.dll, the Windows packet-interception engine (a device-level part that
 * is not rebuilt here). It answers DNS over UDP on 127.0.0.1 at the port that the environment
 * variable WSDNF_ENGINE_PORT gives (53535 when unset).
 *
 * While filtering is on, each query goes to the registered request handler; a response the handler
 * fills is sent back and then handed to the free-buffer callback. Any other query is answered as
 * passed on: with no upstream resolver here, that answer is the query echoed as a response with
 * RCODE NOERROR and no records.
 *
 * Every function returns 0 on success.
 */
#include <arpa/inet.h>
#include <pthread.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <unistd.h>

typedef struct { void *m_buf; int m_len; } CL_RESPONSE;
typedef void (*RequestHandlerCallback)(void *m_buf, int m_len, CL_RESPONSE *response);
typedef void (*FreeBufferCallback)(void *m_buf);

static int engine_socket = -1;
static pthread_t engine_thread;
static volatile int filtering;
static volatile int running;
static RequestHandlerCallback request_handler;
static FreeBufferCallback free_buffer;

static void *serve(void *unused)
{
    unsigned char packet[4096];
    (void)unused;
    while (running) {
        struct sockaddr_in peer;
        socklen_t peer_len = sizeof(peer);
        ssize_t len = recvfrom(engine_socket, packet, sizeof(packet), 0, (struct sockaddr *)&peer, &peer_len);
        if (len < 12)
            continue;

        CL_RESPONSE response = { 0, 0 };
        if (filtering && request_handler)
            request_handler(packet, (int)len, &response);

        if (response.m_buf) {
            sendto(engine_socket, response.m_buf, response.m_len, 0, (struct sockaddr *)&peer, peer_len);
            if (free_buffer)
                free_buffer(response.m_buf);
        } else {
            packet[2] |= 0x80;              /* QR: a response */
            packet[3] = 0x80;               /* RA, RCODE 0 */
            sendto(engine_socket, packet, len, 0, (struct sockaddr *)&peer, peer_len);
        }
    }
    return NULL;
}

int StartEngine(void)
{
    const char *port = getenv("WSDNF_ENGINE_PORT");
    struct sockaddr_in address;
    struct timeval timeout = { 0, 200000 };

    if (running)
        return 0;
    engine_socket = socket(AF_INET, SOCK_DGRAM, 0);
    if (engine_socket < 0)
        return -1;
    memset(&address, 0, sizeof(address));
    address.sin_family = AF_INET;
    address.sin_port = htons((unsigned short)(port ? atoi(port) : 53535));
    address.sin_addr.s_addr = htonl(INADDR_LOOPBACK);
    /* The timeout lets the thread see StopEngine. */
    setsockopt(engine_socket, SOL_SOCKET, SO_RCVTIMEO, &timeout, sizeof(timeout));
    if (bind(engine_socket, (struct sockaddr *)&address, sizeof(address)) != 0) {
        close(engine_socket);
        engine_socket = -1;
        return -1;
    }
    running = 1;
    if (pthread_create(&engine_thread, NULL, serve, NULL) != 0) {
        running = 0;
        close(engine_socket);
        return -1;
    }
    return 0;
}

int RegisterCallback(RequestHandlerCallback handler, FreeBufferCallback free_callback)
{
    request_handler = handler;
    free_buffer = free_callback;
    return 0;
}

/* Takes a 4-byte BOOL, as the managed declaration marshals it. */
int SetFilteringState(int state)
{
    filtering = state != 0;
    return 0;
}

int StopEngine(void)
{
    if (!running)
        return 0;
    running = 0;
    pthread_join(engine_thread, NULL);
    close(engine_socket);
    engine_socket = -1;
    return 0;
}
