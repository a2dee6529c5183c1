#!/bin/bash
# Starts or stops the servers that Back end needs on this machine, all on 127.0.0.1:
#   db   - MariaDB (its data under .run/mysql) with the ISRM database of 004's script
#   usage: scripts/services.sh start|stop [db ...]   (no names: all of them)
set -e
root=$(cd "$(dirname "$0")/.." && pwd)
run=$root/.run
mkdir -p "$run"
action=$1; shift || true
names=${*:-db}

running() { [ -f "$run/$1.pid" ] && kill -0 "$(cat "$run/$1.pid")" 2>/dev/null; }

start_db() {
  running mysql && return
  if [ ! -d "$run/mysql/mysql" ]; then
    mariadb-install-db --user=root --datadir="$run/mysql" --auth-root-authentication-method=normal >"$run/mysql-install.log" 2>&1
  fi
  mariadbd --user=root --datadir="$run/mysql" --socket="$run/mysql.sock" --bind-address=127.0.0.1 --port=3306 \
    --pid-file="$run/mysql.pid" --log-error="$run/mysql.log" >/dev/null 2>&1 &
  for i in $(seq 60); do mariadb -uroot --socket="$run/mysql.sock" -e 'select 1' >/dev/null 2>&1 && break; sleep 0.5; done
  mariadb -uroot --socket="$run/mysql.sock" -e "CREATE USER IF NOT EXISTS 'isrm'@'127.0.0.1' IDENTIFIED BY 'isrm'; GRANT ALL ON *.* TO 'isrm'@'127.0.0.1';"
}

stop_pid() { [ -f "$run/$1.pid" ] && kill "$(cat "$run/$1.pid")" 2>/dev/null; rm -f "$run/$1.pid"; }

for n in $names; do
  case "$action-$n" in
    start-db) start_db ;;
    stop-db) stop_pid mysql ;;
    *) echo "usage: $0 start|stop [db]"; exit 2 ;;
  esac
done
