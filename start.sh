#!/bin/bash
# Builds and starts the game: the server stand-in in the background on a free port, then the start program
# pointed at it. Player files and server records are kept in .run/, so a second start finds the same user.
# Options are passed on to the start program (see: dotnet start/bin/Debug/net10.0/Start.dll --help).
set -e
cd "$(dirname "$0")"

dotnet build start/Start.csproj -nologo -v q -clp:ErrorsOnly
dotnet build stubs/GameServer/GameServer.csproj -nologo -v q -clp:ErrorsOnly

mkdir -p .run
dotnet stubs/GameServer/bin/Debug/net10.0/GameServer.dll --port 0 --data .run/server ${MASTER_PASSWORD:+--master-password "$MASTER_PASSWORD"} > .run/server.log 2>&1 &
SERVER=$!
trap 'kill $SERVER 2>/dev/null || true' EXIT

URL=
for i in $(seq 1 100); do
	URL=$(sed -n 's/^listening \(http[^ ]*\).*/\1/p' .run/server.log | head -n 1)
	[ -n "$URL" ] && break
	kill -0 $SERVER 2>/dev/null || { cat .run/server.log; exit 1; }
	sleep 0.1
done
[ -n "$URL" ] || { echo "The server did not start; see .run/server.log"; exit 1; }
echo "Server at $URL (log: .run/server.log)"

dotnet start/bin/Debug/net10.0/Start.dll --server "$URL" --data .run/player "$@"
