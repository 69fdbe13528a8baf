#!/usr/bin/env python3
"""Stand-in for the product's update server, which can't be had here.

A small HTTPS server on this machine that answers the programs' /update/ask.php from the
catalogue beside it (catalogue.json) and serves the catalogue's files under /files/.
  t=d (the updater; cl, ap, en): <updates><update>...</update></updates> with each entry of
      the lists cl, ap, en newer than the version asked for, with no whitespace between elements.
  t=a (the loader's update check; cl, ap, en, up): "new:<url of updater.exe>" when the
      catalogue's updater is newer than up, "upd" when one of cl, ap, en is older than its
      newest entry, else an empty body.
Files are looked up in stubs/files, then in bin/ (the built programs); the client zip
tibia<ver>.zip is made from the client stand-in (stubs/client) and sent slowly. A file asked for
with the query "nolength" is sent without Content-Length. In .xml files "@BASE@" is
replaced by this server's address. On start it makes its own certificate for localhost and
has Mono trust it (cert-sync --user).
Usage: python3 stubs/update_server.py [port]   (default 8443; UPDATE_PATH is then
https://localhost:8443/update/ask.php)
"""
import io, json, os, ssl, subprocess, sys, time, zipfile
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlparse, parse_qs
from xml.sax.saxutils import escape

HERE = os.path.dirname(os.path.abspath(__file__))
FOLDERS = [os.path.join(HERE, "files"), os.path.join(HERE, "..", "bin")]
PORT = int(sys.argv[1]) if len(sys.argv) > 1 else 8443
BASE = "https://localhost:%d" % PORT


def catalogue():
    with open(os.path.join(HERE, "catalogue.json")) as f:
        return json.load(f)


def newer(entries, versions, lists):
    return [e for e in entries if e["list"] in lists and e["version"] > versions.get(e["list"], 0)]


def answer(query):
    versions = {k: int(v[0]) for k, v in query.items() if k in ("cl", "ap", "en", "up")}
    entries = catalogue()
    if query.get("t", [""])[0] == "d":
        body = "".join(
            "<update><name>%s</name><desc>%s</desc><url>%s/files/%s</url><path>%s</path>"
            "<reload>%d</reload><restart>%d</restart></update>"
            % (escape(e["name"]), escape(e["desc"]), BASE, e["file"], escape(e["path"]),
               e["reload"], e["restart"])
            for e in newer(entries, versions, ("cl", "ap", "en")))
        return "<updates>%s</updates>" % body
    updater = newer(entries, versions, ("up",))
    if updater:
        return "new:%s/files/%s" % (BASE, updater[0]["file"])
    return "upd" if newer(entries, versions, ("cl", "ap", "en")) else ""


def client_zip(name):
    """tibia<ver>.zip: the client stand-in as tibia.exe with its tibia.dat and tibia.spr."""
    exe = os.path.join(HERE, "client", "bin", "tibia.exe")
    if not name.startswith("tibia") or not os.path.isfile(exe):
        return None
    buf = io.BytesIO()
    with zipfile.ZipFile(buf, "w") as z:
        z.write(exe, "tibia.exe")
        z.writestr("tibia.dat", "data of " + name)
        # Sprites as large as a real client's, stored, so that a download takes a while.
        z.writestr("tibia.spr", bytes(2 * 1024 * 1024), zipfile.ZIP_STORED)
    return buf.getvalue()


def read_file(name):
    if "/" in name or "\\" in name or name.startswith("."):
        return None
    for folder in FOLDERS:
        path = os.path.join(folder, name)
        if os.path.isfile(path):
            with open(path, "rb") as f:
                data = f.read()
            return data.replace(b"@BASE@", BASE.encode()) if name.endswith(".xml") else data
    if name.endswith(".zip"):
        return client_zip(name[:-4])
    return None


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urlparse(self.path)
        if url.path == "/update/ask.php":
            data = answer(parse_qs(url.query)).encode()
        elif url.path.startswith("/files/"):
            data = read_file(url.path[len("/files/"):])
        else:
            data = None
        if data is None:
            self.send_error(404)
            return
        self.send_response(200)
        if url.query != "nolength":
            self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        # Client zips go out slowly, 320 kB/s, so that their progress and cancel can be seen.
        step = 32 * 1024 if url.path.endswith(".zip") else max(len(data), 1)
        for i in range(0, len(data), step):
            self.wfile.write(data[i:i + step])
            if step < len(data):
                time.sleep(0.1)


def certificate():
    # A subject of its own, so that Mono finds this certificate and not another localhost one.
    folder = os.path.join(HERE, ".cert")
    crt, key = os.path.join(folder, "cert.crt"), os.path.join(folder, "cert.key")
    if not os.path.isfile(crt):
        os.makedirs(folder, exist_ok=True)
        subprocess.run(["openssl", "req", "-x509", "-newkey", "rsa:2048", "-nodes", "-days", "365",
                        "-subj", "/CN=localhost/O=update stand-in %d" % os.getpid(), "-addext", "subjectAltName=DNS:localhost,IP:127.0.0.1",
                        "-keyout", key, "-out", crt], check=True, capture_output=True)
    subprocess.run(["cert-sync", "--user", crt], check=True, capture_output=True)
    return crt, key


if __name__ == "__main__":
    crt, key = certificate()
    server = ThreadingHTTPServer(("127.0.0.1", PORT), Handler)
    context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    context.load_cert_chain(crt, key)
    server.socket = context.wrap_socket(server.socket, server_side=True)
    print("update server on " + BASE, flush=True)
    server.serve_forever()
