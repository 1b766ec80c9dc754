#!/usr/bin/env bash
# Builds the program and its tests and runs the tests under Mono, against a PostgreSQL and a
# SQL Server stand-in of their own (PGPORT 54331, SQLPORT 14331 and BIRPORT 14341 unless set), so that they can
# run beside the started program: the tests read Web.config with the stand-ins' ports put in.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
cd "$root"
bash scripts/install.sh
dotnet build welrotix.csproj -nologo -v q
dotnet build tests/welrotix.Tests -nologo -v q
dir=$(mktemp -d /tmp/welrotix-test.XXXXXX)
bin=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -1)
stop() {
  for p in standin gusbir; do [ -f "$dir/$p.pid" ] && kill "$(cat "$dir/$p.pid")" 2>/dev/null || true; done
  runuser -u postgres -- "$bin/pg_ctl" -D "$dir/pg" -m fast stop >/dev/null 2>&1 || "$bin/pg_ctl" -D "$dir/pg" -m fast stop >/dev/null 2>&1 || true
  rm -rf "$dir"
}
trap stop EXIT
export SQLPORT=${SQLPORT:-14331} BIRPORT=${BIRPORT:-14341}
config=tests/welrotix.Tests/bin/Debug/net48/welrotix.Tests.dll.config
sed -i -e "s/\(key=\"Server\" value=\"[^,\"]*,\)[0-9]*/\1$SQLPORT/" -e "s/127.0.0.1:[0-9]*\/wsBIR/127.0.0.1:$BIRPORT\/wsBIR/" "$config"
PGPORT=${PGPORT:-54331} bash scripts/db.sh "$dir"
packages=${NUGET_PACKAGES:-$HOME/.nuget/packages}
# Mono 6.8 can hang as it unloads the tests' AppDomain after they have finished: its timer thread, aborted
# while it sorts SqlClient's connection timers, spins (mono/mono#15418). So the runner gets 5 minutes, and
# a run that it does not end is counted from its lines: [FINISHED] for each test run, [FAIL] for each failure.
set +e
MONO_IOMAP=all timeout -s KILL 300 mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
  tests/welrotix.Tests/bin/Debug/net48/welrotix.Tests.dll -parallel none -verbose | tee "$dir/xunit.log"
rc=${PIPESTATUS[0]}
set -e
if grep -q 'Total: ' "$dir/xunit.log"; then
  sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\).*/\1 \2 \3/p' "$dir/xunit.log" |
    while read -r total errors failed; do echo "$((total - failed - errors)) passed, $((failed + errors)) failed"; done
else
  run=$(grep -c '\[FINISHED\]' "$dir/xunit.log" || true)
  failed=$(grep -c '\[FAIL\]' "$dir/xunit.log" || true)
  [ "$rc" = 137 ] && echo "the test runner did not end within 5 minutes and was stopped"
  echo "$((run - failed)) passed, $failed failed"
  [ "$rc" = 137 ] && [ "$failed" = 0 ] && grep -q '^  Finished: ' "$dir/xunit.log" && rc=0
fi
exit $rc
