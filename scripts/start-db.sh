#!/bin/bash
# Starts the database side of the GT web module on 127.0.0.1 (runs as root; a second call does nothing):
# MariaDB on port 3307 with its own data folder ${GT_DB_DIR:-/var/tmp/gt-mariadb}, the schema
# (src/renrato/db/schema.sql, then shared.sql) loaded into database gt once (again when the files change),
# and the SQL Server stand-in (stubs/SqlServer) on port 1433.
# Usage: scripts/start-db.sh [--reload]   (--reload drops database gt and loads the schema again)
set -e
PATH=$PATH:/usr/sbin:/sbin
ROOT=$(cd "$(dirname "$0")/.." && pwd)
DIR=${GT_DB_DIR:-/var/tmp/gt-mariadb}
PORT=3307
DB="mariadb --protocol=TCP -h127.0.0.1 -P$PORT -uroot"
STUB=$ROOT/stubs/SqlServer
DLL=$STUB/bin/Release/net10.0/SqlServer.dll
mkdir -p "$DIR"

listens() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }
# waitfor NAME CONDITION LOG PID [PIDFILE]: until CONDITION holds, while process PID lives (at most 60 s)
waitfor() {
  for _ in $(seq 1 120); do eval "$2" && return 0; kill -0 "$4" 2>/dev/null || break; sleep 0.5; done
  echo "$1 did not start; see $3" >&2; [ -n "$5" ] && rm -f "$5"; exit 1
}

# 1. MariaDB
if ! $DB -e "select 1" >/dev/null 2>&1; then
  if [ ! -d "$DIR/data/mysql" ]; then
    mariadb-install-db --no-defaults --user=root --datadir="$DIR/data" --auth-root-authentication-method=normal \
      --skip-test-db >"$DIR/install.log" 2>&1
  fi
  nohup mariadbd --no-defaults --user=root --datadir="$DIR/data" --bind-address=127.0.0.1 --port=$PORT \
    --socket="$DIR/mysqld.sock" --pid-file="$DIR/mysqld.pid" --log-error="$DIR/mysqld.err" --skip-name-resolve \
    --character-set-server=utf8mb4 --collation-server=utf8mb4_general_ci >/dev/null 2>&1 &
  waitfor MariaDB "mariadb --no-defaults --socket='$DIR/mysqld.sock' -uroot -e 'select 1' >/dev/null 2>&1" "$DIR/mysqld.err" $!
  # root over TCP from 127.0.0.1 without a password
  mariadb --no-defaults --socket="$DIR/mysqld.sock" -uroot -e \
    "create user if not exists 'root'@'127.0.0.1'; grant all on *.* to 'root'@'127.0.0.1' with grant option;"
  echo "MariaDB started on 127.0.0.1:$PORT (data $DIR/data)"
fi

# 2. Schema, once per content of the schema files
FILES="$ROOT/src/renrato/db/schema.sql"
[ -f "$ROOT/src/renrato/db/shared.sql" ] && FILES="$FILES $ROOT/src/renrato/db/shared.sql"
SUM=$(cat $FILES | md5sum | cut -d' ' -f1)
if [ "$1" = "--reload" ] || [ "$(cat "$DIR/schema.loaded" 2>/dev/null)" != "$SUM" ] \
   || [ -z "$($DB -N -e "show databases like 'gt'")" ]; then
  rm -f "$DIR/schema.loaded"
  $DB -e "drop database if exists gt"
  for f in $FILES; do $DB < "$f"; echo "loaded $f"; done
  echo "$SUM" > "$DIR/schema.loaded"
fi

# 3. SQL Server stand-in
if ! listens 1433; then
  if [ ! -f "$DLL" ] || [ -n "$(find "$STUB" \( -path "$STUB/bin" -o -path "$STUB/obj" \) -prune -o -type f -newer "$DLL" -print)" ]; then
    dotnet build -c Release "$STUB/SqlServer.csproj" >"$DIR/sqlserver-build.log" 2>&1 \
      || { echo "stand-in build failed; see $DIR/sqlserver-build.log" >&2; exit 1; }
  fi
  nohup dotnet "$DLL" --port 1433 --mariadb "Server=127.0.0.1;Port=$PORT;User ID=root;Database=gt" \
    > "$DIR/sqlserver.log" 2>&1 &
  echo $! > "$DIR/sqlserver.pid"
  waitfor "SQL Server stand-in" "listens 1433" "$DIR/sqlserver.log" $! "$DIR/sqlserver.pid"
  echo "SQL Server stand-in started on 127.0.0.1:1433"
fi
