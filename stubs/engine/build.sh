#!/bin/sh
# Builds the stand-in for the native game engine: libenginestandin.so (binds the SDK's INTL_ calls
# inside the running mono; not linked against libmono) and the launcher, both into stubs/engine/bin.
# Run the game: mono stubs/engine/bin/Launcher.exe --help
set -e
here=$(cd "$(dirname "$0")" && pwd)
mkdir -p "$here/bin"
gcc -shared -fPIC -O2 -Wall -Wno-unused-function -Wl,-soname,libenginestandin.so $(pkg-config --cflags mono-2) \
	-o "$here/bin/libenginestandin.so" "$here/enginestandin.c"
if [ "$1" != "--lib-only" ]; then
	dotnet build "$here/Launcher/Launcher.csproj" -o "$here/bin" -nologo -v q
fi
