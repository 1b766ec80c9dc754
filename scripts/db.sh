#!/usr/bin/env bash
# Starts PostgreSQL in DIR and, on the port that Web.config's "Server" names, the SQL Server
# stand-in of stubs/sqlserver over it (a new database gets tsql.sql and db/schema.sql); then the
# company-registry stand-in of stubs/gusbir on the port of Web.config's BIR endpoint.
# Usage: scripts/db.sh DIR   (PGPORT: PostgreSQL's port, 54330 unless set; SQLPORT: the stand-in's, if not Web.config's)
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
dir=$1
pgport=${PGPORT:-54330}
sqlport=${SQLPORT:-}
[ -n "$sqlport" ] || sqlport=$(sed -n 's/.*key="Server" value="[^,"]*,\([0-9]*\)".*/\1/p' "$root/Web.config")
db=$(sed -n 's/.*key="Baza" value="\([^"]*\)".*/\1/p' "$root/Web.config")
bin=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -1)
mkdir -p "$dir"
dir=$(cd "$dir" && pwd)
chown postgres "$dir"
as_pg() { if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else "$@"; fi; }
if [ ! -f "$dir/pg/PG_VERSION" ]; then
  as_pg "$bin/initdb" -D "$dir/pg" -U postgres -A trust >/dev/null
fi
as_pg "$bin/pg_ctl" -D "$dir/pg" -l "$dir/pg.log" -w \
  -o "-p $pgport -k $dir -c listen_addresses=127.0.0.1 -c max_connections=500 -c fsync=off" start >/dev/null
dotnet build "$root/stubs/sqlserver" -c Release -o "$dir/standin" >"$dir/standin-build.log" 2>&1 || { cat "$dir/standin-build.log"; exit 1; }
nohup dotnet "$dir/standin/sqlserver.dll" --port "$sqlport" --schema "$root/db/schema.sql" \
  --pg "Host=127.0.0.1;Port=$pgport;Username=postgres;Database=$db;Maximum Pool Size=100" >"$dir/standin.log" 2>&1 &
echo $! >"$dir/standin.pid"
birport=${BIRPORT:-}
[ -n "$birport" ] || birport=$(sed -n 's/.*address="http:\/\/127.0.0.1:\([0-9]*\)\/wsBIR.*/\1/p' "$root/Web.config")
[ -f "$dir/gusbir.pid" ] && kill "$(cat "$dir/gusbir.pid")" 2>/dev/null || true
dotnet build "$root/stubs/gusbir" -c Release -o "$dir/gusbir" >"$dir/gusbir-build.log" 2>&1 || { cat "$dir/gusbir-build.log"; exit 1; }
nohup dotnet "$dir/gusbir/gusbir.dll" --port "$birport" >"$dir/gusbir.log" 2>&1 &
echo $! >"$dir/gusbir.pid"
for name in standin gusbir; do
  for _ in $(seq 1 100); do
    grep -q listening "$dir/$name.log" && continue 2
    kill -0 "$(cat "$dir/$name.pid")" 2>/dev/null || break
    sleep 0.2
  done
  cat "$dir/$name.log"; exit 1
done
