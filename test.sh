#!/usr/bin/env bash
# Builds the data tier and runs all its tests against a MariaDB that it starts (db/start.sh).
set -euo pipefail
cd "$(dirname "$0")"
. db/settings.env
bash db/start.sh
dotnet test tests/BTDBInterfaces.Tests.csproj "$@"
