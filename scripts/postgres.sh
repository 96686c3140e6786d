#!/usr/bin/env bash
# Starts the local PostgreSQL server and makes sure that the role "authentication" and its
# databases exist: "authentication" for the service and "authentication_tests" for the tests.
set -euo pipefail
version=$(ls /etc/postgresql | sort -n | tail -n 1)
pg_ctlcluster "$version" main start >/dev/null 2>&1 || true
for _ in $(seq 30); do pg_isready -q -h localhost && break; sleep 1; done
as_postgres() { (cd / && su postgres -c "$1"); }
as_postgres "psql -tAc \"SELECT 1 FROM pg_roles WHERE rolname = 'authentication'\"" | grep -q 1 \
  || as_postgres "psql -qc \"CREATE ROLE authentication LOGIN PASSWORD 'authentication'\""
for db in authentication authentication_tests; do
  as_postgres "psql -tAc \"SELECT 1 FROM pg_database WHERE datname = '$db'\"" | grep -q 1 \
    || as_postgres "createdb -O authentication $db"
done
