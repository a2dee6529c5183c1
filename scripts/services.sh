#!/bin/bash
# Starts or stops the servers that Back end needs on this machine, all on 127.0.0.1:
#   db   - MariaDB (its data under .run/mysql) with the ISRM database of the data classes' script
#   sql  - the SQL Server stand-in (stubs/SqlServer) on port 1433, relaying to MariaDB
#   smtp - an SMTP server on port 25 (python3-aiosmtpd) keeping each mail in the Maildir .run/mail
#   wcf  - the stand-in host of the AuthZ, task and risk services (stubs/Services) on port 8090
#   web  - the ISRM web application: nginx on port 8080 over fastcgi-mono-server4
#   usage: scripts/services.sh start|stop [db sql smtp wcf web ...]   (no names: all of them)
set -e
root=$(cd "$(dirname "$0")/.." && pwd)
run=$root/.run
mkdir -p "$run"
action=$1; shift || true
names=${*:-db sql smtp wcf web}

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
  # ISRM_RESET=1 starts from an empty ISRM database (the test command does).
  [ -z "$ISRM_RESET" ] || mariadb -uroot --socket="$run/mysql.sock" -e "DROP DATABASE IF EXISTS ISRM"
  mariadb -uroot --socket="$run/mysql.sock" <"$root/Microsoft.InformationSecurity.ISRM.TaskManagment/db/ISRM.sql"
}

# background NAME PORT COMMAND...: runs a server in the background and waits for its port.
background() {
  local name=$1 port=$2; shift 2
  running "$name" && return
  "$@" >"$run/$name.log" 2>&1 &
  echo $! >"$run/$name.pid"
  for i in $(seq 60); do (echo >/dev/tcp/127.0.0.1/"$port") 2>/dev/null && break; sleep 0.5; done
}

start_web() {
  running fastcgi && return
  web=$root/Microsoft.InformationSecurity.RiskManagement.ISRMWeb/src
  sed -e "s|@RUN@|$run|g" -e "s|@WEB@|$web|g" "$root/scripts/nginx.conf" >"$run/nginx.conf"
  MONO_IOMAP=all fastcgi-mono-server4 --applications=/:"$web" --socket=tcp:127.0.0.1:9000 \
    --logfile="$run/fastcgi.log" --printlog >>"$run/fastcgi.log" 2>&1 &
  echo $! >"$run/fastcgi.pid"
  nginx -c "$run/nginx.conf"
  # nginx answers 502 until fastcgi-mono-server4 takes requests
  for i in $(seq 120); do [ "$(curl -s -o /dev/null -w '%{http_code}' http://127.0.0.1:8080/)" != 502 ] && break; sleep 0.5; done
}

stop_pid() { [ -f "$run/$1.pid" ] && kill "$(cat "$run/$1.pid")" 2>/dev/null; rm -f "$run/$1.pid"; }

for n in $names; do
  case "$action-$n" in
    start-db) start_db ;;
    stop-db) stop_pid mysql ;;
    start-sql) background sql 1433 dotnet "$root/stubs/SqlServer/bin/Debug/SqlServer.dll" ;;
    stop-sql) stop_pid sql ;;
    start-smtp) background smtp 25 /usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:25 -c aiosmtpd.handlers.Mailbox "$run/mail" ;;
    stop-smtp) stop_pid smtp ;;
    start-wcf) background wcf 8090 mono "$root/stubs/Services/bin/Debug/Services.exe" ;;
    stop-wcf) stop_pid wcf ;;
    start-web) start_web ;;
    stop-web) stop_pid nginx; stop_pid fastcgi ;;
    *) echo "usage: $0 start|stop [db sql smtp wcf web]"; exit 2 ;;
  esac
done
