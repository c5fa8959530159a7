#!/usr/bin/env python3
"""Stand-in for the two servers Stream Notifier talks to, which can't be reached here:
Twitch's old Kraken v3 API (follows and streams) and the program's own update host.
Answers on 127.0.0.1 from a JSON data file that is read again at every request:
  follows: {user: [channel, ...]}
  live:    {channel: {viewers, game, display_name, status}}
  closed:  [channel, ...] (followed, but its stream is answered 422, as Twitch did for a closed channel)
  update:  {version, notes, exe (path of the SNotifier.exe it hands out, from the data file's folder)}
Usage: stub.py PORT DATAFILE"""
import json, os, re, sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

DATA = os.path.abspath(sys.argv[2])
API = "https://api.twitch.tv/kraken/"


def dumps(obj):
    # compact, with non-ASCII as \u escapes, as Twitch sent it
    return json.dumps(obj, separators=(",", ":"), ensure_ascii=True)


class Handler(BaseHTTPRequestHandler):
    def send(self, code, body, kind="application/json; charset=utf-8"):
        body = body if isinstance(body, bytes) else body.encode()
        self.send_response(code)
        self.send_header("Content-Type", kind)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def error(self, code, error, message):
        self.send(code, dumps({"error": error, "status": code, "message": message}))

    def do_GET(self):
        with open(DATA, encoding="utf-8") as f:
            data = json.load(f)
        path = self.path.split("?")[0]
        follows, live, update = data["follows"], data["live"], data["update"]
        m = re.fullmatch(r"/kraken/users/([^/]*)/follows/channels", path)
        if m:
            user = m.group(1).lower()
            if user not in follows:
                return self.error(404, "Not Found", "User '%s' does not exist" % user)
            items = [{"created_at": "2015-01-01T00:00:00Z",
                      "_links": {"self": API + "users/%s/follows/channels/%s" % (user, c)},
                      "notifications": False,
                      "channel": {"name": c, "_links": {"self": API + "channels/" + c}}}
                     for c in follows[user]]
            return self.send(200, dumps({"follows": items, "_total": len(items),
                                         "_links": {"self": API + "users/%s/follows/channels" % user}}))
        m = re.fullmatch(r"/kraken/streams/([^/]+)", path)
        if m:
            name = m.group(1).lower()
            known = (set(follows) | set(live) | {c for cs in follows.values() for c in cs}) - set(data.get("closed", []))
            if name not in known:
                return self.error(422, "Unprocessable Entity", "Channel '%s' does not exist" % name)
            links = {"self": API + "streams/" + name, "channel": API + "channels/" + name}
            s = live.get(name)
            if s is None:
                return self.send(200, dumps({"_links": links, "stream": None}))
            stream = {"_id": 1, "game": s["game"], "viewers": s["viewers"],
                      "created_at": "2015-01-01T00:00:00Z",
                      "channel": {"mature": False, "status": s["status"], "display_name": s["display_name"],
                                  "game": s["game"], "name": name, "url": "http://www.twitch.tv/" + name},
                      "_links": {"self": API + "streams/" + name}}
            return self.send(200, dumps({"stream": stream, "_links": links}))
        if path == "/SNotifier/update":
            return self.send(200, str(update["version"]), "text/plain")
        if path == "/SNotifier/notes":
            return self.send(200, update["notes"], "text/plain")
        if path == "/SNotifier/download/SNotifier.exe":
            with open(os.path.join(os.path.dirname(DATA), update["exe"]), "rb") as f:
                return self.send(200, f.read(), "application/octet-stream")
        self.error(404, "Not Found", "No such path")


ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
