#!/usr/bin/env python3
"""Stand-in for the Seq log server, which can't be had here.

Accepts the batches that Serilog.Sinks.Seq posts to /api/events/raw (compact JSON, one event a
line) and appends the events to events.jsonl beside this file. Listens on 127.0.0.1:5341, the
LoggerSettings:SeqUrl of appsettings.json; a port may be given as the first argument.
"""
import os
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from threading import Lock

EVENTS = os.path.join(os.path.dirname(os.path.abspath(__file__)), "events.jsonl")
LOCK = Lock()


class SeqHandler(BaseHTTPRequestHandler):
    def do_POST(self):
        if self.path.split("?")[0].rstrip("/") != "/api/events/raw":
            self.send_error(404)
            return
        body = self.rfile.read(int(self.headers.get("Content-Length", 0))).decode("utf-8")
        events = [line for line in body.splitlines() if line.strip()]
        with LOCK, open(EVENTS, "a", encoding="utf-8") as out:
            out.writelines(line + "\n" for line in events)
        reply = b'{"MinimumLevelAccepted":null}'
        self.send_response(201)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(reply)))
        self.end_headers()
        self.wfile.write(reply)

    def log_message(self, *args):
        pass


if __name__ == "__main__":
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 5341
    ThreadingHTTPServer(("127.0.0.1", port), SeqHandler).serve_forever()
