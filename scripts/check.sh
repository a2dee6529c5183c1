#!/bin/bash
# Installs what Back end needs, builds every part, starts its servers, runs every test,
# stops the servers again and ends with the line "N passed, N failed".
set -e
root=$(cd "$(dirname "$0")/.." && pwd)
cd "$root"
scripts/install.sh
dotnet build Backend.slnx
ISRM_RESET=1 scripts/services.sh start
trap 'scripts/services.sh stop' EXIT
mkdir -p .run
dotnet test Backend.slnx --no-build 2>&1 | tee .run/test.log || true
counts=$(grep -oE 'Failed: +[0-9]+, Passed: +[0-9]+' .run/test.log | tail -1)
failed=$(echo "$counts" | sed -E 's/Failed: +([0-9]+).*/\1/')
passed=$(echo "$counts" | sed -E 's/.*Passed: +([0-9]+)/\1/')
[ -n "$counts" ] || { failed=1; passed=0; }
echo "${passed} passed, ${failed} failed"
[ "$failed" = 0 ]
