#!/usr/bin/env bash
# Starts the servers stand-in (stubs/Api) and then the phone stand-in (stubs/Host) against it.
#   bash stubs/run.sh [--loyalty] [--data DIR]
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build stubs/Host/Host.csproj -v q -nologo >/dev/null
dotnet build stubs/Api/Api.csproj -v q -nologo >/dev/null
dotnet stubs/Api/bin/Debug/net10.0/Api.dll --urls http://127.0.0.1:5080 > api.log 2>&1 &
api=$!
trap 'kill $api 2>/dev/null' EXIT
until curl -s -o /dev/null http://127.0.0.1:5080/api/Country; do sleep 0.5; done
dotnet stubs/Host/bin/Debug/net10.0/GaltaDor.Host.dll --api http://127.0.0.1:5080/ "$@"
