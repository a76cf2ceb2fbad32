"""Stand-in for SQL Server: a small TDS 7.4 server that answers SQL batches from a SQLite database.

Usage: server.py DATABASE [PORT]   (PORT defaults to 1433; it listens on 127.0.0.1 only)

It serves what SqlClient sends for the Import job: PRELOGIN (encryption not supported, so the
connection string says Encrypt=False), LOGIN7 (any credentials) and SQL batches, answered with
COLMETADATA, ROW and DONE tokens, or with ERROR and DONE when a statement fails. The T-SQL is handed
to SQLite with GETDATE() registered and the few spellings that SQLite refuses mended.
"""
import datetime
import re
import socketserver
import sqlite3
import struct
import sys

PACKET_SIZE = 4096
# Packet types
SQL_BATCH, PRELOGIN, LOGIN7, ATTENTION, REPLY = 0x01, 0x12, 0x10, 0x06, 0x04
# Token types
COLMETADATA, ROW, DONE, ERROR, LOGINACK, ENVCHANGE = 0x81, 0xD1, 0xFD, 0xAA, 0xAD, 0xE3
DONE_COUNT, DONE_ERROR, DONE_ATTN = 0x10, 0x02, 0x20
# Type infos: bigint, float, nvarchar and datetime, all nullable
INTN, FLTN, NVARCHAR, DATETIMN = 0x26, 0x6D, 0xE7, 0x6F
COLLATION = bytes([0x09, 0x04, 0xD0, 0x00, 0x34])
EPOCH_1900 = datetime.datetime(1900, 1, 1)

sqlite3.register_converter("DATETIME", lambda b: datetime.datetime.fromisoformat(b.decode()))


def b_varchar(text):
    data = text.encode("utf-16-le")
    return bytes([len(text)]) + data


def us_varchar(text):
    return struct.pack("<H", len(text)) + text.encode("utf-16-le")


def done(status=0, count=0, cmd=0):
    return struct.pack("<BHHQ", DONE, status, cmd, count)


def env_change(kind, new, old=b"\x00"):
    body = bytes([kind]) + new + old
    return struct.pack("<BH", ENVCHANGE, len(body)) + body


def error(number, message, line=1):
    body = (struct.pack("<iBB", number, 1, 16) + us_varchar(message) + b_varchar("stand-in")
            + b_varchar("") + struct.pack("<i", line))
    return struct.pack("<BH", ERROR, len(body)) + body


def column_type(values):
    """The SQL Server type of a result column from its values; a column of NULLs is text."""
    kinds = {type(v) for v in values if v is not None}
    if kinds and kinds <= {int, bool}:
        return INTN
    if kinds and kinds <= {int, bool, float}:
        return FLTN
    if kinds == {datetime.datetime}:
        return DATETIMN
    return NVARCHAR


def col_metadata(names, types):
    out = bytearray(struct.pack("<BH", COLMETADATA, len(names)))
    for name, kind in zip(names, types):
        out += struct.pack("<IH", 0, 0x0001) + bytes([kind])
        if kind == NVARCHAR:
            out += struct.pack("<H", 8000) + COLLATION
        else:
            out += bytes([8])
        out += b_varchar(name)
    return bytes(out)


def value(kind, v):
    if kind == NVARCHAR:
        if v is None:
            return b"\xff\xff"
        data = str(v).encode("utf-16-le")
        return struct.pack("<H", len(data)) + data
    if v is None:
        return b"\x00"
    if kind == INTN:
        return struct.pack("<Bq", 8, int(v))
    if kind == FLTN:
        return struct.pack("<Bd", 8, float(v))
    delta = v - EPOCH_1900
    ticks = round((delta.seconds + delta.microseconds / 1e6) * 300)
    return struct.pack("<BiI", 8, delta.days, ticks)


def to_sqlite(sql):
    """Mends what T-SQL accepts and SQLite refuses: a number run into a keyword, as in '1AND'."""
    return re.sub(r"(\d)(AND|OR)\b", r"\1 \2", sql, flags=re.IGNORECASE)


def run_batch(db, sql):
    try:
        cursor = db.execute(to_sqlite(sql))
        rows = cursor.fetchall()
    except sqlite3.Error as e:
        return error(102, f"Statement failed: {e}") + done(DONE_ERROR)
    if cursor.description is None:
        return done(DONE_COUNT, max(cursor.rowcount, 0))
    names = [d[0] for d in cursor.description]
    types = [column_type([r[i] for r in rows]) for i in range(len(names))]
    out = bytearray(col_metadata(names, types))
    for r in rows:
        out.append(ROW)
        for kind, v in zip(types, r):
            out += value(kind, v)
    return bytes(out + done(DONE_COUNT, len(rows), 0xC1))


def prelogin_reply():
    options = [(0x00, bytes([15, 0, 0x07, 0xD0, 0, 0])),  # version 15.0.2000
               (0x01, b"\x02"),  # encryption not supported
               (0x02, b"\x00"),  # no instance name to check
               (0x03, b""),  # thread id
               (0x04, b"\x00")]  # no MARS
    offset = len(options) * 5 + 1
    table, data = bytearray(), bytearray()
    for token, payload in options:
        table += struct.pack(">BHH", token, offset + len(data), len(payload))
        data += payload
    return bytes(table) + b"\xff" + bytes(data)


def login_reply():
    ack = bytes([1]) + bytes([0x74, 0, 0, 4]) + b_varchar("Microsoft SQL Server") + bytes([15, 0, 0x07, 0xD0])
    return (env_change(1, b_varchar("master"), b_varchar("master"))
            + env_change(7, bytes([len(COLLATION)]) + COLLATION)
            + env_change(4, b_varchar(str(PACKET_SIZE)), b_varchar(str(PACKET_SIZE)))
            + struct.pack("<BH", LOGINACK, len(ack)) + ack + done())


class Handler(socketserver.BaseRequestHandler):
    def read_exact(self, n):
        data = bytearray()
        while len(data) < n:
            chunk = self.request.recv(n - len(data))
            if not chunk:
                raise ConnectionError("client closed")
            data += chunk
        return bytes(data)

    def read_message(self):
        """One message of one or more packets: its type and its payload."""
        payload = bytearray()
        while True:
            kind, status, length = struct.unpack(">BBH", self.read_exact(4))
            self.read_exact(4)
            payload += self.read_exact(length - 8)
            if status & 0x01:
                return kind, bytes(payload)

    def send(self, payload):
        chunk = PACKET_SIZE - 8
        parts = [payload[i:i + chunk] for i in range(0, len(payload), chunk)] or [b""]
        for i, part in enumerate(parts):
            last = i == len(parts) - 1
            header = struct.pack(">BBHHBB", REPLY, 0x01 if last else 0x00, len(part) + 8, 0, (i + 1) % 256, 0)
            self.request.sendall(header + part)

    def handle(self):
        db = sqlite3.connect(self.server.database, detect_types=sqlite3.PARSE_DECLTYPES)
        db.create_function("GETDATE", 0, lambda: datetime.datetime.now().strftime("%Y-%m-%d %H:%M:%S"))
        try:
            while True:
                kind, payload = self.read_message()
                if kind == PRELOGIN:
                    self.send(prelogin_reply())
                elif kind == LOGIN7:
                    self.send(login_reply())
                elif kind == SQL_BATCH:
                    headers = struct.unpack("<I", payload[:4])[0]
                    self.send(run_batch(db, payload[headers:].decode("utf-16-le")))
                elif kind == ATTENTION:
                    self.send(done(DONE_ATTN))
                else:
                    self.send(error(40000, f"Packet type {kind} is not served by the stand-in") + done(DONE_ERROR))
        except ConnectionError:
            pass
        finally:
            db.close()


class Server(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True


def main(argv):
    if len(argv) not in (2, 3):
        print("usage: server.py DATABASE [PORT]", file=sys.stderr)
        return 2
    port = int(argv[2]) if len(argv) == 3 else 1433
    with Server(("127.0.0.1", port), Handler) as server:
        server.database = argv[1]
        print(f"SQL Server stand-in serving {argv[1]} on 127.0.0.1:{port}", flush=True)
        server.serve_forever()
    return 0


if __name__ == "__main__":
    sys.exit(main(sys.argv))
