#!/usr/bin/env python3
# Stand-in for the OpenStreetMap services the address component calls (Nominatim reverse geocoding, the Overpass API
# and the tile server), which can't be had here. It answers from a small OSM file (area.osm beside it): /reverse gives
# the nearest addressed element to lat/lon, the interpreter gives the nodes and ways inside the query's box, and
# /{z}/{x}/{y}.png gives a blank 256-pixel tile (no tile renderer). Usage: server.py [PORT] [OSM FILE] (default 8088).
import math
import os
import re
import struct
import sys
import zlib
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, unquote_plus, urlparse
from xml.etree import ElementTree
from xml.sax.saxutils import escape, quoteattr


def load(path):
    root = ElementTree.parse(path).getroot()
    nodes = {n.get("id"): n for n in root.iter("node")}
    ways = list(root.iter("way"))
    return nodes, ways


def tags(element):
    return {t.get("k"): t.get("v") for t in element.findall("tag")}


def position(element, nodes):
    if element.tag == "node":
        return float(element.get("lat")), float(element.get("lon"))
    points = [nodes[nd.get("ref")] for nd in element.findall("nd") if nd.get("ref") in nodes]
    return (sum(float(n.get("lat")) for n in points) / len(points),
            sum(float(n.get("lon")) for n in points) / len(points)) if points else None


def distance(a, b):
    la1, lo1, la2, lo2 = map(math.radians, (a[0], a[1], b[0], b[1]))
    h = math.sin((la2 - la1) / 2) ** 2 + math.cos(la1) * math.cos(la2) * math.sin((lo2 - lo1) / 2) ** 2
    return 6371000 * 2 * math.asin(math.sqrt(h))


def reverse(nodes, ways, lat, lon, reach=1000.0):
    best = None
    for element in list(nodes.values()) + ways:
        t = tags(element)
        if "addr:street" not in t:
            continue
        where = position(element, nodes)
        if where is None:
            continue
        d = distance((lat, lon), where)
        if d <= reach and (best is None or d < best[0]):
            best = (d, element, t, where)
    if best is None:
        return "<reversegeocode><error>Unable to geocode</error></reversegeocode>"
    _, element, t, where = best
    parts = [("house_number", t.get("addr:housenumber")), ("road", t.get("addr:street")), ("city", t.get("addr:city")),
             ("postcode", t.get("addr:postcode")), ("country", t.get("addr:country"))]
    parts = [(k, v) for k, v in parts if v]
    full = ", ".join(v for _, v in parts)
    return ('<?xml version="1.0" encoding="UTF-8"?>\n<reversegeocode>'
            f'<result osm_type={quoteattr(element.tag)} osm_id={quoteattr(element.get("id"))} '
            f'lat="{where[0]:.7f}" lon="{where[1]:.7f}">{escape(full)}</result><addressparts>'
            + "".join(f"<{k}>{escape(v)}</{k}>" for k, v in parts) + "</addressparts></reversegeocode>")


def overpass(nodes, ways, query):
    box = re.search(r"node\(\s*([-\d.]+)\s*,\s*([-\d.]+)\s*,\s*([-\d.]+)\s*,\s*([-\d.]+)\s*\)", query)
    if not box:
        return None
    south, west, north, east = map(float, box.groups())

    def inside(n):
        return south <= float(n.get("lat")) <= north and west <= float(n.get("lon")) <= east

    keep = {i for i, n in nodes.items() if inside(n)}
    chosen = [w for w in ways if any(nd.get("ref") in keep for nd in w.findall("nd"))]
    for w in chosen:
        keep.update(nd.get("ref") for nd in w.findall("nd") if nd.get("ref") in nodes)
    out = ['<?xml version="1.0" encoding="UTF-8"?>', '<osm version="0.6" generator="Overpass API stand-in">']
    out += ["  " + ElementTree.tostring(nodes[i], encoding="unicode").strip() for i in sorted(keep, key=int)]
    out += ["  " + ElementTree.tostring(w, encoding="unicode").strip() for w in chosen]
    out.append("</osm>")
    return "\n".join(out) + "\n"


def blank_png(size=256):
    def chunk(kind, data):
        return struct.pack(">I", len(data)) + kind + data + struct.pack(">I", zlib.crc32(kind + data) & 0xFFFFFFFF)
    rows = b"".join(b"\x00" + b"\xff\xff\xff" * size for _ in range(size))
    return (b"\x89PNG\r\n\x1a\n" + chunk(b"IHDR", struct.pack(">IIBBBBB", size, size, 8, 2, 0, 0, 0))
            + chunk(b"IDAT", zlib.compress(rows)) + chunk(b"IEND", b""))


BLANK_TILE = blank_png()


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"
    nodes, ways = {}, []

    def log_message(self, *args):
        pass

    def send(self, code, body, kind):
        data = body.encode("utf-8") if isinstance(body, str) else body
        self.send_response(code)
        self.send_header("Content-Type", kind)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_GET(self):
        url = urlparse(self.path)
        q = parse_qs(url.query)
        if url.path.rstrip("/").endswith("/reverse"):
            try:
                lat, lon = float(q["lat"][0]), float(q["lon"][0])
            except (KeyError, ValueError):
                return self.send(400, "<error>lat and lon are needed</error>", "text/xml")
            return self.send(200, reverse(self.nodes, self.ways, lat, lon), "text/xml; charset=utf-8")
        tile = re.fullmatch(r"/(\d+)/(\d+)/(\d+)\.png", url.path)
        if tile:
            z, x, y = map(int, tile.groups())
            if x < 2 ** z and y < 2 ** z:
                return self.send(200, BLANK_TILE, "image/png")
        if url.path.rstrip("/").endswith("/interpreter") and "data" in q:
            return self.answer(q["data"][0])
        self.send(404, "not found", "text/plain")

    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length") or 0)).decode("utf-8")
        if not urlparse(self.path).path.rstrip("/").endswith("/interpreter"):
            return self.send(404, "not found", "text/plain")
        self.answer(unquote_plus(body[5:]) if body.startswith("data=") else body)

    def answer(self, query):
        result = overpass(self.nodes, self.ways, query)
        if result is None:
            return self.send(400, "<error>the query needs a node(south,west,north,east) box</error>", "text/xml")
        self.send(200, result, "application/osm3s+xml; charset=utf-8")


def main():
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 8088
    path = sys.argv[2] if len(sys.argv) > 2 else os.path.join(os.path.dirname(os.path.abspath(__file__)), "area.osm")
    Handler.nodes, Handler.ways = load(path)
    server = ThreadingHTTPServer(("127.0.0.1", port), Handler)
    print(f"serving {path} on http://127.0.0.1:{port}", flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
