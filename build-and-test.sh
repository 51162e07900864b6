#!/usr/bin/env bash
# Installs what the build needs (Debian's Mono, gcc, pkg-config), builds every assembly,
# the stand-ins and the engine stand-in's library, then runs the tests under Mono.
set -euo pipefail
cd "$(dirname "$0")"
need=()
command -v mono >/dev/null || need+=(mono-devel)
[ -e /usr/include/mono-2.0/mono/jit/jit.h ] || need+=(libmono-2.0-dev)
command -v gcc >/dev/null || need+=(gcc)
command -v pkg-config >/dev/null || need+=(pkg-config)
if [ ${#need[@]} -gt 0 ]; then
  SUDO=""; [ "$(id -u)" = 0 ] || SUDO=sudo
  $SUDO apt-get update
  DEBIAN_FRONTEND=noninteractive $SUDO apt-get install -y "${need[@]}"
fi
sh stubs/engine/build.sh
dotnet build BelroTo.sln -c Debug
dotnet test BelroTo.sln -c Debug --no-build
