# Stand-in for the portal's Cloud Config API (GetSettings, SetCloudConfigLog) where the web app
# does not run: it answers on 127.0.0.1 whether this user's profile switch is pending, and prints
# each log line that the profile switcher posts.
# usage: python3 cloudconfig_api.py PORT pending|none
import json, sys
from http.server import BaseHTTPRequestHandler, HTTPServer
pending = sys.argv[2] == 'pending'
class H(BaseHTTPRequestHandler):
    def _send(self, obj):
        b = json.dumps(obj).encode(); self.send_response(200); self.send_header('Content-Type','application/json'); self.send_header('Content-Length',str(len(b))); self.end_headers(); self.wfile.write(b)
    def do_GET(self):
        print('GET', self.path, flush=True)
        self._send({"Status":{"Success":True},"Value":{"ProjectId":"00000000-0000-0000-0000-000000000000","UserId":"old","Migrate":pending,"EnabledCloudConfig":True}})
    def do_POST(self):
        n=int(self.headers.get('Content-Length',0)); body=self.rfile.read(n).decode()
        print('POST', self.path, body, flush=True)
        self._send({"Status":{"Success":True},"Value":True})
HTTPServer(('127.0.0.1', int(sys.argv[1])), H).serve_forever()
