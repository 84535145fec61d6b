#!/usr/bin/env python3
# LINE Notify 的替身 (真服務無法在此取得)：POST /api/notify，Bearer 權杖回 200，沒有權杖回 401。
# 每則收到的通知 (token, message) 以一行 JSON 附加到記錄檔，供執行與測試讀取。
# 用法: server.py PORT LOGFILE
import json, sys
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import parse_qs

port, log = int(sys.argv[1]), sys.argv[2]

class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", 0))).decode("utf-8")
        auth = self.headers.get("Authorization", "")
        token = auth[len("Bearer "):].strip() if auth.startswith("Bearer ") else ""
        if not token:
            return self.answer(401, "Invalid access token")
        message = parse_qs(body).get("message", [""])[0]
        with open(log, "a", encoding="utf-8") as f:
            f.write(json.dumps({"token": token, "message": message}, ensure_ascii=False) + "\n")
        self.answer(200, "ok")

    def answer(self, status, text):
        data = json.dumps({"status": status, "message": text}).encode()
        self.send_response(status)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def log_message(self, *args):
        pass

HTTPServer(("127.0.0.1", port), Handler).serve_forever()
