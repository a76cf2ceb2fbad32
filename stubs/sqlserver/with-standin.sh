#!/usr/bin/env bash
# Stand-in for SQL Server: builds the sample company database, serves it on 127.0.0.1 (port from
# SQLSERVER_STANDIN_PORT, default 1433, as appsettings.json expects), runs the given command and
# stops the stand-in after it, exiting with the command's status.
# Usage: with-standin.sh COMMAND [ARGS...]
set -u
here=$(cd "$(dirname "$0")" && pwd)
port=${SQLSERVER_STANDIN_PORT:-1433}
database="${TMPDIR:-/tmp}/sellebex-company-1.db"
python3 "$here/sample.py" "$database" || exit 1
python3 "$here/server.py" "$database" "$port" &
server=$!
trap 'kill $server 2>/dev/null' EXIT
for _ in $(seq 100); do
    (echo > "/dev/tcp/127.0.0.1/$port") 2>/dev/null && break
    sleep 0.1
done
"$@"
