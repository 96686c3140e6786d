#!/usr/bin/env bash
# Builds the solution and runs all tests under Mono, with PostgreSQL started for them.
set -euo pipefail
cd "$(dirname "$0")/.."
bash scripts/postgres.sh
dotnet build Security.sln -nologo -v q
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
log=$(mktemp)
status=0
(cd Tests/bin/Debug/net48 && mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" Authentication.Tests.dll -parallel none) 2>&1 | tee "$log" || status=$?
summary=$(grep -o 'Total: [0-9]*, Errors: [0-9]*, Failed: [0-9]*, Skipped: [0-9]*' "$log" | tail -n 1 | tr -dc '0-9 ')
rm -f "$log"
read -r total errors failed skipped <<< "${summary:-0 1 0 0}"
echo "xunit: $((total - errors - failed - skipped)) passed, $((errors + failed)) failed, $skipped skipped"
exit "$status"
