#!/usr/bin/env python3
# Stand-in for an Ollama server (a language model can't be had here): it lists one model and streams a reply
# made from the request's last message, in Ollama's NDJSON form. Usage: server.py [PORT] (default 11434).
import json
import sys
import time
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

MODEL = "stand-in:latest"


def stamp():
    return time.strftime("%Y-%m-%dT%H:%M:%SZ", time.gmtime())


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def log_message(self, *args):
        pass

    def send(self, code, body):
        data = json.dumps(body).encode()
        self.send_response(code)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_GET(self):
        if self.path.rstrip("/") == "/api/tags":
            self.send(200, {"models": [{"name": MODEL, "model": MODEL, "modified_at": stamp(), "size": 0}]})
        else:
            self.send(404, {"error": "not found"})

    def do_POST(self):
        length = int(self.headers.get("Content-Length") or 0)
        try:
            request = json.loads(self.rfile.read(length) or b"{}")
        except ValueError:
            return self.send(400, {"error": "invalid JSON"})
        if self.path.rstrip("/") != "/api/chat":
            return self.send(404, {"error": "not found"})
        if request.get("model") != MODEL:
            return self.send(404, {"error": "model '%s' not found" % request.get("model")})
        messages = request.get("messages") or []
        last = messages[-1].get("content", "") if messages else ""
        turns = sum(1 for m in messages if m.get("role") == "user")
        reply = "You said: %s (%d of your messages in this request)" % (last, turns)
        words = reply.split(" ")
        tokens = [w if i == 0 else " " + w for i, w in enumerate(words)]
        self.send_response(200)
        self.send_header("Content-Type", "application/x-ndjson")
        self.send_header("Transfer-Encoding", "chunked")
        self.end_headers()
        for token in tokens:
            self.chunk({"model": MODEL, "created_at": stamp(), "message": {"role": "assistant", "content": token}, "done": False})
        self.chunk({"model": MODEL, "created_at": stamp(), "message": {"role": "assistant", "content": ""}, "done": True})
        self.wfile.write(b"0\r\n\r\n")

    def chunk(self, body):
        data = (json.dumps(body) + "\n").encode()
        self.wfile.write(b"%x\r\n%s\r\n" % (len(data), data))
        self.wfile.flush()


if __name__ == "__main__":
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 11434
    server = ThreadingHTTPServer(("127.0.0.1", port), Handler)
    print("Ollama stand-in on http://127.0.0.1:%d" % port, flush=True)
    server.serve_forever()
