#!/bin/bash
# Stops what host/start.sh started: nginx, fastcgi-mono-server4, the print stand-in.
# With --all it also stops the Firebird server.
ROOT=$(cd "$(dirname "$0")/.." && pwd)
RUN=$ROOT/host/run
for p in nginx fastcgi print; do
  if [ -f "$RUN/$p.pid" ]; then
    kill "$(cat "$RUN/$p.pid")" 2>/dev/null && echo "stopped $p"
    rm -f "$RUN/$p.pid"
  fi
done
[ "$1" = --all ] && /etc/init.d/firebird3.0 stop
exit 0
