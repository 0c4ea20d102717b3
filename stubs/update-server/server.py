#!/usr/bin/env python3
"""Stand-in for the update server that Form1 names (not the real one): serves FOLDER on 127.0.0.1:PORT,
mapping the path of each request's URL to a file under FOLDER. The updater reaches it as its HTTP proxy,
so a request carries the full URL, e.g. http://<host>/<app>/AppUpdates/AppVersions.xml.
Usage: server.py FOLDER PORT"""
import functools
import http.server
import sys
import urllib.parse


class Handler(http.server.SimpleHTTPRequestHandler):
    def translate_path(self, path):
        return super().translate_path(urllib.parse.urlsplit(path).path)


folder, port = sys.argv[1], int(sys.argv[2])
http.server.ThreadingHTTPServer(("127.0.0.1", port), functools.partial(Handler, directory=folder)).serve_forever()
