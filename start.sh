#!/bin/bash
# Starts the site on http://127.0.0.1:PORT (default 8080): nginx in front of fastcgi-mono-server4 serving src/,
# and the stub servers (README) on 127.0.0.1:STUBS_PORT (default 5080). The database is RENRARO_DATA/renraro.db
# (default ./data), created from the shipped schema and seed on first use. Ctrl-C or SIGTERM stops all of them.
# Usage: ./start.sh [PORT]
set -e
root=$(cd "$(dirname "$0")" && pwd)
port=${1:-8080}
export RENRARO_DATA=${RENRARO_DATA:-$root/data} STUBS_PORT=${STUBS_PORT:-5080}
run=$(mktemp -d)
trap 'kill $(jobs -p) 2>/dev/null; rm -rf "$run"' EXIT
trap 'exit 0' TERM INT
[ -f "$root/src/bin/Renraro.ClientAPI.dll" ] || dotnet build "$root/Renraro.slnx"
sed -e "s|@PORT@|$port|g" -e "s|@ROOT@|$root|g" -e "s|@RUN@|$run|g" "$root/nginx.conf" > "$run/nginx.conf"
mono "$root/stubs/Renraro.StubServers/bin/Debug/net48/Renraro.StubServers.exe" "$STUBS_PORT" "$root/src/Web.config" &
fastcgi-mono-server4 /applications=/:"$root/src" /socket=unix:"$run/fastcgi.sock" &
nginx -c "$run/nginx.conf" &
echo "Site on http://127.0.0.1:$port/"
wait -n
