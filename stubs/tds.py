#!/usr/bin/env python3
"""Stand-in for Microsoft SQL Server, which can't be had here: a small TDS 7.4 server on a loopback port.

Only what SqlConnection.Open/Close and SqlDataAdapter.Fill need: PRELOGIN without encryption, LOGIN7 (any login,
the database name taken from it), and SQL batches handed on to SQLite, one in-memory database per database name.
Rows come back as COLMETADATA/ROW/DONE, SQLite's errors as TDS ERROR tokens.
Usage: tds.py PORT
"""
import socketserver, sqlite3, struct, sys, threading

databases, lock = {}, threading.Lock()
COLLATION = bytes([0x09, 0x04, 0xD0, 0x00, 0x34])  # Latin1_General_CI_AS


def b_varchar(text):
    return bytes([len(text)]) + text.encode("utf-16-le")


def done(status=0, rows=0):
    return struct.pack("<BHHQ", 0xFD, status, 0xC1, rows)


def error(message):
    body = struct.pack("<iBB", 50000, 1, 16) + struct.pack("<H", len(message)) + message.encode("utf-16-le")
    body += b_varchar("tds-stub") + b_varchar("") + struct.pack("<i", 1)
    return struct.pack("<BH", 0xAA, len(body)) + body + done(0x02)


def column_type(values):
    kinds = {type(v) for v in values if v is not None}
    if kinds <= {int}:
        return 0x26
    return 0x6D if kinds <= {int, float} else 0xE7


def value(kind, v):
    if kind == 0xE7:
        data = b"" if v is None else str(v).encode("utf-16-le")
        return struct.pack("<H", 0xFFFF if v is None else len(data)) + data
    if v is None:
        return b"\x00"
    return b"\x08" + (struct.pack("<q", v) if kind == 0x26 else struct.pack("<d", v))


def results(cursor):
    if cursor.description is None:
        return done(0x10, max(cursor.rowcount, 0))
    rows = cursor.fetchall()
    kinds = [column_type([row[i] for row in rows]) for i in range(len(cursor.description))]
    out = struct.pack("<BH", 0x81, len(kinds))
    for kind, column in zip(kinds, cursor.description):
        info = struct.pack("<BH", kind, 8000) + COLLATION if kind == 0xE7 else bytes([kind, 8])
        out += struct.pack("<IH", 0, 0x0001) + info + b_varchar(column[0])
    for row in rows:
        out += b"\xD1" + b"".join(value(kind, v) for kind, v in zip(kinds, row))
    return out + done(0x10, len(rows))


class Session(socketserver.BaseRequestHandler):
    def read_message(self):
        kind, data = None, b""
        while True:
            header = self.receive(8)
            if not header:
                return None, None
            kind, status, length = struct.unpack(">BBH", header[:4])
            data += self.receive(length - 8)
            if status & 0x01:
                return kind, data

    def receive(self, size):
        data = b""
        while len(data) < size:
            chunk = self.request.recv(size - len(data))
            if not chunk:
                return b""
            data += chunk
        return data

    def send(self, kind, data):
        chunks = [data[i:i + 4088] for i in range(0, len(data), 4088)] or [b""]
        for i, chunk in enumerate(chunks):
            last = i == len(chunks) - 1
            self.request.sendall(struct.pack(">BBHHBB", kind, 1 if last else 0, len(chunk) + 8, 0, i + 1, 0) + chunk)

    def handle(self):
        database = None
        while True:
            kind, data = self.read_message()
            if kind is None:
                return
            if kind == 0x12:  # PRELOGIN: VERSION, ENCRYPTION not supported, INSTOPT, THREADID, MARS
                options = [(0, bytes([15, 0, 0x07, 0xD0, 0, 0])), (1, b"\x02"), (2, b"\x00"), (3, b""), (4, b"\x00")]
                offset, head, body = 5 * len(options) + 1, b"", b""
                for token, payload in options:
                    head += struct.pack(">BHH", token, offset + len(body), len(payload))
                    body += payload
                self.send(0x04, head + b"\xFF" + body)
            elif kind == 0x10:  # LOGIN7
                start, length = struct.unpack_from("<HH", data, 68)
                name = data[start:start + 2 * length].decode("utf-16-le") or "master"
                with lock:
                    database = databases.setdefault(name.lower(), sqlite3.connect(":memory:", check_same_thread=False))
                ack = bytes([1, 0x74, 0, 0, 4]) + b_varchar("tds-stub") + bytes([15, 0, 0, 0])
                env = bytes([7, len(COLLATION)]) + COLLATION + b"\x00"
                self.send(0x04, struct.pack("<BH", 0xE3, len(env)) + env + struct.pack("<BH", 0xAD, len(ack)) + ack + done())
            elif kind == 0x01:  # SQL batch: skip ALL_HEADERS
                sql = data[struct.unpack_from("<I", data)[0]:].decode("utf-16-le")
                with lock:
                    try:
                        reply = results(database.execute(sql))
                    except sqlite3.Error as e:
                        reply = error(str(e))
                self.send(0x04, reply)
            elif kind == 0x06:  # attention
                self.send(0x04, done(0x20))


if __name__ == "__main__":
    socketserver.ThreadingTCPServer.allow_reuse_address = True
    socketserver.ThreadingTCPServer(("127.0.0.1", int(sys.argv[1])), Session).serve_forever()
