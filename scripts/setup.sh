#!/usr/bin/env bash
# 安裝缺少的 Debian 套件 (Mono, fastcgi-mono-server4, nginx, MariaDB)，啟動 MariaDB 並建立資料庫 dbo
set -e
cd "$(dirname "$0")/.."
need=""
for p in mono-complete mono-fastcgi-server4 nginx-light mariadb-server; do
    dpkg -s "$p" >/dev/null 2>&1 || need="$need $p"
done
if [ -n "$need" ]; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y --no-install-recommends $need
fi
service mariadb start >/dev/null
mysql -uroot < db/schema.sql
mysql -uroot dbo < db/seed.sql
