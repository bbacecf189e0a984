#!/bin/bash
# Sets up the two result databases on this machine, as the sample ausgabe.shsw expects them
# (127.0.0.1, user and password "pruefsystem"): PostgreSQL database "pruefsystem" (the local
# results; the program creates its schema and tables) and MariaDB database "mtsdb" (the
# production database, schema src/Global/valdalio_db.sql). Starts a server that is not running
# and prints the names of those it started.
set -e
cd "$(dirname "$0")"
gestartet=()
if ! pg_lsclusters -h 2>/dev/null | grep -q online; then
    pg_ctlcluster "$(pg_lsclusters -h | awk 'NR==1{print $1}')" main start
    gestartet+=(postgresql)
fi
if ! mysqladmin ping >/dev/null 2>&1; then
    (mysqld_safe --user=mysql --bind-address=127.0.0.1 >/dev/null 2>&1 &)
    for i in $(seq 30); do mysqladmin ping >/dev/null 2>&1 && break; sleep 1; done
    gestartet+=(mariadb)
fi
su postgres -c "psql -qtc \"SELECT 1 FROM pg_roles WHERE rolname='pruefsystem'\"" | grep -q 1 ||
    su postgres -c "psql -qc \"CREATE ROLE pruefsystem LOGIN PASSWORD 'pruefsystem'\""
su postgres -c "psql -qtc \"SELECT 1 FROM pg_database WHERE datname='pruefsystem'\"" | grep -q 1 ||
    su postgres -c "psql -qc \"CREATE DATABASE pruefsystem OWNER pruefsystem\""
mysql -e "CREATE DATABASE IF NOT EXISTS mtsdb; CREATE USER IF NOT EXISTS 'pruefsystem'@'127.0.0.1' IDENTIFIED BY 'pruefsystem'; CREATE USER IF NOT EXISTS 'pruefsystem'@'localhost' IDENTIFIED BY 'pruefsystem'; GRANT ALL ON mtsdb.* TO 'pruefsystem'@'127.0.0.1'; GRANT ALL ON mtsdb.* TO 'pruefsystem'@'localhost';"
mysql mtsdb < src/Global/valdalio_db.sql
echo "${gestartet[@]}"
