#!/usr/bin/env bash
# Starts PostgreSQL on this machine (installing Debian's package when it is missing) and creates the
# database of WELRIRIX_DB's default (welririx, user postgres) afresh: the other modules' tables
# (stubs/modules.sql), this module's (src/BudgetBilling.sql) and a few sample rows (stubs/sample.sql).
set -euo pipefail
cd "$(dirname "$0")"
if ! command -v pg_ctlcluster >/dev/null 2>&1; then
  apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq postgresql >/dev/null
fi
read -r ver cluster port status _ < <(pg_lsclusters -h | head -n 1) || true
if [ -z "${ver:-}" ]; then
  ver=$(ls /usr/lib/postgresql | sort -n | tail -n 1); cluster=main
  pg_createcluster "$ver" "$cluster" >/dev/null
  read -r ver cluster port status _ < <(pg_lsclusters -h | head -n 1)
fi
[ "$status" = online ] || pg_ctlcluster "$ver" "$cluster" start
as_pg() { su postgres -c "psql -p $port -v ON_ERROR_STOP=1 -q $*"; }
as_pg "-c \"ALTER USER postgres PASSWORD 'postgres'\""
as_pg "-c 'DROP DATABASE IF EXISTS welririx'" >/dev/null
as_pg "-c 'CREATE DATABASE welririx'"
for f in stubs/modules.sql src/BudgetBilling.sql stubs/sample.sql; do
  su postgres -c "psql -p $port -v ON_ERROR_STOP=1 -q -d welririx" < "$f"
done
echo "database welririx ready on port $port"
