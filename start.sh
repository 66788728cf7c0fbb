#!/usr/bin/env bash
# Starts the replacement backend (stubs/MinoVan.Server) and the app on this machine's stand-in for the
# UWP head (stubs/MinoVan.Client.Host), a text console that reads typed actions from standard input:
#   ./start.sh                 (type actions; "quit" ends)
#   ./start.sh < actions.txt   (a file of actions)
# The server stops when the host exits. MINOVAN_SERVER_HOST/MINOVAN_SERVER_PORT change where it listens;
# MINOVAN_BUILD_ARGS adds msbuild arguments (e.g. -p:BuildSlot=NAME).
set -euo pipefail
cd "$(dirname "$0")"
HOST="${MINOVAN_SERVER_HOST:-127.0.0.1}"
PORT="${MINOVAN_SERVER_PORT:-5080}"
URL="http://$HOST:$PORT"
read -r -a ARGS <<< "${MINOVAN_BUILD_ARGS:-}"
dotnet build stubs/MinoVan.Server -nologo -v q "${ARGS[@]}" >&2
dotnet build stubs/MinoVan.Client.Host -nologo -v q "${ARGS[@]}" >&2
setsid dotnet run --no-build "${ARGS[@]}" --project stubs/MinoVan.Server -- --urls "$URL" > "${TMPDIR:-/tmp}/minovan-server.log" 2>&1 &
SERVER=$!
trap 'kill -- -$SERVER 2>/dev/null || true' EXIT
for _ in $(seq 1 120); do
  (exec 3<>"/dev/tcp/$HOST/$PORT") 2>/dev/null && break
  kill -0 $SERVER 2>/dev/null || { cat "${TMPDIR:-/tmp}/minovan-server.log" >&2; exit 1; }
  sleep 0.5
done
export MINOVAN_DEMO_EMAIL="${MINOVAN_DEMO_EMAIL:-demo@minovan.test}" MINOVAN_DEMO_PASSWORD="${MINOVAN_DEMO_PASSWORD:-Demo1!}"
MINOVAN_LOCALHOST_URL="$URL/" dotnet run --no-build "${ARGS[@]}" --project stubs/MinoVan.Client.Host
