#!/usr/bin/env bash
# Builds the service and starts it in console mode, with PostgreSQL started for it.
set -euo pipefail
cd "$(dirname "$0")/.."
bash scripts/postgres.sh
dotnet build Authentication/Authentication.csproj -nologo -v q
cd Authentication/bin/Debug/net48
exec mono Authentication.exe /console
