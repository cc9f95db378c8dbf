#!/usr/bin/env python3
"""Stand-in for JxtNet's servers, which can't be had here, reached as an HTTPS proxy on a loopback port.

A CONNECT to updates.example:443 (the update server) opens TLS with the certificate it is given, and a GET for
https://updates.example/NAME then answers the file NAME from the folder it is given; a CONNECT to any other host
(the licence server, licensing.example) is always refused.
Usage: web.py PORT FOLDER CERT KEY
"""
import http.server, os, ssl, sys, urllib.parse


class Proxy(http.server.BaseHTTPRequestHandler):
    def do_GET(self):
        path = os.path.join(sys.argv[2], os.path.basename(urllib.parse.urlsplit(self.path).path))
        if not isinstance(self.connection, ssl.SSLSocket) or not os.path.isfile(path):
            return self.send_error(404)
        with open(path, "rb") as f:
            body = f.read()
        self.send_response(200)
        self.send_header("Content-Type", "text/xml")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_CONNECT(self):
        if self.path != "updates.example:443":
            return self.send_error(403, "licence server refused")
        self.send_response(200, "Connection established")
        self.end_headers()
        Proxy(self.tls.wrap_socket(self.connection, server_side=True), self.client_address, self.server)
        self.close_connection = True


if __name__ == "__main__":
    Proxy.tls = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    Proxy.tls.load_cert_chain(sys.argv[3], sys.argv[4])
    http.server.ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Proxy).serve_forever()
