#!/usr/bin/env bash
# Starts the stand-in for the MES Oracle server: MariaDB from Debian's packages in Oracle mode,
# with its data folder in .mariadb/ (ignored by git), and loads db/schema.sql into database MES.
# Installs mariadb-server first when it is missing. Safe to run again: a running server is kept.
set -euo pipefail
cd "$(dirname "$0")/.."
PORT="${MES_DB_PORT:-3307}"
DATA="$PWD/.mariadb"
SOCK="$DATA/mysqld.sock"
if ! command -v mariadbd >/dev/null && [ ! -x /usr/sbin/mariadbd ]; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mariadb-server
fi
PATH="$PATH:/usr/sbin"
if ! mariadb-admin --socket="$SOCK" ping >/dev/null 2>&1; then
    if [ ! -d "$DATA/data/mysql" ]; then
        mkdir -p "$DATA"
        mariadb-install-db --no-defaults --user="$(id -un)" --datadir="$DATA/data" >/dev/null
    fi
    mariadbd --no-defaults --user="$(id -un)" --datadir="$DATA/data" --socket="$SOCK" \
        --port="$PORT" --bind-address=localhost --pid-file="$DATA/mysqld.pid" \
        --sql-mode=ORACLE --lower-case-table-names=1 >"$DATA/mysqld.log" 2>&1 &
    for _ in $(seq 60); do
        mariadb-admin --socket="$SOCK" ping >/dev/null 2>&1 && break
        sleep 1
    done
    mariadb-admin --socket="$SOCK" ping >/dev/null 2>&1 || { cat "$DATA/mysqld.log"; exit 1; }
fi
mariadb --socket="$SOCK" <<SQL
DROP DATABASE IF EXISTS MES;
CREATE DATABASE MES;
CREATE USER IF NOT EXISTS 'mes'@'localhost' IDENTIFIED BY 'mes';
CREATE USER IF NOT EXISTS 'mes'@'127.0.0.1' IDENTIFIED BY 'mes';
GRANT ALL ON MES.* TO 'mes'@'localhost';
GRANT ALL ON MES.* TO 'mes'@'127.0.0.1';
SQL
mariadb --socket="$SOCK" MES < db/schema.sql
echo "MariaDB (Oracle mode) is up on port $PORT with database MES"
