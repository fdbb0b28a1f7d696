#!/usr/bin/env bash
# Starts the game: builds it, starts the server stand-in on 127.0.0.1, and runs the player (the
# engine's part) with http_proxy and https_proxy pointing the game's hosts at the stand-in, and
# SERVER_CERT naming the stand-in's https certificate. Commands on stdin.
# Settings: SERVER_PORT (8089), SERVER_STATE (./server-state), SERVER_LOG (./server.log),
# PLAYERPREFS_FILE (./playerprefs.txt).
set -e
cd "$(dirname "$0")"
PORT=${SERVER_PORT:-8089}
dotnet build stubs/Server/Server.csproj -v q -nologo >&2
dotnet build stubs/Player/Player.csproj -v q -nologo >&2
dotnet stubs/Server/bin/Debug/net10.0/Server.dll "$PORT" >"${SERVER_LOG:-server.log}" 2>&1 &
SERVER=$!
trap 'kill $SERVER 2>/dev/null' EXIT
sleep 1
SERVER_CERT=${SERVER_STATE:-server-state}/ajax.googleapis.com.crt \
http_proxy=http://127.0.0.1:$PORT https_proxy=http://127.0.0.1:$PORT dotnet stubs/Player/bin/Debug/net10.0/Player.dll
