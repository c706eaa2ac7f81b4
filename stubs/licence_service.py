#!/usr/bin/env python3
"""Stand-in for the licence service, which can't be had here.

It answers 200 on its root (GET and HEAD), so the program sees the service up, and refuses every
trial or full days query, whatever MAC or key it carries, with <days_left>0</days_left>. It prints
each query it gets. Start: python3 stubs/licence_service.py [port]  (default 8086, the port of the
LicenceServiceUrl setting).
"""
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit


class LicenceHandler(BaseHTTPRequestHandler):
    def do_HEAD(self):
        self.answer(b"", send_body=False)

    def do_GET(self):
        url = urlsplit(self.path)
        kind = url.path.strip("/")
        if kind in ("trial", "full"):
            query = parse_qs(url.query, keep_blank_values=True)
            print(f"{kind} query: mac={query.get('mac', [''])[0]} key={query.get('key', [''])[0]}"
                  f" segment={query.get('segment', [''])[0]}", flush=True)
            self.answer(b"<days_left>0</days_left>")
        else:
            self.answer(b"")

    def answer(self, body, send_body=True):
        self.send_response(200)
        self.send_header("Content-Type", "text/xml")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        if send_body:
            self.wfile.write(body)

    def log_message(self, format, *args):
        pass


if __name__ == "__main__":
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 8086
    print(f"licence service stand-in on http://localhost:{port}/", flush=True)
    ThreadingHTTPServer(("localhost", port), LicenceHandler).serve_forever()
