#!/usr/bin/env bash
# Starts the program: PostgreSQL and the SQL Server stand-in (data kept in .run/), the web host
# mono-fastcgi-server4 (on 127.0.0.1:$WELROTIX_FCGI_PORT, 9000 unless set) and nginx in front of
# it on 127.0.0.1:$WELROTIX_PORT (8080 unless set). Run again to restart.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
cd "$root"
port=${WELROTIX_PORT:-8080}
fcgi=${WELROTIX_FCGI_PORT:-9000}
run=$root/.run
bash scripts/install.sh
dotnet build welrotix.csproj -nologo -v q
mkdir -p "$run/nginx" "$run/host"
bin=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -1)
for p in standin gusbir host; do [ -f "$run/$p.pid" ] && kill "$(cat "$run/$p.pid")" 2>/dev/null || true; done
[ -f "$run/pg/postmaster.pid" ] && runuser -u postgres -- "$bin/pg_ctl" -D "$run/pg" -m fast stop >/dev/null 2>&1 || true
[ -f "$run/nginx/nginx.pid" ] && kill "$(cat "$run/nginx/nginx.pid")" 2>/dev/null || true
sleep 1
bash scripts/db.sh "$run"
cat >"$run/nginx/nginx.conf" <<CONF
worker_processes 1;
pid $run/nginx/nginx.pid;
error_log $run/nginx/error.log;
events { worker_connections 256; }
http {
  access_log off;
  client_body_temp_path $run/nginx/body; fastcgi_temp_path $run/nginx/fastcgi;
  proxy_temp_path $run/nginx/proxy; uwsgi_temp_path $run/nginx/uwsgi; scgi_temp_path $run/nginx/scgi;
  server {
    listen 127.0.0.1:$port;
    root $root;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_param PATH_INFO "";
      fastcgi_read_timeout 300;
      fastcgi_pass 127.0.0.1:$fcgi;
    }
  }
}
CONF
cd "$run/host"
MONO_IOMAP=all nohup fastcgi-mono-server4 /applications=/:"$root" /socket=tcp:127.0.0.1:"$fcgi" >"$run/host.log" 2>&1 &
echo $! >"$run/host.pid"
nginx -c "$run/nginx/nginx.conf"
for _ in $(seq 1 150); do
  curl -sf "http://127.0.0.1:$port/ws_kelner.asmx?WSDL" >/dev/null && { echo "welrotix serving on http://127.0.0.1:$port/"; exit 0; }
  sleep 0.2
done
echo "the web host did not answer; see $run/host.log"; exit 1
