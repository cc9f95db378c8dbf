#!/usr/bin/env python3
"""Stand-in for JxtNet's servers, which can't be had here, reached as an HTTP proxy on a loopback port.

A GET for http://updates.example/NAME (the update server) answers the file NAME from the folder it is given;
a CONNECT (the https licence server, licensing.example) is always refused.
Usage: web.py PORT FOLDER
"""
import http.server, os, sys, urllib.parse


class Proxy(http.server.BaseHTTPRequestHandler):
    def do_GET(self):
        url = urllib.parse.urlsplit(self.path)
        path = os.path.join(sys.argv[2], os.path.basename(url.path))
        if url.hostname != "updates.example" or not os.path.isfile(path):
            return self.send_error(404)
        with open(path, "rb") as f:
            body = f.read()
        self.send_response(200)
        self.send_header("Content-Type", "text/xml")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_CONNECT(self):
        self.send_error(403, "licence server refused")


if __name__ == "__main__":
    http.server.ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Proxy).serve_forever()
