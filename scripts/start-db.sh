#!/usr/bin/env bash
# Starts the MariaDB server that stands in for SQL Server (part 001's database) on 127.0.0.1,
# with its data in .db/ of the checkout, and loads 001_.../Database/schema.sql into a new
# database `dbo` (anew, dropping the old one, when the schema has changed since it was loaded).
# Port: first argument, else $TALVOLIX_DB_PORT, else 3307.
# User talvolix, password talvolix (the app.config files of the example and the tests).
# Stop it with scripts/stop-db.sh (or: kill "$(cat .db/mariadb.pid)").
set -euo pipefail
cd "$(dirname "$0")/.."

port="${1:-${TALVOLIX_DB_PORT:-3307}}"
root="$PWD/.db"
data="$root/data"
socket="$root/mariadb.sock"
pidfile="$root/mariadb.pid"

if ! command -v mariadbd >/dev/null 2>&1 && [ ! -x /usr/sbin/mariadbd ]; then
    export DEBIAN_FRONTEND=noninteractive
    apt-get update
    apt-get install -y mariadb-server
fi
PATH="$PATH:/usr/sbin"

if [ -f "$pidfile" ] && kill -0 "$(cat "$pidfile")" 2>/dev/null; then
    echo "MariaDB already runs (PID $(cat "$pidfile"))."
    exit 0
fi

mkdir -p "$root"
if [ ! -d "$data/mysql" ]; then
    mariadb-install-db --no-defaults --auth-root-authentication-method=normal --user="$(id -un)" \
        --datadir="$data" >"$root/install.log" 2>&1
fi

# MySql.Data 6.9 reads the collation list (NULL ids since MariaDB 10.10) and knows utf8mb4, not
# utf8mb3; MSSQL mode takes SQL Server's [bracket] names.
nohup mariadbd --no-defaults --user="$(id -un)" --datadir="$data" --socket="$socket" --pid-file="$pidfile" \
    --bind-address=127.0.0.1 --port="$port" --skip-name-resolve --log-error="$root/mariadb.err" \
    --character-set-server=utf8mb4 --collation-server=utf8mb4_general_ci \
    --old-mode=UTF8_IS_UTF8MB3,NO_NULL_COLLATION_IDS --sql-mode=MSSQL >>"$root/mariadb.out" 2>&1 &

for _ in $(seq 1 60); do
    if mariadb-admin --no-defaults --socket="$socket" -uroot ping >/dev/null 2>&1; then
        break
    fi
    sleep 1
done
mariadb-admin --no-defaults --socket="$socket" -uroot ping >/dev/null

sql() { mariadb --no-defaults --socket="$socket" -uroot "$@"; }
schema=001_WelreroCommunicationCentreCoreEn/Database/schema.sql
loaded="$(sha1sum "$schema" | cut -d' ' -f1)"
if [ -z "$(sql -N -e "show databases like 'dbo'")" ] || [ "$(cat "$root/schema.sha1" 2>/dev/null)" != "$loaded" ]; then
    sql -e "drop database if exists dbo"
    if ! sql < "$schema"; then
        sql -e "drop database if exists dbo"
        exit 1
    fi
    echo "$loaded" > "$root/schema.sha1"
fi
sql -e "create user if not exists 'talvolix'@'127.0.0.1' identified by 'talvolix';
        grant all on dbo.* to 'talvolix'@'127.0.0.1';"

echo "MariaDB runs on 127.0.0.1:$port (PID $(cat "$pidfile")), database dbo."
echo "Stop it with: scripts/stop-db.sh   (or: kill $(cat "$pidfile"))"
