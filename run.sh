#!/usr/bin/env bash
# Builds ValsaLio and starts what its runs need on this machine.
#   ./run.sh test               build everything and run the tests
#   ./run.sh ValsaLio | AutoPO [ROWS.sql ...]
#                               import Paths.reg and run that program under mono-service, with the
#                               rows of the T-SQL files in its database
#   ./run.sh install            run ProjectInstaller with Mono's installutil.exe on ValsaLio.exe
set -euo pipefail
cd "$(dirname "$0")"
ROOT=$PWD
export MONO_IOMAP=all
export MONO_EVENTLOG_TYPE=local:/var/lib/valsalio/eventlog
mkdir -p /var/lib/valsalio/eventlog

SQL_PORT=14330   # the port of SERVER in Paths.reg
SQL_LOGIN=valsalio SQL_PASSWORD=Rep0rts1   # the LOGIN of Paths.reg and its PASSWORD decoded
export VALSALIO_SQL_SERVER=127.0.0.1,$SQL_PORT
SMTP_PORT=2525
export VALSALIO_SMTP_PORT=$SMTP_PORT
PG="Host=localhost;Username=valsalio_pg;Password=valsalio_pg;Database=dralanix"

build() {
    dotnet build ValsaLio.slnx -v q -nologo
}

# PostgreSQL with a new, empty database, then the SQL Server stand-in with the schema and any rows.
start_sql_server() {
    pg_lsclusters -h | while read -r ver name _; do pg_ctlcluster "$ver" "$name" start &>/dev/null || true; done
    su postgres -c "psql -qv ON_ERROR_STOP=1" >/dev/null <<SQL
SET client_min_messages = warning;
SELECT pg_terminate_backend(pid) FROM pg_stat_activity WHERE datname = 'dralanix';
DROP DATABASE IF EXISTS dralanix;
DO \$\$ BEGIN CREATE ROLE valsalio_pg LOGIN SUPERUSER PASSWORD 'valsalio_pg'; EXCEPTION WHEN duplicate_object THEN NULL; END \$\$;
CREATE DATABASE dralanix OWNER valsalio_pg;
SQL
    pkill -f "SqlServer.dll --port $SQL_PORT" || true
    dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll --port $SQL_PORT --login $SQL_LOGIN --password $SQL_PASSWORD \
        --postgres "$PG" ValsaLio/Schema.sql "$@" &
    wait_port $SQL_PORT
}

# Debian's aiosmtpd keeps each message it receives in the maildir $1.
start_smtp() {
    pkill -f "aiosmtpd -n -l localhost:$SMTP_PORT" || true
    /usr/bin/python3 -m aiosmtpd -n -l localhost:$SMTP_PORT -c aiosmtpd.handlers.Mailbox "$1" &
    wait_port $SMTP_PORT
}

wait_port() {
    for _ in $(seq 100); do (exec 3<>/dev/tcp/127.0.0.1/$1) 2>/dev/null && return; sleep 0.2; done
    echo "nothing listens on port $1" >&2; exit 1
}
trap 'kill $(jobs -p) 2>/dev/null || true' EXIT

case "${1:-}" in
test)
    build
    export MONO_EVENTLOG_TYPE=local:$ROOT/.run/test/eventlog MONO_REGISTRY_PATH=$ROOT/.run/test/registry
    export VALSALIO_MAIL_DIR=$ROOT/.run/test/mail
    rm -rf .run/test && mkdir -p .run/test/eventlog
    start_sql_server
    start_smtp $VALSALIO_MAIL_DIR
    dotnet test ValsaLio.slnx --no-build
    ;;
ValsaLio | AutoPO)
    build
    [ "$1" = ValsaLio ] && dir=$ROOT/ValsaLio/bin/Debug/net48 || dir=$ROOT/AutoPO/bin/Debug/net48
    mono stubs/RegImport/bin/Debug/net48/RegImport.exe ValsaLio/Paths.reg
    prog=$1; shift
    start_sql_server "$@"
    start_smtp /var/lib/valsalio/mail
    # The blank placeholder stands for a report design in the Reports and Custom folders of Paths.reg.
    mkdir -p /var/lib/valsalio/Reports /var/lib/valsalio/Custom /var/lib/valsalio/Exports
    cp stubs/CrystalReports/Blank.rpt /var/lib/valsalio/Reports/
    cp stubs/CrystalReports/Blank.rpt /var/lib/valsalio/Custom/
    rm -f /var/lib/valsalio/$prog.lock   # left behind by a run that was killed, it stops the start
    mono-service --debug -l:/var/lib/valsalio/$prog.lock -d:$dir $dir/$prog.exe
    ;;
install)
    build
    mono "$(dirname "$(command -v mono)")/../lib/mono/4.5/installutil.exe" ValsaLio/bin/Debug/net48/ValsaLio.exe
    ;;
*)
    sed -n '2,8p' "$0"; exit 2 ;;
esac
