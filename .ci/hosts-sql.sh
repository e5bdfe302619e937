#!/usr/bin/env bash
# Hosts for the Sql connectors (Galsarix.Ics.Client.Sql), from Debian's packages, on 127.0.0.1 only: PostgreSQL (5432),
# MariaDB (3306), Firebird 3 (3050), and unixODBC with the SQLite, PostgreSQL and MariaDB drivers.
# Test user ics / ics everywhere. Databases, loaded fresh from tests/Galsarix.Ics.Tests/Data/Sql on every run:
#   PostgreSQL galsarix_ics (pg.sql); MariaDB galsarix_ics_zirius and galsarix_ics_enb (mariadb.sql);
#   Firebird $FB_DB (firebird.sql); SQLite $SQLITE_DB (sqlite.sql).
# ODBC system DSNs: GalsarixIcsSqlite, GalsarixIcsPg, GalsarixIcsMariaDb. Run as root; idempotent; needs no stdin.
set -euo pipefail
export DEBIAN_FRONTEND=noninteractive
cd "$(dirname "$0")/.."
DATA=tests/Galsarix.Ics.Tests/Data/Sql
FB_DB=/var/lib/firebird/3.0/data/galsarix_ics.fdb
SQLITE_DB=/var/lib/galsarix-ics/galsarix_ics.sqlite

listening() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }
wait_for() { for _ in $(seq 100); do listening "$1" && return; sleep 0.2; done; echo "hosts-sql: nothing listens on 127.0.0.1:$1" >&2; exit 1; }

missing=()
for p in postgresql mariadb-server firebird3.0-server firebird3.0-utils unixodbc libodbc2 odbc-postgresql odbc-mariadb libsqliteodbc sqlite3; do
  dpkg-query -W -f='${Status}' "$p" 2>/dev/null | grep -q 'ok installed' || missing+=("$p")
done
if [ ${#missing[@]} -gt 0 ]; then
  apt-get update -qq
  apt-get install -y -qq --no-install-recommends "${missing[@]}" </dev/null >/dev/null
fi

# PostgreSQL
PGV=$(ls /usr/lib/postgresql | sort -V | tail -1)
pg_lsclusters -h | grep -q "^$PGV main" || pg_createcluster "$PGV" main >/dev/null
echo "listen_addresses = '127.0.0.1'" >"/etc/postgresql/$PGV/main/conf.d/galsarix-ics.conf"
listening 5432 || pg_ctlcluster "$PGV" main start
wait_for 5432
su postgres -c "psql -q -v ON_ERROR_STOP=1" >/dev/null <<'EOF'
SELECT 'CREATE ROLE ics LOGIN' WHERE NOT EXISTS (SELECT 1 FROM pg_roles WHERE rolname = 'ics')\gexec
ALTER ROLE ics PASSWORD 'ics';
DROP DATABASE IF EXISTS galsarix_ics WITH (FORCE);
CREATE DATABASE galsarix_ics OWNER ics ENCODING 'UTF8' TEMPLATE template0;
EOF
PGPASSWORD=ics psql -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -U ics -d galsarix_ics -f "$DATA/pg.sql" </dev/null >/dev/null

# MariaDB
install -d -o mysql -g mysql /run/mysqld
if ! listening 3306; then
  (setsid mysqld_safe --bind-address=127.0.0.1 --port=3306 </dev/null >/dev/null 2>&1 &)
fi
wait_for 3306
mariadb -uroot <<'EOF'
CREATE USER IF NOT EXISTS 'ics'@'127.0.0.1' IDENTIFIED BY 'ics';
CREATE USER IF NOT EXISTS 'ics'@'localhost' IDENTIFIED BY 'ics';
DROP DATABASE IF EXISTS galsarix_ics_zirius;
DROP DATABASE IF EXISTS galsarix_ics_enb;
CREATE DATABASE galsarix_ics_zirius CHARACTER SET utf8mb4;
CREATE DATABASE galsarix_ics_enb CHARACTER SET utf8mb4;
GRANT ALL ON galsarix_ics_zirius.* TO 'ics'@'127.0.0.1', 'ics'@'localhost';
GRANT ALL ON galsarix_ics_enb.* TO 'ics'@'127.0.0.1', 'ics'@'localhost';
EOF
mariadb -uroot --default-character-set=utf8mb4 <"$DATA/mariadb.sql"

# Firebird 3: the database is made by SYSDBA (password from the package), and user ICS gets every right on it.
install -d -o firebird -g firebird /run/firebird3.0
listening 3050 || su -s /bin/sh firebird -c '/usr/sbin/fbguard -forever -daemon' </dev/null >/dev/null
wait_for 3050
. /etc/firebird/3.0/SYSDBA.password
rm -f "$FB_DB"
{
  echo "CREATE DATABASE 'localhost:$FB_DB' USER '$ISC_USER' PASSWORD '$ISC_PASSWORD' DEFAULT CHARACTER SET UTF8;"
  echo "CREATE OR ALTER USER ICS PASSWORD 'ics';"
  cat "$DATA/firebird.sql"
  cat <<'EOF'
SET TERM ^ ;
EXECUTE BLOCK AS DECLARE n VARCHAR(63); BEGIN
  FOR SELECT TRIM(RDB$RELATION_NAME) FROM RDB$RELATIONS WHERE COALESCE(RDB$SYSTEM_FLAG, 0) = 0 INTO n DO
    EXECUTE STATEMENT 'GRANT ALL ON "' || n || '" TO USER ICS';
  FOR SELECT TRIM(RDB$PROCEDURE_NAME) FROM RDB$PROCEDURES WHERE COALESCE(RDB$SYSTEM_FLAG, 0) = 0 INTO n DO
    EXECUTE STATEMENT 'GRANT EXECUTE ON PROCEDURE "' || n || '" TO USER ICS';
  FOR SELECT TRIM(RDB$GENERATOR_NAME) FROM RDB$GENERATORS WHERE COALESCE(RDB$SYSTEM_FLAG, 0) = 0 INTO n DO
    EXECUTE STATEMENT 'GRANT USAGE ON GENERATOR "' || n || '" TO USER ICS';
END^
SET TERM ; ^
COMMIT;
EOF
} | isql-fb -q -b -ch UTF8 >/dev/null

# SQLite
install -d -m 0755 "$(dirname "$SQLITE_DB")"
rm -f "$SQLITE_DB"
sqlite3 -bail "$SQLITE_DB" <"$DATA/sqlite.sql"

# ODBC drivers (the packages register them; this makes sure) and the system DSNs.
odbcinst -q -d -n SQLite3 >/dev/null 2>&1 || printf '[SQLite3]\nDriver=libsqlite3odbc.so\nSetup=libsqlite3odbc.so\n' | odbcinst -i -d -r >/dev/null
odbcinst -q -d -n 'PostgreSQL Unicode' >/dev/null 2>&1 || printf '[PostgreSQL Unicode]\nDriver=psqlodbcw.so\nSetup=libodbcpsqlS.so\n' | odbcinst -i -d -r >/dev/null
odbcinst -q -d -n 'MariaDB Unicode' >/dev/null 2>&1 || printf '[MariaDB Unicode]\nDriver=libmaodbc.so\n' | odbcinst -i -d -r >/dev/null
odbcinst -i -s -l -r >/dev/null <<EOF
[GalsarixIcsSqlite]
Driver=SQLite3
Database=$SQLITE_DB

[GalsarixIcsPg]
Driver=PostgreSQL Unicode
Servername=127.0.0.1
Port=5432
Database=galsarix_ics

[GalsarixIcsMariaDb]
Driver=MariaDB Unicode
Server=127.0.0.1
Port=3306
Database=galsarix_ics_zirius
EOF

echo "hosts-sql: PostgreSQL 5432, MariaDB 3306, Firebird 3050 on 127.0.0.1 (user ics); ODBC DSNs GalsarixIcsSqlite, GalsarixIcsPg, GalsarixIcsMariaDb"
