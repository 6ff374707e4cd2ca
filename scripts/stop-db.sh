#!/usr/bin/env bash
# Stops the MariaDB server that scripts/start-db.sh started, by the PID it wrote.
set -euo pipefail
cd "$(dirname "$0")/.."
pidfile=.db/mariadb.pid
if [ -f "$pidfile" ]; then
    pid="$(cat "$pidfile")"
    kill "$pid" 2>/dev/null || true
    while kill -0 "$pid" 2>/dev/null; do sleep 0.5; done
    echo "MariaDB (PID $pid) stopped."
fi
