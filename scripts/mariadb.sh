#!/usr/bin/env bash
# Starts the local MariaDB server that the tests and the example use, on 127.0.0.1.
# Installs Debian's mariadb-server when it is missing; does nothing when the server already answers.
# Settings (environment, with local defaults): PRILEVAN_DB_PORT, PRILEVAN_DB_USER, PRILEVAN_DB_PASSWORD, PRILEVAN_DB_DATA.
set -euo pipefail
port=${PRILEVAN_DB_PORT:-3307}
user=${PRILEVAN_DB_USER:-prilevan}
password=${PRILEVAN_DB_PASSWORD:-prilevan}
data=${PRILEVAN_DB_DATA:-/tmp/prilevan-mariadb}
socket=$data/mariadb.sock

if [ ! -x /usr/sbin/mariadbd ]; then
    apt-get update -q
    DEBIAN_FRONTEND=noninteractive apt-get install -y -q mariadb-server mariadb-client >/dev/null
fi
if mariadb-admin -h127.0.0.1 -P"$port" -u"$user" -p"$password" ping >/dev/null 2>&1; then
    exit 0
fi
if [ ! -d "$data/mysql" ]; then
    mkdir -p "$data"
    mariadb-install-db --user=root --datadir="$data" --auth-root-authentication-method=socket >/dev/null
fi
setsid /usr/sbin/mariadbd --no-defaults --user=root --datadir="$data" --socket="$socket" --port="$port" \
    --bind-address=127.0.0.1 --skip-name-resolve --pid-file="$data/mariadb.pid" >"$data/mariadb.log" 2>&1 < /dev/null &
for _ in $(seq 1 60); do
    mariadb-admin --socket="$socket" -uroot ping >/dev/null 2>&1 && break
    sleep 1
done
mariadb --socket="$socket" -uroot <<SQL
CREATE USER IF NOT EXISTS '$user'@'127.0.0.1' IDENTIFIED BY '$password';
GRANT ALL PRIVILEGES ON *.* TO '$user'@'127.0.0.1';
SQL
mariadb-admin -h127.0.0.1 -P"$port" -u"$user" -p"$password" ping >/dev/null
