#!/usr/bin/env bash
# Builds the data tier and runs all its tests against a MariaDB that it starts (db/start.sh),
# then builds and runs the README's example on it.
set -euo pipefail
cd "$(dirname "$0")"
. db/settings.env
bash db/start.sh
dotnet test tests/BTDBInterfaces.Tests.csproj "$@"
dotnet build example -v q -nologo
mono example/bin/Debug/net48/Example.exe
