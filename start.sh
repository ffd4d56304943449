#!/usr/bin/env bash
# Builds GalraNex, starts the update server's stand-in on loopback and runs the CAD program's
# stand-in (the host) with the plug-in; type commands, QUIT to end. Run it under xvfb-run -a.
set -e
cd "$(dirname "$0")"
dotnet build src -nologo -v q
port=${UPDATE_PORT:-8808}
python3 stubs/update-server/server.py "$port" &
server=$!
trap 'kill $server' EXIT
sleep 1
MONO_IOMAP=all http_proxy=http://127.0.0.1:$port mono src/bin/Debug/net48/AutoCAD.exe src/bin/Debug/net48/GalraNex.dll
