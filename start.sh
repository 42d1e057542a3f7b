#!/usr/bin/env bash
# Starts the stand-in Web API server and the Outlook host that loads the add-in.
# Usage: ./start.sh [port]   (the server listens on http://localhost:<port>/, 5080 by default)
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
port="${1:-5080}"
dotnet build ActOutlookAddIn.sln -nologo -v quiet
mono stubs/WebApiServer/bin/Debug/net48/WebApiServer.exe "http://localhost:$port/" stubs/WebApiServer/database.json &
server=$!
trap 'kill $server 2>/dev/null' EXIT
sleep 1
host=(mono stubs/OutlookHost/bin/Debug/net48/OutlookHost.exe "http://localhost:$port")
if [ -z "${DISPLAY:-}" ]; then host=(xvfb-run -a "${host[@]}"); fi
"${host[@]}"
