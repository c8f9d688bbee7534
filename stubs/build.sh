#!/usr/bin/env bash
# Builds the stand-ins for the Windows DLLs and the game into stubs/out, creates the registry's Run
# key that Mono lacks, and (when sourced) points LD_LIBRARY_PATH at stubs/out.
set -e
here=$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)
mkdir -p "$here/out"
for n in kernel32 gdi32 powrprof; do gcc -shared -fPIC -O2 -o "$here/out/lib$n.so" "$here/$n.c"; done
gcc -shared -fPIC -O2 -o "$here/out/libuser32.so" "$here/user32.c" -lgdiplus
gcc -shared -fPIC -O2 -o "$here/out/libopengl32.so" "$here/opengl32.c" -lOSMesa
# The game: FiveM's launcher and game process, programs that only wait (start: stubs/out/FiveM 600 &).
cp /bin/sleep "$here/out/FiveM"
cp /bin/sleep "$here/out/FiveM_b2944_GTAProcess"
mkdir -p "$HOME/.mono/registry/CurrentUser/software/microsoft/windows/currentversion/run"
export LD_LIBRARY_PATH="$here/out${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
