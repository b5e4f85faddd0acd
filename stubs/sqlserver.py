#!/usr/bin/env python3
"""Stand-in for Microsoft SQL Server, for running and testing XML_Import where no SQL Server exists.

It speaks just enough TDS for System.Data.SqlClient (prelogin, login, SQL batch, sp_executesql RPC)
and hands every statement on to one SQLite database file, whatever the Initial Catalog says.
It listens on 127.0.0.1 only and accepts any login.

    python3 stubs/sqlserver.py PORT DATABASE_FILE [SCRIPT.sql ...]

PORT 0 takes a free port. The scripts run once at start; then it prints "listening on 127.0.0.1,PORT".
"""
import datetime
import re
import socketserver
import sqlite3
import struct
import sys

COLLATION = bytes([0x09, 0x04, 0xD0, 0x00, 0x34])
BASE = datetime.datetime(1900, 1, 1)
DATE_LITERAL = re.compile(r"'(\d{2})/(\d{2})/(\d{4})(?: (\d{2}:\d{2}:\d{2}))?'")
DELETE_WITHOUT_FROM = re.compile(r"^\s*delete\s+(?!from\b)", re.I)


def to_datetime(raw):
    text = raw.decode()
    try:
        return datetime.datetime.fromisoformat(text)
    except ValueError:
        return text


sqlite3.register_converter("datetime", to_datetime)


def to_sqlite(sql):
    """T-SQL as this program writes it, in SQLite's dialect."""
    sql = DATE_LITERAL.sub(lambda m: "'%s-%s-%s %s'" % (m[3], m[2], m[1], m[4] or "00:00:00"), sql)
    return DELETE_WITHOUT_FROM.sub("delete from ", sql)


def b_varchar(text):
    data = text.encode("utf-16-le")
    return bytes([len(text)]) + data


def us_varchar(text):
    return struct.pack("<H", len(text)) + text.encode("utf-16-le")


def token(kind, body):
    return bytes([kind]) + struct.pack("<H", len(body)) + body


def done(status, count):
    return b"\xfd" + struct.pack("<HHQ", status, 0, count)


# --- Parameters of an RPC request: (name, value, next offset)
def read_param(data, pos):
    n = data[pos]
    name = data[pos + 1:pos + 1 + 2 * n].decode("utf-16-le")
    pos += 1 + 2 * n + 1  # status byte
    kind = data[pos]
    pos += 1
    if kind == 0xE7:  # NVARCHAR, PLP past 4000 characters
        maxlen = struct.unpack_from("<H", data, pos)[0]
        pos += 2 + 5
        if maxlen == 0xFFFF:
            total = struct.unpack_from("<Q", data, pos)[0]
            pos += 8
            if total == 0xFFFFFFFFFFFFFFFF:
                return name, None, pos
            chunks = b""
            while True:
                size = struct.unpack_from("<I", data, pos)[0]
                pos += 4
                if size == 0:
                    return name, chunks.decode("utf-16-le"), pos
                chunks += data[pos:pos + size]
                pos += size
        size = struct.unpack_from("<H", data, pos)[0]
        pos += 2
        if size == 0xFFFF:
            return name, None, pos
        return name, data[pos:pos + size].decode("utf-16-le"), pos + size
    if kind == 0x63:  # NTEXT
        pos += 4 + 5
        size = struct.unpack_from("<i", data, pos)[0]
        pos += 4
        if size < 0:
            return name, None, pos
        return name, data[pos:pos + size].decode("utf-16-le"), pos + size
    if kind in (0x26, 0x6D, 0x6F):  # INTN, FLTN, DATETIMN
        size = data[pos + 1]
        pos += 2
        raw = data[pos:pos + size]
        pos += size
        if size == 0:
            return name, None, pos
        if kind == 0x26:
            return name, int.from_bytes(raw, "little", signed=True), pos
        if kind == 0x6D:
            return name, struct.unpack("<d", raw)[0], pos
        days, ticks = struct.unpack("<iI", raw)
        value = BASE + datetime.timedelta(days=days, milliseconds=round(ticks * 10 / 3))
        return name, value.isoformat(" "), pos
    raise ValueError("Parametertyp 0x%02X wird nicht unterstützt" % kind)


# --- Result sets
def column_kind(values):
    kinds = {type(v) for v in values if v is not None}
    if kinds == {int}:
        return 0x26
    if kinds and kinds <= {int, float}:
        return 0x6D
    if kinds == {datetime.datetime}:
        return 0x6F
    return 0xE7


def encode_value(kind, value):
    if kind == 0xE7:
        if value is None:
            return b"\xff" * 8
        data = str(value).encode("utf-16-le")
        chunk = struct.pack("<I", len(data)) + data if data else b""
        return struct.pack("<Q", len(data)) + chunk + b"\x00\x00\x00\x00"
    if value is None:
        return b"\x00"
    if kind == 0x26:
        return b"\x04" + struct.pack("<i", value)
    if kind == 0x6D:
        return b"\x08" + struct.pack("<d", value)
    delta = value - BASE
    ticks = round((delta.seconds + delta.microseconds / 1e6) * 300)
    return b"\x08" + struct.pack("<iI", delta.days, ticks)


def result_set(cursor):
    rows = cursor.fetchall()
    names = [d[0] for d in cursor.description]
    kinds = [column_kind([r[i] for r in rows]) for i in range(len(names))]
    out = b"\x81" + struct.pack("<H", len(names))
    for name, kind in zip(names, kinds):
        out += struct.pack("<IH", 0, 0x0001) + bytes([kind])
        out += b"\xff\xff" + COLLATION if kind == 0xE7 else bytes([4 if kind == 0x26 else 8])
        out += b_varchar(name)
    for row in rows:
        out += b"\xd1" + b"".join(encode_value(k, v) for k, v in zip(kinds, row))
    return out + done(0x10, len(rows))


def error(message):
    body = struct.pack("<iBB", 50000, 1, 16) + us_varchar(message) + b_varchar("stubs") + b_varchar("")
    return token(0xAA, body + struct.pack("<i", 1)) + done(0x02, 0)


class Verbindung(socketserver.BaseRequestHandler):
    def read_message(self):
        kind, data = None, b""
        while True:
            header = self.read_exactly(8)
            if header is None:
                return None, None
            kind, status, length = header[0], header[1], struct.unpack(">H", header[2:4])[0]
            data += self.read_exactly(length - 8)
            if status & 0x01:
                return kind, data

    def read_exactly(self, n):
        data = b""
        while len(data) < n:
            part = self.request.recv(n - len(data))
            if not part:
                return None
            data += part
        return data

    def send(self, payload):
        size = 4096 - 8
        parts = [payload[i:i + size] for i in range(0, len(payload), size)] or [b""]
        for number, part in enumerate(parts, 1):
            status = 0x01 if number == len(parts) else 0x00
            header = struct.pack(">BBHHBB", 0x04, status, len(part) + 8, 0, number % 256, 0)
            self.request.sendall(header + part)

    def run(self, sql, params):
        try:
            cursor = self.db.execute(to_sqlite(sql), params)
            if cursor.description:
                return result_set(cursor)
            return done(0x10, max(cursor.rowcount, 0))
        except (sqlite3.Error, ValueError) as ex:
            return error(str(ex))

    def handle(self):
        self.db = sqlite3.connect(self.server.database, isolation_level=None,
                                  detect_types=sqlite3.PARSE_DECLTYPES, check_same_thread=False)
        while True:
            kind, data = self.read_message()
            if kind is None:
                break
            if kind == 0x12:  # PRELOGIN: version, no encryption
                self.send(bytes([0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF]) +
                          bytes([16, 0, 0, 0, 0, 0]) + b"\x02")
            elif kind == 0x10:  # LOGIN7: any login
                login = b"\x01" + bytes([0x74, 0, 0, 4]) + b_varchar("stubs") + bytes([16, 0, 0, 0])
                self.send(token(0xE3, b"\x07" + bytes([5]) + COLLATION + b"\x00") +
                          token(0xAD, login) + done(0, 0))
            elif kind == 0x01:  # SQL batch: ALL_HEADERS, then the text
                skip = struct.unpack_from("<I", data)[0]
                self.send(self.run(data[skip:].decode("utf-16-le"), {}))
            elif kind == 0x03:  # RPC sp_executesql: statement, declarations, @p0 ...
                try:
                    pos = struct.unpack_from("<I", data)[0] + 6  # 0xFFFF, proc id, flags
                    values = []
                    while pos < len(data):
                        name, value, pos = read_param(data, pos)
                        values.append((name, value))
                    reply = self.run(values[0][1], {n.lstrip("@"): v for n, v in values[2:]})
                except (ValueError, IndexError, struct.error) as ex:
                    reply = error(str(ex))
                self.send(reply)
        self.db.close()


class Server(socketserver.ThreadingTCPServer):
    daemon_threads = True
    allow_reuse_address = True


def main():
    port, database, scripts = int(sys.argv[1]), sys.argv[2], sys.argv[3:]
    db = sqlite3.connect(database)
    for script in scripts:
        with open(script, encoding="utf-8") as f:
            db.executescript(to_sqlite(f.read()))
    db.close()
    server = Server(("127.0.0.1", port), Verbindung)
    server.database = database
    print("listening on 127.0.0.1,%d" % server.server_address[1], flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
