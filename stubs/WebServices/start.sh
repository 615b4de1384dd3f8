#!/usr/bin/env bash
# Starts the stand-in for the maker's web services (see Program.cs) in the background.
# Usage: stubs/WebServices/start.sh DATA_DIR [HTTP_PORT] [HTTPS_PORT]   (ports default to 8480 and 8443; 0 = any free port)
#  1. builds the server when it is not built yet;
#  2. runs trust.sh: makes the localhost certificate when missing and makes Mono trust it;
#  3. starts the server with its output in DATA_DIR/server.log and its pid in DATA_DIR/server.pid;
#  4. prints the export lines that point the service at it (also written to DATA_DIR/server.env).
# Stop it with: kill "$(cat DATA_DIR/server.pid)"
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
data="${1:?usage: start.sh DATA_DIR [HTTP_PORT] [HTTPS_PORT]}"
http_port="${2:-8480}"
https_port="${3:-8443}"
mkdir -p "$data"
data="$(cd "$data" && pwd)"
exe="$here/bin/Debug/WebServices.exe"

if [ ! -f "$exe" ]; then
    dotnet build "$here/WebServices.csproj" >&2
fi

cert="$("$here/trust.sh")"
mono "$exe" --data "$data" --http-port "$http_port" --https-port "$https_port" --cert "$cert/localhost.pfx" > "$data/server.log" 2>&1 &
echo $! > "$data/server.pid"
for _ in $(seq 1 100); do
    if grep -q '^READY' "$data/server.log" 2>/dev/null; then
        grep '^export ' "$data/server.log" | tee "$data/server.env"
        exit 0
    fi
    if ! kill -0 "$(cat "$data/server.pid")" 2>/dev/null; then
        cat "$data/server.log" >&2
        exit 1
    fi
    sleep 0.2
done
echo "The server did not start; see $data/server.log" >&2
exit 1
