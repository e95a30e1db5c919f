#!/usr/bin/env python3
"""Stands in for the GNag update server (gnag.example), which can't be had here.

usage: update_server.py PORT DEFINITIONS_FILE PROGRAM_BUILD

Serves DEFINITIONS_FILE at /updates/GNagDefs.xml and answers /updates/version.txt with
'GNag Version Info', the Version of that file's GNag_Definitions element (read at each
request) and PROGRAM_BUILD. GNag reaches it as its proxy (http_proxy=http://127.0.0.1:PORT),
so a request line carries the whole URL, of which only the path is used."""
import sys
import urllib.parse
import xml.etree.ElementTree
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

PORT, DEFINITIONS, BUILD = int(sys.argv[1]), sys.argv[2], sys.argv[3]


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        path = urllib.parse.urlsplit(self.path).path
        if path == "/updates/GNagDefs.xml":
            with open(DEFINITIONS, "rb") as f:
                body = f.read()
        elif path == "/updates/version.txt":
            version = xml.etree.ElementTree.parse(DEFINITIONS).getroot().get("Version")
            body = ("GNag Version Info\n%s\n%s\n" % (version, BUILD)).encode()
        else:
            self.send_error(404)
            return
        self.send_response(200)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


ThreadingHTTPServer(("127.0.0.1", PORT), Handler).serve_forever()
