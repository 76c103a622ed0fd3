#!/usr/bin/env bash
# Starts the app on this machine as a user would: builds it, starts the box stand-in and the
# web-services stand-in (as the HTTP proxy), then the Android host's launcher with settings
# pointing at them. Alerts are answered on standard input. Ctrl-C stops everything.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build App2.slnx -nologo -v q
export BOX_PORT=${BOX_PORT:-7001} WEB_PORT=${WEB_PORT:-7080}
dotnet stubs/Box/bin/Debug/net10.0/Box.dll &
box=$!
dotnet stubs/WebServices/bin/Debug/net10.0/WebServices.dll &
web=$!
trap 'kill $box $web 2>/dev/null || true' EXIT
echo "Box stand-in pid $box (stop it to see the link loss; start it again with: dotnet stubs/Box/bin/Debug/net10.0/Box.dll)"
export STUB_BT_BOXES=${STUB_BT_BOXES:-00:1A:7D:00:00:01=127.0.0.1:$BOX_PORT}
export http_proxy=http://127.0.0.1:$WEB_PORT
dotnet stubs/Launcher/bin/Debug/net10.0/Launcher.dll
