#!/usr/bin/env bash
# Builds and starts the program on tests/data.sql, runs the tests against it, then stops it.
cd "$(dirname "$0")/.."
mkdir -p .run
setsid ./start.sh tests/data.sql > .run/test.log 2>&1 &
for i in $(seq 120); do
    curl -sf http://127.0.0.1:8080/excel/excelexport.aspx > /dev/null && break
    sleep 1
done
set -o pipefail
dotnet test tests/PMSInfo.Tests | tee .run/dotnet-test.log
status=$?
sed -nE 's/.*Failed: +([0-9]+), Passed: +([0-9]+).*/\2 passed, \1 failed/p' .run/dotnet-test.log
kill -- -$!
exit $status
