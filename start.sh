#!/usr/bin/env bash
# Starts the story server stand-in on 127.0.0.1:5150, then the app on the headless platform
# stand-in; the app prints its startup screen and the route it ends on. Extra arguments go to the
# host: [server address] [data folder].
set -euo pipefail
cd "$(dirname "$0")"
dotnet build ProjectStoryBinMaker.slnx -nologo -v q >/dev/null
dotnet stubs/StoryServer/bin/Debug/net10.0/StoryServer.dll http://127.0.0.1:5150 &
server=$!
trap 'kill $server 2>/dev/null' EXIT
for _ in $(seq 50); do (exec 3<>/dev/tcp/127.0.0.1/5150) 2>/dev/null && break; sleep 0.2; done
dotnet stubs/HeadlessHost/bin/Debug/net10.0/HeadlessHost.dll "${1:-http://127.0.0.1:5150}" "${@:2}"
