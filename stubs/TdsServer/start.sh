#!/bin/bash
# Stand-in for SQL Server, start script: starts a private PostgreSQL cluster (trust login on
# 127.0.0.1, citext installed in template1 so every new database compares text the way SQL
# Server's default collation does) and stubs/TdsServer, the TDS stand-in in front of it.
# Idempotent: what already runs is left running. Run as root (or as a user that owns the cluster
# folder). Environment it honours:
#   PG_DIR       cluster folder                       (default /var/tmp/etcs-pg)
#   PG_PORT      PostgreSQL port on 127.0.0.1          (default 54329)
#   TDS_PORT     TDS port on 127.0.0.1                 (default 14330)
#   TDS_USER / TDS_PASSWORD  the SQL login it accepts  (default etweb / ET_secret)
#   ETCS_DB      when set: create this database if missing and load 002's db/schema.sql into it
#   ETCS_SAMPLE  when 1 (with ETCS_DB, on a new database): load db/sample.sql as well
set -e
HERE=$(cd "$(dirname "$0")" && pwd)
DB_SQL=$(cd "$HERE/../../ExportLANLETRABrivaRex/db" && pwd)
PG_DIR=${PG_DIR:-/var/tmp/etcs-pg}
PG_PORT=${PG_PORT:-54329}
TDS_PORT=${TDS_PORT:-14330}
export PG_CONN="Host=127.0.0.1;Port=$PG_PORT;Username=postgres"
PGBIN=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -1)
as_pg() { if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else "$@"; fi; }

if [ ! -f "$PG_DIR/PG_VERSION" ]; then
  mkdir -p "$PG_DIR"; [ "$(id -u)" = 0 ] && chown postgres: "$PG_DIR"
  as_pg "$PGBIN/initdb" -D "$PG_DIR" -U postgres -A trust -E UTF8 --locale=C.UTF-8 >/dev/null
fi
if ! as_pg "$PGBIN/pg_ctl" -D "$PG_DIR" status >/dev/null 2>&1; then
  as_pg "$PGBIN/pg_ctl" -D "$PG_DIR" -l "$PG_DIR/log" -w \
    -o "-c listen_addresses=127.0.0.1 -p $PG_PORT -k $PG_DIR -c fsync=off" start >/dev/null
  echo "PostgreSQL started: 127.0.0.1:$PG_PORT, data $PG_DIR, user postgres (trust)"
fi
"$PGBIN/psql" -h 127.0.0.1 -p "$PG_PORT" -U postgres -d template1 -qc "SET client_min_messages = warning; CREATE EXTENSION IF NOT EXISTS citext" >/dev/null

DLL="$HERE/bin/Release/net10.0/TdsServer.dll"
if [ ! -f "$DLL" ] || [ -n "$(find "$HERE" -maxdepth 1 \( -name '*.cs' -o -name '*.csproj' \) -newer "$DLL")" ]; then
  dotnet build "$HERE/TdsServer.csproj" -c Release -nologo -v q >/dev/null
fi
if ! (exec 3<>/dev/tcp/127.0.0.1/$TDS_PORT) 2>/dev/null; then
  nohup dotnet "$DLL" "$TDS_PORT" >/var/tmp/tdsserver-$TDS_PORT.log 2>&1 &
  for i in $(seq 100); do (exec 3<>/dev/tcp/127.0.0.1/$TDS_PORT) 2>/dev/null && break; sleep 0.1; done
  echo "TDS stand-in started: 127.0.0.1:$TDS_PORT (pid $!, log /var/tmp/tdsserver-$TDS_PORT.log)"
fi

if [ -n "$ETCS_DB" ]; then
  files="$DB_SQL/schema.sql"; [ "$ETCS_SAMPLE" = 1 ] && files="$files $DB_SQL/sample.sql"
  dotnet "$DLL" --load "$ETCS_DB" $files
fi
