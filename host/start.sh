#!/bin/bash
# Starts DrateVex on http://127.0.0.1:8080/ : builds it, starts Firebird (creating the ERP database
# from stubs/erp/ if missing), the print stand-in, fastcgi-mono-server4 and nginx. Safe to run twice.
# Logs and pid files: host/run/. Stop with: bash host/stop.sh [--all]
set -e
ROOT=$(cd "$(dirname "$0")/.." && pwd)
RUN=$ROOT/host/run
DB=/var/lib/firebird/3.0/data/dratevex.fdb
mkdir -p "$RUN/print-jobs" "$ROOT/src/App_Data"
cd "$ROOT"

running() { [ -f "$RUN/$1.pid" ] && kill -0 "$(cat "$RUN/$1.pid")" 2>/dev/null; }
port_open() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }

dotnet build src/DrateVex.csproj -nologo -v q
dotnet build stubs/PrintService/PrintService.csproj -nologo -v q

# Firebird 3 (Debian's server; no systemd here, so its init script).
. /etc/firebird/3.0/SYSDBA.password   # ISC_USER, ISC_PASSWORD
if ! port_open 3050; then
  /etc/init.d/firebird3.0 start
  for i in $(seq 30); do port_open 3050 && break; sleep 1; done
fi
if [ ! -f "$DB" ]; then
  echo "Creating $DB"
  FB="127.0.0.1:$DB"
  echo "CREATE DATABASE '$FB' USER 'SYSDBA' PASSWORD '$ISC_PASSWORD' DEFAULT CHARACTER SET UTF8;" | isql-fb -q -bail
  if ! { isql-fb -q -bail -user SYSDBA -password "$ISC_PASSWORD" "$FB" -i stubs/erp/schema.sql &&
         isql-fb -q -bail -user SYSDBA -password "$ISC_PASSWORD" "$FB" -i stubs/erp/sample-data.sql; }; then
    rm -f "$DB"; echo "ERP database script failed" >&2; exit 1
  fi
  chown firebird:firebird "$DB"
fi

# Settings (read by src/Config/ProgramSettings.cs); only written when missing.
INI=src/App_Data/DrateVex.ini
if [ ! -f "$INI" ]; then
  cat >"$INI" <<INI
[APPLICATION]
ConnectionString=DataSource=127.0.0.1;Port=3050;Database=$DB;User=SYSDBA;Password=$ISC_PASSWORD;Charset=UTF8;Dialect=3
PalletMatchPattern=^PL[0-9]{6}\$
[REPLENISH]
Replenish_Location=Main:REPLEN
[CONSOLIDATION]
Consolidation_Dst_Location=Main:STAGING
INI
fi

if ! running print; then
  mono stubs/PrintService/bin/Debug/net48/PrintService.exe http://127.0.0.1:8734/PrintService "$RUN/print-jobs" </dev/null >"$RUN/print.log" 2>&1 &
  echo $! >"$RUN/print.pid"
fi
if ! running fastcgi; then
  MONO_IOMAP=all fastcgi-mono-server4 /applications=/:"$ROOT/src" /socket=tcp:127.0.0.1:9000 \
    /logfile="$RUN/fastcgi.log" /loglevels=Standard </dev/null >"$RUN/fastcgi.out" 2>&1 &
  echo $! >"$RUN/fastcgi.pid"
fi
if ! running nginx; then
  nginx -c "$ROOT/host/nginx.conf" -p "$RUN/" -e "$RUN/nginx-error.log"
fi

URL=http://127.0.0.1:8080
echo "Waiting for $URL/DrateVex.asmx/GetDate (the first request compiles the site) ..."
for i in $(seq 120); do
  if curl -sf -m 60 "$URL/DrateVex.asmx/GetDate" >/dev/null; then echo "DrateVex is up: $URL/"; exit 0; fi
  sleep 2
done
echo "No answer; see $RUN/fastcgi.out and $RUN/fastcgi.log" >&2
exit 1
