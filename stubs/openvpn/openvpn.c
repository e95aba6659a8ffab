/*
 * Stand-in for the OpenVPN executable, which drives a TAP adapter and a server that don't exist here.
 * It does what OpenVpnConfiguration asks of it: opens the --management port on 127.0.0.1, asks for
 * the 'Auth' username and password, answers CONNECTED (a state line with the clock's time and its
 * --remote and --port) when they are a pair listed in the file that
 * OPENVPN_STANDIN_USERS names (one "username password" a line) and AUTH_FAILED otherwise, and stops
 * on "signal SIGTERM" or on SIGTERM. It is named openvpn so that it is found by that process name.
 */
#include <arpa/inet.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>

static int send_line(int fd, const char *line)
{
    return (int)write(fd, line, strlen(line));
}

/* Reads one line without its end into buf; returns 0 once the peer closes. */
static int read_line(int fd, char *buf, size_t size)
{
    size_t n = 0;
    char c;
    while (read(fd, &c, 1) == 1) {
        if (c == '\n') {
            buf[n] = 0;
            return 1;
        }
        if (c != '\r' && n + 1 < size)
            buf[n++] = c;
    }
    return 0;
}

/* The management value after the quoted "Auth": the last quoted argument, with \" and \\ undone. */
static void unquote_last(const char *line, char *out, size_t size)
{
    const char *p = strrchr(line, ' ');
    size_t n = 0;
    for (p = p ? p + 1 : line; *p && n + 1 < size; p++) {
        if (*p == '"')
            continue;
        if (*p == '\\' && p[1])
            p++;
        out[n++] = *p;
    }
    out[n] = 0;
}

static int is_listed(const char *user, const char *password)
{
    const char *path = getenv("OPENVPN_STANDIN_USERS");
    char u[256], p[256];
    int found = 0;
    FILE *f = path ? fopen(path, "r") : NULL;
    while (f && !found && fscanf(f, "%255s %255s", u, p) == 2)
        found = strcmp(u, user) == 0 && strcmp(p, password) == 0;
    if (f)
        fclose(f);
    return found;
}

int main(int argc, char **argv)
{
    int port = 0, server, client, one = 1;
    char line[1024], user[256] = "", password[256] = "";
    const char *remote = "", *remote_port = "";
    struct sockaddr_in addr = {0};

    for (int i = 1; i + 1 < argc; i++) {
        if (strcmp(argv[i], "--management") == 0 && i + 2 < argc)
            port = atoi(argv[i + 2]);
        else if (strcmp(argv[i], "--remote") == 0)
            remote = argv[i + 1];
        else if (strcmp(argv[i], "--port") == 0)
            remote_port = argv[i + 1];
    }
    if (port == 0) {
        fprintf(stderr, "Options error: --management 127.0.0.1 PORT is needed\n");
        return 1;
    }

    server = socket(AF_INET, SOCK_STREAM, 0);
    setsockopt(server, SOL_SOCKET, SO_REUSEADDR, &one, sizeof one);
    addr.sin_family = AF_INET;
    addr.sin_port = htons((unsigned short)port);
    addr.sin_addr.s_addr = htonl(INADDR_LOOPBACK);
    if (bind(server, (struct sockaddr *)&addr, sizeof addr) != 0 || listen(server, 1) != 0) {
        perror("management port");
        return 1;
    }
    client = accept(server, NULL, NULL);
    send_line(client, ">INFO:OpenVPN Management Interface Version 5 -- type 'help' for more info\r\n");
    send_line(client, ">PASSWORD:Need 'Auth' username/password\r\n");

    while (read_line(client, line, sizeof line)) {
        if (strncmp(line, "username ", 9) == 0) {
            unquote_last(line, user, sizeof user);
            send_line(client, "SUCCESS: 'Auth' username entered, but not yet verified\r\n");
        } else if (strncmp(line, "password ", 9) == 0) {
            unquote_last(line, password, sizeof password);
            send_line(client, "SUCCESS: 'Auth' password entered, but not yet verified\r\n");
            if (is_listed(user, password)) {
                /* time, state, result, the tunnel's address, then the server's address and port */
                snprintf(line, sizeof line, ">STATE:%ld,CONNECTED,SUCCESS,10.8.0.2,%s,%s,,\r\n", (long)time(NULL), remote, remote_port);
                send_line(client, line);
            } else {
                send_line(client, ">LOG:1700000000,,AUTH: Received control message: AUTH_FAILED\r\n");
            }
        } else if (strcmp(line, "signal SIGTERM") == 0) {
            send_line(client, "SUCCESS: signal SIGTERM thrown\r\n");
            break;
        } else {
            send_line(client, "SUCCESS: done\r\n");
        }
    }
    close(client);
    close(server);
    return 0;
}
