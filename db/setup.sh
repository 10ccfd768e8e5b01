#!/usr/bin/env bash
# Starts Debian's PostgreSQL 15 cluster on this machine (installing Debian's postgresql when it is
# missing), gives the role postgres the password that the settings use, and recreates the database
# named by the first argument (default norrorix) from db/schema.sql. Run it as root.
set -euo pipefail
db=${1:-norrorix}
here=$(cd "$(dirname "$0")" && pwd)

if ! command -v pg_ctlcluster >/dev/null || [ ! -x /usr/lib/postgresql/15/bin/postgres ]; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y postgresql
fi
pg_lsclusters -h | grep -q '^15 \+main ' || pg_createcluster 15 main
pg_ctlcluster 15 main status >/dev/null 2>&1 || pg_ctlcluster 15 main start

pg() { PGOPTIONS=--client-min-messages=warning runuser -u postgres -- psql -X -q -v ON_ERROR_STOP=1 "$@"; }
pg -d postgres -c "ALTER ROLE postgres PASSWORD 'postgres'"
pg -d postgres -c "DROP DATABASE IF EXISTS \"$db\" WITH (FORCE)"
pg -d postgres -c "CREATE DATABASE \"$db\""
pg -d "$db" < "$here/schema.sql"
echo "database $db is ready on localhost:5432"
