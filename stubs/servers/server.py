#!/usr/bin/env python3
"""Stand-in for every server the installers reach: the CDN, the event collector and Sentry.

The programs reach it as their HTTP proxy (http_proxy, or WebRequest.DefaultWebProxy in tests).
It answers plain proxy requests and CONNECT tunnels, inside which it speaks TLS with a
certificate that it makes at its start (openssl) for the hosts the code names.
  GET <path>                 the file at <path> under the CDN folder, 404 when absent
  POST /v2/event/json        keeps the message in events.log; 200 {"message":"success","sc":n},
                             400 when the body is not a message
  POST /api/<project>/store/ keeps the event in sentry.log; 200 {"id": <event id>}
Usage: server.py --port N --cdn DIR --records DIR [--rate BYTES_PER_SECOND]
With --rate, files are sent no faster than that, so a download can be watched and interrupted.
It writes its TLS certificate to <records>/tls.pem and the port it listens on to <records>/port.
"""
import argparse
import json
import os
import re
import socketserver
import ssl
import subprocess
import threading
import time
import uuid
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlsplit

HOSTS = ["pkg-cdn.example", "pkg-cdn-demo.example", "sentry.example", "pkg-cdn.installer-cdn.example",
         "pkg-cdn-demo.installer-cdn.example", "sentry.installer-cdn.example", "mcs.snssdk.com", "mcs.ctobsnssdk.com"]


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def log_message(self, fmt, *args):
        with self.server.lock, open(os.path.join(self.server.records, "requests.log"), "a") as log:
            log.write("%s %s\n" % (getattr(self, "tunnel", "http"), fmt % args))

    def do_CONNECT(self):
        self.send_response(200, "Connection established")
        self.end_headers()
        self.tunnel = "https " + self.path
        try:
            tls = self.server.tls.wrap_socket(self.connection, server_side=True)
        except (ssl.SSLError, OSError) as error:
            self.log_message("TLS handshake failed: %s", error)
            self.close_connection = True
            return
        self.connection = tls
        self.rfile = tls.makefile("rb")
        self.wfile = socketserver._SocketWriter(tls)
        self.close_connection = False

    def reply(self, status, body, content_type="application/json"):
        self.send_response(status)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def keep(self, name, record):
        with self.server.lock, open(os.path.join(self.server.records, name), "a") as log:
            log.write(json.dumps(record, ensure_ascii=False) + "\n")

    def do_GET(self):
        path = os.path.normpath(urlsplit(self.path).path).lstrip("/")
        file = os.path.join(self.server.cdn, path)
        if path.startswith("..") or not os.path.isfile(file):
            return self.reply(404, b"not found", "text/plain")
        with open(file, "rb") as f:
            data = f.read()
        if not self.server.rate:
            return self.reply(200, data, "application/octet-stream")
        self.send_response(200)
        self.send_header("Content-Type", "application/octet-stream")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        step = max(self.server.rate // 10, 1)
        for start in range(0, len(data), step):
            self.wfile.write(data[start:start + step])
            time.sleep(0.1)

    def do_POST(self):
        path = urlsplit(self.path).path
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        try:
            message = json.loads(body)
        except ValueError:
            message = None
        if path == "/v2/event/json":
            if not isinstance(message, dict) or not isinstance(message.get("events"), list):
                return self.reply(400, b'{"message":"malformed"}')
            self.keep("events.log", message)
            return self.reply(200, json.dumps({"message": "success", "sc": len(message["events"])}).encode())
        if re.fullmatch(r"/api/[^/]+/store/", path) and isinstance(message, dict):
            event_id = message.get("event_id") or uuid.uuid4().hex
            self.keep("sentry.log", dict(message, auth=self.headers.get("X-Sentry-Auth")))
            return self.reply(200, json.dumps({"id": event_id}).encode())
        self.reply(404, b"not found", "text/plain")


def main():
    parser = argparse.ArgumentParser()
    parser.add_argument("--port", type=int, default=0)
    parser.add_argument("--cdn", required=True)
    parser.add_argument("--records", required=True)
    parser.add_argument("--rate", type=int, default=0)
    args = parser.parse_args()
    os.makedirs(args.records, exist_ok=True)
    cert, key = os.path.join(args.records, "tls.pem"), os.path.join(args.records, "tls.key")
    subprocess.run(["openssl", "req", "-x509", "-newkey", "rsa:2048", "-nodes", "-days", "30",
                    "-keyout", key, "-out", cert, "-subj", "/CN=Installer stand-in servers %d" % os.getpid(),
                    "-addext", "subjectAltName=" + ",".join("DNS:" + h for h in HOSTS)],
                   check=True, capture_output=True)
    server = ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
    server.daemon_threads = True
    server.cdn, server.records, server.rate, server.lock = args.cdn, args.records, args.rate, threading.Lock()
    server.tls = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    server.tls.load_cert_chain(cert, key)
    with open(os.path.join(args.records, "port"), "w") as f:
        f.write(str(server.server_address[1]))
    server.serve_forever()


if __name__ == "__main__":
    main()
