#!/usr/bin/env bash
# The one test command: sets up the stand-ins, builds everything, starts the stand-in server, runs the tests under Xvfb.
set -euo pipefail
cd "$(dirname "$0")/.."
bash stubs/setup.sh
dotnet build Security.sln -v q -nologo
. stubs/env.sh
mono stubs/server/bin/Debug/net48/StandInServer.exe > stubs/run/server.log 2>&1 &
trap 'kill $!' EXIT
for i in $(seq 50); do curl -s -o /dev/null http://127.0.0.1:$HX_STANDIN_PORT/ && break; sleep 0.2; done
xvfb-run -a dotnet test Security.sln --no-build "$@"
