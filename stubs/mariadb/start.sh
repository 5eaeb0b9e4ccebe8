#!/usr/bin/env bash
# Stand-in for the production SQL Server: installs MariaDB when it is missing, starts it,
# creates the user that appsettings.json's DefaultConnection names and loads schema.sql,
# which recreates the database, so each run starts clean. Run as root.
set -euo pipefail
cd "$(dirname "$0")"

if ! command -v mariadbd >/dev/null; then
  export DEBIAN_FRONTEND=noninteractive
  apt-get update -qq
  apt-get install -y -qq mariadb-server >/dev/null
fi

if ! mariadb-admin ping --silent >/dev/null 2>&1; then
  service mariadb start >/dev/null
fi

mariadb -e "CREATE USER IF NOT EXISTS 'pqcomplaint'@'localhost' IDENTIFIED BY 'pqcomplaint-local';
  GRANT ALL PRIVILEGES ON PQComplaint.* TO 'pqcomplaint'@'localhost';"
mariadb < schema.sql
echo "MariaDB stand-in ready: database PQComplaint on localhost:3306"
