#!/usr/bin/env bash
# 啟動：MariaDB (重建 dbo 與種子資料)、LINE Notify 替身 (127.0.0.1:8091)
set -e
cd "$(dirname "$0")/.."
bash scripts/setup.sh
mkdir -p run
pkill -f stubs/linenotify/server.py || true
: > run/line.log
nohup python3 stubs/linenotify/server.py 8091 run/line.log > run/line.out 2>&1 &
echo "LINE Notify 替身: http://127.0.0.1:8091/api/notify (記錄: run/line.log)"
