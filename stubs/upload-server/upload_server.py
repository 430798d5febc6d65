#!/usr/bin/env python3
# Stand-in for the exam server's upload address (http_manager's uploadUrl): takes the multipart
# POST, stores each file of field "files" as <name>_<seq><ext> (seqs from the form field
# seqNumbers, in order), answers {"code":200,"msg":"ok","data":[url per file]}; without a token
# header: {"code":401,"msg":"token missing","data":null}. GET /files/<name> serves a stored file.
# Usage: python3 upload_server.py [port=8090] [folder=./uploads]   (127.0.0.1 only)
import email.parser
import email.policy
import json
import os
import sys
import urllib.parse
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

PORT = int(sys.argv[1]) if len(sys.argv) > 1 else 8090
FOLDER = os.path.abspath(sys.argv[2] if len(sys.argv) > 2 else "./uploads")


def utf8(text):
    # Non-ASCII header bytes come out of the parser as surrogate escapes.
    return text.encode("utf-8", "surrogateescape").decode("utf-8")


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"  # keeps the uploader's connections open, as a web server does

    def reply(self, status, body, ctype="application/json; charset=utf-8"):
        self.send_response(status)
        self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        if not self.headers.get("token"):
            return self.reply(200, json.dumps({"code": 401, "msg": "token missing", "data": None}).encode())
        head = ("Content-Type: " + self.headers.get("Content-Type", "") + "\r\n\r\n").encode()
        msg = email.parser.BytesParser(policy=email.policy.HTTP).parsebytes(head + body)
        fields, files = {}, []
        for part in msg.iter_parts():
            name = part.get_param("name", header="content-disposition")
            data = part.get_payload(decode=True)
            if part.get_filename() is None:
                fields[name] = data.decode("utf-8")
            elif name == "files":
                files.append((os.path.basename(utf8(part.get_filename())), data))
        seqs = [s.strip() for s in fields.get("seqNumbers", "").split(",") if s.strip()]
        if len(seqs) < len(files):
            return self.reply(200, json.dumps({"code": 400, "msg": "seqNumbers do not match files", "data": None}).encode())
        os.makedirs(FOLDER, exist_ok=True)
        urls = []
        for (name, data), seq in zip(files, seqs):
            stem, ext = os.path.splitext(name)
            stored = stem + "_" + seq + ext
            with open(os.path.join(FOLDER, stored), "wb") as f:
                f.write(data)
            urls.append("http://127.0.0.1:%d/files/%s" % (PORT, urllib.parse.quote(stored)))
        self.reply(200, json.dumps({"code": 200, "msg": "ok", "data": urls}).encode())

    def do_GET(self):
        path = urllib.parse.unquote(urllib.parse.urlparse(self.path).path)
        name = os.path.basename(path)
        file = os.path.join(FOLDER, name)
        if not path.startswith("/files/") or not name or not os.path.isfile(file):
            return self.reply(404, b"not found", "text/plain")
        with open(file, "rb") as f:
            self.reply(200, f.read(), "application/octet-stream")


if __name__ == "__main__":
    ThreadingHTTPServer(("127.0.0.1", PORT), Handler).serve_forever()
