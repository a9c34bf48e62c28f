#!/usr/bin/env bash
# Starts the GT web program on this machine: the database and the SQL Server stand-in (scripts/start-db.sh),
# the web assembly build, fastcgi-mono-server4 (apps / = src/renrato, /GT = src/GT) behind nginx on 127.0.0.1.
# Runtime files (config, pids, logs) go to ${GT_WEB_DIR:-/var/tmp/gt-web}. A second call restarts the mono
# server (to pick up a new build) and reloads nginx. Prints the address when a page answers.
set -u
root=$(cd "$(dirname "$0")" && pwd)
run=${GT_WEB_DIR:-/var/tmp/gt-web}
port=${GT_WEB_PORT:-8080}
fcgi=${GT_FCGI_PORT:-9080}
mkdir -p "$run"

bash "$root/scripts/start-db.sh" || { echo "start-db.sh failed" >&2; exit 1; }

dotnet build -nologo -v q "$root/src/renrato/renrato.csproj" || { echo "web build failed" >&2; exit 1; }

alive() { [ -f "$1" ] && kill -0 "$(cat "$1")" 2>/dev/null; }

# mono server: stop the one started here before, start a fresh one
if alive "$run/fcgi.pid"; then
  kill "$(cat "$run/fcgi.pid")"
  for i in $(seq 50); do alive "$run/fcgi.pid" || break; sleep 0.2; done
fi
MONO_IOMAP=all nohup fastcgi-mono-server4 /socket=tcp:127.0.0.1:$fcgi \
  "/applications=/:$root/src/renrato,/GT:$root/src/GT" /loglevels=Standard \
  >"$run/fcgi.log" 2>&1 </dev/null &
echo $! >"$run/fcgi.pid"

sed -e "s#@RUN@#$run#g" -e "s#@ROOT@#$root#g" -e "s#@PORT@#$port#g" -e "s#@FCGI@#$fcgi#g" \
  "$root/scripts/nginx.conf" >"$run/nginx.conf"
if alive "$run/nginx.pid"; then
  nginx -p "$run" -e "$run/error.log" -c "$run/nginx.conf" -s reload
else
  nginx -p "$run" -e "$run/error.log" -c "$run/nginx.conf" || { echo "nginx failed" >&2; exit 1; }
fi

for i in $(seq 120); do
  code=$( (exec 3<>"/dev/tcp/127.0.0.1/$port" && printf 'GET /alroto/GT/agtgetMatList.aspx HTTP/1.0\r\n\r\n' >&3 \
    && head -1 <&3 | cut -d' ' -f2) 2>/dev/null)
  case $code in 2*|3*) echo "http://127.0.0.1:$port/"; exit 0;; ""|502|503|504) ;; *) break;; esac
  alive "$run/fcgi.pid" || break
  sleep 1
done
echo "web host did not answer with a page (HTTP status $code); see $run/fcgi.log and $run/error.log" >&2
exit 1
