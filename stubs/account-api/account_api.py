#!/usr/bin/env python3
"""Stand-in for the account API behind RemoteBase.BaseUrl (a sign-in service, not rebuilt here).

Serves the /v3 routes the client calls, answering from what it is sent and what it holds: the
users, servers, update and upgrade offer of data.json, the tokens it hands out, each user's
favourites and the alerts it is sent. The update's Url is its own, on the host it is asked on, and
it serves the update's file there. It also answers as an HTTP proxy for the reachability probe
(http://api-<host label>.probe.example/...), up for the servers it lists and not for others.

    python3 stubs/account-api/account_api.py PORT [--stop-on-eof]

With --stop-on-eof it stops once its standard input closes, as when the program that started it ends.
"""
import json, os, re, secrets, sys, threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlsplit

with open(os.path.join(os.path.dirname(os.path.abspath(__file__)), 'data.json')) as f:
    DATA = json.load(f)
USERS = {u['email'].lower(): dict(u, favourites=set()) for u in DATA['users']}
TOKENS, ALERTS, LOCK = {}, [], threading.Lock()
PROTOCOLS = DATA['protocols']['available']
SPECIAL = re.compile(r'[^A-Za-z0-9]')


def servers():
    """Each location once per protocol; the id joins the location's id and the protocol's place."""
    for loc in DATA['locations']:
        for n, proto in enumerate(PROTOCOLS):
            label = f"{loc['ServerName']}-{proto.lower()}"
            yield dict({k: v for k, v in loc.items() if k != 'Premium'}, Id=loc['Id'] * 10 + n, Protocol=proto,
                       Dns=f'{label}.node.example', Port=DATA['ports'][proto],
                       WireGuardKey=secrets.token_hex(16) if proto == 'WireGuard' else None), loc


SERVERS = list(servers())
PROBE_LABELS = {s['Dns'].split('.')[0] for s, _ in SERVERS}


def account(user):
    """What a user's plan gives: the product, the protocols and the groups with their servers."""
    free = user['plan'] == 'free'
    groups = []
    for name, ids in DATA['groups'].items():
        groups.append({'Name': name, 'Servers': [
            dict(s, IsEnabled=not (free and loc['Premium']), IsFavourited=s['Id'] in user['favourites'])
            for s, loc in SERVERS if loc['Id'] in ids]})
    wireguard = dict(DATA['wireguard'], PrivateKey=user.setdefault('key', secrets.token_hex(16)),
                     Address=f"10.8.{len(user['email']) % 250}.{1 + sum(map(ord, user['email'])) % 250}")
    return {'Product': DATA['products'][user['plan']], 'WireguardData': wireguard,
            'EnabledProtocols': DATA['protocols']['free'] if free else PROTOCOLS,
            'AvailableProtocols': PROTOCOLS, 'ServerData': groups}


def change_password(user, body):
    current, new, confirm = (body.get(k) or '' for k in ('current_password', 'password', 'password_confirmation'))
    if not current:
        return False, 'The current password field is required.'
    if not new:
        return False, 'The new password field is required.'
    if not confirm:
        return False, 'The confirm password field is required.'
    if current != user['password']:
        return False, 'Incorrect current password.'
    if len(new) < 8:
        return False, 'The new password must be at least 8 characters.'
    if not (re.search('[A-Z]', new) and re.search('[a-z]', new) and re.search('[0-9]', new) and SPECIAL.search(new)):
        return False, 'The password must contain at least one uppercase letter, one lowercase letter, one number, and one special character.'
    user['password'] = new
    return True, 'Password changed successfully.'


class Handler(BaseHTTPRequestHandler):
    protocol_version = 'HTTP/1.1'

    def reply(self, status, body):
        data = body if isinstance(body, bytes) else json.dumps(body).encode()
        self.send_response(status)
        self.send_header('Content-Type', 'application/octet-stream' if isinstance(body, bytes) else 'application/json')
        self.send_header('Content-Length', str(len(data)))
        # One request a connection: Mono's client fails now and then on a connection it reuses.
        self.send_header('Connection', 'close')
        self.close_connection = True
        self.end_headers()
        self.wfile.write(data)

    def user(self):
        auth = self.headers.get('Authorization', '')
        return TOKENS.get(auth[7:]) if auth.startswith('Bearer ') else None

    def route(self, method):
        url = urlsplit(self.path)
        host = (url.hostname or self.headers.get('Host', '')).split(':')[0]
        if host.endswith('.probe.example'):
            up = host.startswith('api-') and host.split('.')[0][4:] in PROBE_LABELS
            return self.reply(200 if up else 404, {'reachable': up})
        if url.netloc and url.port != self.server.server_port:
            return self.reply(502, {'Status': False, 'Message': f'{url.netloc} is out of reach.'})
        length = int(self.headers.get('Content-Length') or 0)
        body = json.loads(self.rfile.read(length) or b'{}') if length else {}
        path = url.path.rstrip('/')
        with LOCK:
            return self.answer(method, path[path.find('/v3') + 3:] if '/v3' in path else path, body)

    def answer(self, method, path, body):
        if (method, path) == ('GET', DATA['update']['Url']):
            return self.reply(200, f"gardaNix {DATA['update']['Version']} installer (stand-in)\n".encode())
        if (method, path) == ('POST', '/authenticate'):
            user = USERS.get((body.get('email') or '').lower())
            if not user or user['password'] != body.get('password'):
                return self.reply(200, {'Status': False, 'Message': 'Invalid Credentials'})
            token = secrets.token_hex(16)
            TOKENS[token] = user
            return self.reply(200, {'Status': True, 'Message': 'Login successful', 'Data': dict(
                account(user), Token=token, UserInfo={'Name': user['name'], 'Email': user['email']})})
        if (method, path) == ('POST', '/signup'):
            email, password = (body.get('email') or '').strip(), body.get('password') or ''
            if not re.fullmatch(r'[^@\s]+@[^@\s]+\.[^@\s]+', email):
                return self.reply(200, {'Status': False, 'Message': 'The email must be a valid email address.'})
            if email.lower() in USERS:
                return self.reply(200, {'Status': False, 'Message': 'The email has already been taken.'})
            if len(password) < 8:
                return self.reply(200, {'Status': False, 'Message': 'The password must be at least 8 characters.'})
            USERS[email.lower()] = {'name': body.get('name'), 'email': email, 'password': password, 'plan': 'free', 'favourites': set()}
            return self.reply(200, {'Status': True, 'Message': 'Your account has been created.'})
        user = self.user()
        if user is None:
            return self.reply(401, {'Status': False, 'Message': 'Unauthenticated.'})
        if (method, path) == ('GET', '/servers'):
            data = account(user)
            return self.reply(200, dict(data, Status=True, Data=data.pop('ServerData')))
        if (method, path) == ('POST', '/favourites'):
            server_id = body.get('serverId')
            if server_id not in {s['Id'] for s, _ in SERVERS}:
                return self.reply(404, {'Status': False, 'Message': 'Server not found.'})
            user['favourites'] ^= {server_id}
            return self.reply(200, {'Status': True, 'Message': 'Favourites updated.',
                                    'Data': {'serverId': server_id, 'IsFavourited': server_id in user['favourites']}})
        if (method, path) == ('POST', '/change-password'):
            ok, message = change_password(user, body)
            return self.reply(200, {'Status': ok, 'Message': message})
        if (method, path) == ('GET', '/upgrade'):
            return self.reply(200, {'Status': True, 'Data': DATA['upgrade'] if user['plan'] == 'free' else None})
        if (method, path) == ('GET', '/utilities/checkupdates'):
            return self.reply(200, dict(DATA['update'], Url=f"http://{self.headers['Host']}{DATA['update']['Url']}"))
        if (method, path) == ('GET', '/utilities/ip'):
            return self.reply(200, {'Status': True, 'Data': {'Ip': self.client_address[0]}})
        if path == '/servers/alert':
            if method == 'POST':
                ALERTS.append(dict(body, user=user['email']))
            return self.reply(200, {'Status': True, 'Data': [a for a in ALERTS if a['user'] == user['email']]})
        return self.reply(404, {'Status': False, 'Message': 'Not found.'})

    def do_GET(self):
        self.route('GET')

    def do_POST(self):
        self.route('POST')

    def log_message(self, *args):
        pass


if __name__ == '__main__':
    server = ThreadingHTTPServer(('127.0.0.1', int(sys.argv[1])), Handler)
    print(f'listening on {server.server_port}', flush=True)
    if '--stop-on-eof' in sys.argv:
        threading.Thread(target=lambda: (sys.stdin.read(), os._exit(0)), daemon=True).start()
    server.serve_forever()
