#!/usr/bin/env bash
# The one build-and-test command (README): builds the program and the tests, makes sure the
# Firebird server runs, and runs the tests under Mono.
set -euo pipefail
cd "$(dirname "$0")/.."
exec 9>/tmp/dratevex-tests.lock; flock 9   # one build and test run at a time
dotnet build tests/DrateVex.Tests/DrateVex.Tests.csproj -nologo -v q
dotnet build stubs/PrintService/PrintService.csproj -nologo -v q
(exec 3<>/dev/tcp/127.0.0.1/3050) 2>/dev/null || { /etc/init.d/firebird3.0 start; for i in $(seq 30); do (exec 3<>/dev/tcp/127.0.0.1/3050) 2>/dev/null && break; sleep 1; done; }
out=tests/DrateVex.Tests/bin/Debug/net48
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe)
log=$(mktemp)
set +e
MONO_IOMAP=all mono "$runner" "$out/DrateVex.Tests.dll" -parallel none "$@" | tee "$log"
rc=${PIPESTATUS[0]}
set -e
# The runner's summary as the plain closing line: "N passed, N failed, N skipped".
sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\), Skipped: \([0-9]*\).*/\1 \2 \3 \4/p' "$log" | tail -1 |
  { read -r t e f s && echo "$((t - e - f - s)) passed, $((e + f)) failed, $s skipped"; }
rm -f "$log"
exit "$rc"
