#!/bin/sh
# The schema step: creates <server root>/DataBase/SelnoRexDb.mdb from DataBase/SelnoRexDb.sql when it is missing.
set -e
root="${1:?usage: make-db.sh SERVER_ROOT}"
mkdir -p "$root/DataBase"
[ -f "$root/DataBase/SelnoRexDb.mdb" ] || sqlite3 "$root/DataBase/SelnoRexDb.mdb" < "$(dirname "$0")/../DataBase/SelnoRexDb.sql"
