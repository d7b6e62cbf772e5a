#!/usr/bin/env bash
# Stops the MariaDB that db/start.sh started.
here="$(cd "$(dirname "$0")" && pwd)"
[ -f "$here/data/mysqld.pid" ] && kill "$(cat "$here/data/mysqld.pid")" 2>/dev/null || true
