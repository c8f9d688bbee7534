#!/usr/bin/env bash
# Builds the stand-ins and the program, then runs the tests under Mono with a fresh HOME: clean
# settings, log, registry and power-plan file, whatever an earlier run left. Needs a display (xvfb-run -a).
set -e
here=$(cd "$(dirname "$0")" && pwd)
dotnet build "$here/../tests/FiveMBoost.Tests.csproj" -nologo -v q
export HOME=$(mktemp -d)
. "$here/build.sh"
dotnet test "$here/../tests/FiveMBoost.Tests.csproj" --no-build -nologo
