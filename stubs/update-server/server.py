#!/usr/bin/env python3
"""Stand-in for the plug-in's update server (http://update.example/viewer/Config/).

A small static file server on loopback that answers GalraNexUpdate.xml and cadplugin-service.png
from this folder, also when asked through a proxy (then the request line holds the whole URL).
The plug-in reaches it with http_proxy pointed here. Usage: server.py [port], 8808 by default.
"""
import http.server
import os
import sys
import urllib.parse

HERE = os.path.dirname(os.path.abspath(__file__))
SERVED = ("GalraNexUpdate.xml", "cadplugin-service.png")


class Handler(http.server.SimpleHTTPRequestHandler):
    def translate_path(self, path):
        path = urllib.parse.urlsplit(path).path
        name = path.rsplit("/", 1)[-1]
        if path == "/viewer/Config/" + name and name in SERVED:
            return os.path.join(HERE, name)
        return os.path.join(HERE, "not-served")


port = int(sys.argv[1]) if len(sys.argv) > 1 else 8808
http.server.ThreadingHTTPServer(("127.0.0.1", port), Handler).serve_forever()
