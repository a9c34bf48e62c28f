#!/bin/bash
# Stops what scripts/start-db.sh started: the SQL Server stand-in and MariaDB (by the pid files in the data folder).
DIR=${GT_DB_DIR:-/var/tmp/gt-mariadb}
for f in "$DIR/sqlserver.pid:SqlServer.dll" "$DIR/mysqld.pid:mariadbd"; do
  name=${f#*:}; f=${f%:*}
  [ -f "$f" ] || continue
  pid=$(cat "$f")
  # only the process that start-db.sh started, not one that got its id later
  grep -q "$name" "/proc/$pid/cmdline" 2>/dev/null && kill "$pid" 2>/dev/null && for _ in $(seq 1 60); do kill -0 "$pid" 2>/dev/null || break; sleep 0.5; done
  rm -f "$f"
done
