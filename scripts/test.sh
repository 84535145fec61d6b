#!/usr/bin/env bash
# 安裝缺少的套件、啟動服務、建置並執行所有測試
set -e
cd "$(dirname "$0")/.."
bash scripts/start.sh
dotnet test tests
