#!/usr/bin/env bash
# Starts FiveM Boost under Mono with the stand-ins from stubs/ (arguments pass on, e.g. /tray).
set -e
here=$(cd "$(dirname "$0")" && pwd)
. "$here/build.sh"
dotnet build "$here/../src/FiveMBoost.csproj" -c Release -nologo -v q
exe="$here/../src/bin/Release/net48/FiveMBoost.exe"
if [ -z "$DISPLAY" ]; then exec xvfb-run -a mono "$exe" "$@"; fi
exec mono "$exe" "$@"
