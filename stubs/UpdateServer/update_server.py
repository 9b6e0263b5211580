#!/usr/bin/env python3
# Stand-in for Dyson's update server (www.colony-updates.example), which cannot be had.
#
# CHECK FOR A NEW VERSION on the title menu downloads http://www.colony-updates.example/files/dysonversion.txt with
# .NET's WebClient and reads the version from it as "M.mm" (MainMenu.DownloadComplete). This plain HTTP server
# answers that request from the files/ folder next to this script (or below ROOT): files/dysonversion.txt holds the
# version it reports (1.20, the game's own, so the game says it is up to date; write e.g. 1.30 there to see the
# "new version" dialog). Point the game at it as an HTTP proxy: a client that uses a proxy sends the absolute URL in
# the request line, and any host is answered here.
#
#   python3 stubs/UpdateServer/update_server.py [PORT] [ROOT]      (PORT defaults to 8765; 0 picks a free one)
#   cd 001_Dyson && http_proxy=http://127.0.0.1:8765 mono bin/Debug/net48/Dyson.exe
#
# It listens on 127.0.0.1 only and prints "serving on 127.0.0.1:PORT" once it is ready.

import http.server
import os
import sys
import urllib.parse


class Handler(http.server.BaseHTTPRequestHandler):
	root = os.path.dirname(os.path.abspath(__file__))

	def do_GET(self):
		# the request target is an absolute URL (through a proxy) or a plain path
		path = urllib.parse.urlsplit(self.path).path
		name = os.path.normpath(path).lstrip("/")
		if not name.startswith("files/"):
			self.send_error(404)
			return
		try:
			with open(os.path.join(self.root, name), "rb") as f:
				data = f.read()
		except OSError:
			self.send_error(404)
			return
		self.send_response(200)
		self.send_header("Content-Type", "text/plain")
		self.send_header("Content-Length", str(len(data)))
		self.end_headers()
		self.wfile.write(data)


def main():
	port = int(sys.argv[1]) if len(sys.argv) > 1 else 8765
	if len(sys.argv) > 2:
		Handler.root = os.path.abspath(sys.argv[2])
	server = http.server.HTTPServer(("127.0.0.1", port), Handler)
	print("serving on 127.0.0.1:%d" % server.server_address[1], flush=True)
	try:
		server.serve_forever()
	except KeyboardInterrupt:
		pass


if __name__ == "__main__":
	main()
