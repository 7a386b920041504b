#!/usr/bin/env python3
"""Stand-in for BelvoTo's download server and statistics server, on 127.0.0.1:8765.
GET serves the files in stubs/www/; POST takes one status report and prints it as one line."""
import http.server
import os

PORT = 8765
ROOT = os.path.join(os.path.dirname(os.path.abspath(__file__)), 'www')


class Handler(http.server.SimpleHTTPRequestHandler):
    protocol_version = 'HTTP/1.1'

    def __init__(self, *args, **kwargs):
        super().__init__(*args, directory=ROOT, **kwargs)

    def do_POST(self):
        report = self.rfile.read(int(self.headers.get('Content-Length', 0)))
        print(report.decode('utf-8').replace('\n', ' '), flush=True)
        self.send_response(200)
        self.send_header('Content-Length', '0')
        self.end_headers()


http.server.ThreadingHTTPServer(('127.0.0.1', PORT), Handler).serve_forever()
