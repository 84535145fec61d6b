#!/usr/bin/env bash
# 啟動：MariaDB (重建 dbo 與種子資料)、LINE Notify 替身 (127.0.0.1:8091)、
# 網站 (fastcgi-mono-server4 於 127.0.0.1:9090，nginx 於 127.0.0.1:8090)
set -e
cd "$(dirname "$0")/.."
bash scripts/setup.sh
dotnet build src/HQ_Repair.csproj -v q -nologo
mkdir -p run /var/lib/hq_repair/uploads
: > run/line.log
pkill -f stubs/linenotify/server.py || true
pkill -f fastcgi-mono-server4 || true
pkill -f "c scripts/nginx.conf" || true
sleep 1
nohup python3 stubs/linenotify/server.py 8091 run/line.log > run/line.out 2>&1 &
nohup fastcgi-mono-server4 /applications=/:"$PWD/src" /socket=tcp:127.0.0.1:9090 > run/fastcgi.log 2>&1 &
nginx -p "$PWD/" -c scripts/nginx.conf
for i in $(seq 1 60); do
    curl -sf -o /dev/null http://127.0.0.1:8090/Login.aspx && break
    sleep 2
done
echo "LINE Notify 替身: http://127.0.0.1:8091/api/notify (記錄: run/line.log)"
echo "登入: http://127.0.0.1:8090/Login.aspx"
