#!/bin/sh
# Starts the master-server stand-in (its output in run/master.log) and the client pointed at it
# with --master; the stand-in ends when the client ends. Build first (./build-and-test.sh).
# Usage: sh stubs/MasterServer/start-client.sh [launcher options] [-- engine options]
# (MASTER_PORT sets the port, default 5080.)
root=$(cd "$(dirname "$0")/../.." && pwd)
port=${MASTER_PORT:-5080}
fifo=$(mktemp -u) && mkfifo "$fifo" && mkdir -p run || exit 1
mono "$root/stubs/MasterServer/bin/Debug/MasterServer.exe" --port "$port" < "$fifo" > run/master.log 2>&1 &
exec 9> "$fifo"
for i in 1 2 3 4 5 6 7 8 9 10; do grep -q listening run/master.log 2>/dev/null && break; sleep 1; done
case " $* " in *" -- "*) ;; *) set -- "$@" --;; esac
mono "$root/stubs/engine/bin/Launcher.exe" "$@" --master "http://127.0.0.1:$port"
rc=$?
exec 9>&-
wait
rm -f "$fifo"
exit $rc
