#!/bin/bash
# Starts the servers the component needs here, installing them from Debian's packages if missing:
# PostgreSQL 15 (stand-in for the hospital's SQL Server) and RabbitMQ. Then recreates the
# healthcare database from schema.sql. Restarts servers that already run, so that none left
# over from an earlier run is still going down when the tests begin.
set -e
cd "$(dirname "$0")"
if [ ! -x /usr/lib/postgresql/15/bin/postgres ] || ! command -v rabbitmq-server >/dev/null; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq postgresql-15 rabbitmq-server >/dev/null
fi
pg_ctlcluster 15 main stop -m fast >/dev/null 2>&1 || true
pg_ctlcluster 15 main start
rabbitmqctl -q shutdown >/dev/null 2>&1 || true
for i in $(seq 60); do pgrep -u rabbitmq beam.smp >/dev/null || break; sleep 1; done
rabbitmq-server -detached
for i in $(seq 60); do rabbitmqctl -q await_startup 2>/dev/null && break; sleep 1; done
rabbitmqctl -q await_startup
psql() { runuser -u postgres -- psql -q -v ON_ERROR_STOP=1 "$@"; }
psql -c "ALTER USER postgres PASSWORD 'postgres'" -c "DROP DATABASE IF EXISTS healthcare WITH (FORCE)"
psql -c "CREATE DATABASE healthcare ENCODING 'UTF8' TEMPLATE template0"
psql -d healthcare < schema.sql
