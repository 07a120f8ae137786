#!/usr/bin/env python3
"""Stand-in for the web sites the program reads, which these machines can't reach.

An HTTP proxy on 127.0.0.1 that answers every request from a folder of saved pages laid out as
<folder>/<host>/<path>[?query] (a path ending in / reads index.html; a page saved without its
query answers any query, such as one holding a time stamp). It prints the port it
listens on. Point the program at it with http_proxy=http://127.0.0.1:<port>.

    python3 stubs/web/serve.py <folder> [port]
"""
import mimetypes
import os
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import unquote, urlsplit


class SavedPages(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urlsplit(self.path if '://' in self.path else 'http://' + self.headers['Host'] + self.path)
        path = unquote(url.path)
        if path.endswith('/'):
            path += 'index.html'
        name = os.path.join(self.server.folder, url.hostname, path.lstrip('/'))
        if url.query and os.path.isfile(name + '?' + unquote(url.query)):
            name += '?' + unquote(url.query)
        if not os.path.isfile(name):
            self.send_error(404)
            return
        with open(name, 'rb') as f:
            body = f.read()
        self.send_response(200)
        self.send_header('Content-Type', mimetypes.guess_type(path)[0] or 'text/html')
        self.send_header('Content-Length', str(len(body)))
        self.end_headers()
        self.wfile.write(body)


if __name__ == '__main__':
    server = ThreadingHTTPServer(('127.0.0.1', int(sys.argv[2]) if len(sys.argv) > 2 else 0), SavedPages)
    server.folder = sys.argv[1]
    print(server.server_address[1], flush=True)
    server.serve_forever()
