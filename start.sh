#!/usr/bin/env bash
# Starts the store's server (stubs/StoreServer, port 9010), then the app's host (examples/AndroidHost) with the
# server as its proxy; stops the server when the app exits. The device's position is STOREAPP_DEVICE_LOCATION="lat,lon"
# (default 30.0444,31.2357, Cairo).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build examples/AndroidHost -v q -nologo -clp:NoSummary
dotnet build stubs/StoreServer -v q -nologo -clp:NoSummary
dotnet run --no-build --project stubs/StoreServer &
server=$!
trap 'kill $server 2>/dev/null; wait $server 2>/dev/null || true' EXIT
for _ in $(seq 100); do
  (exec 3<>/dev/tcp/127.0.0.1/9010) 2>/dev/null && break
  sleep 0.2
done
http_proxy=http://127.0.0.1:9010 dotnet run --no-build --project examples/AndroidHost
