#!/usr/bin/env bash
# Starts MariaDB (standing in for SQL Server) for the data tier and loads the schema:
# db/admin/*.sql into the admin database, db/model/*.sql into the model database.
# The per-model template (db/template/*.sql) is run by QueryExecutor.CreateModelInModelDatabase.
# Stop it with db/stop.sh.
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
. "$here/settings.env"
if ! command -v mariadbd >/dev/null 2>&1; then
  apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mariadb-server >/dev/null
fi
data="$here/data"
client=(mariadb --protocol=TCP -h "$BTDB_HOST" -P "$BTDB_PORT" -u "$BTDB_USER")
if ! "${client[@]}" -e "SELECT 1" >/dev/null 2>&1; then
  if [ ! -d "$data/mysql" ]; then
    mkdir -p "$data"
    mariadb-install-db --user=root --datadir="$data" --auth-root-authentication-method=normal >/dev/null
  fi
  mariadbd --user=root --datadir="$data" --socket="$data/mysqld.sock" --pid-file="$data/mysqld.pid" \
    --bind-address="$BTDB_HOST" --port="$BTDB_PORT" --sql-mode=MSSQL --lower-case-table-names=1 \
    --skip-log-bin --log-error="$data/error.log" &
  for i in $(seq 1 60); do
    "${client[@]}" -e "SELECT 1" >/dev/null 2>&1 && break
    sleep 1
  done
fi
for db in "$BTDB_ADMIN_DB" "$BTDB_MODEL_DB"; do
  "${client[@]}" -e "DROP DATABASE IF EXISTS \`$db\`; CREATE DATABASE \`$db\`"
done
for f in "$here"/admin/*.sql; do [ -e "$f" ] && "${client[@]}" --init-command="SET @btdb_model_db = '$BTDB_MODEL_DB'" "$BTDB_ADMIN_DB" < "$f"; done
for f in "$here"/model/*.sql; do [ -e "$f" ] && "${client[@]}" "$BTDB_MODEL_DB" < "$f"; done
echo "MariaDB ready on $BTDB_HOST:$BTDB_PORT (admin: $BTDB_ADMIN_DB, model: $BTDB_MODEL_DB)"
