#!/usr/bin/env bash
# The ring builder page on this machine: PostgreSQL, the SQL Server stand-in, Mono's FastCGI server and nginx.
#   ./run.sh start [data.sql]   starts it all (with that data loaded) and prints the page's address
#   ./run.sh test               builds, starts, runs the tests in tests/ and stops what it started
set -euo pipefail
cd "$(dirname "$0")"
ROOT=$PWD
RUN=$ROOT/.run
PORT=${PORT:-8080}
SQLPORT=$(grep -o 'Server=127.0.0.1,[0-9]*' src/web.config | cut -d, -f2)
POSTGRES="Host=127.0.0.1;Username=ringbuilder;Password=ringbuilder;Database=ringbuilder"
PIDS=()

install() {
    local missing=()
    for p in mono-complete mono-fastcgi-server4 nginx-light postgresql curl; do
        dpkg -s "$p" >/dev/null 2>&1 || missing+=("$p")
    done
    if [ ${#missing[@]} -gt 0 ]; then
        apt-get update -qq
        DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${missing[@]}" >/dev/null
    fi
}

build() {
    mkdir -p "$RUN" src/bin
    mcs -nologo -target:library -out:src/bin/Ajax.dll -r:System.Web.dll -r:System.Web.Extensions.dll -r:System.Data.dll stubs/Ajax/Ajax.cs
    dotnet build stubs/SqlServer -c Release -o "$RUN/sqlserver" -nologo -v q >/dev/null
}

database() {
    pg_ctlcluster 15 main start 2>/dev/null || true
    runuser -u postgres -- psql -qc "DO \$\$ BEGIN CREATE ROLE ringbuilder LOGIN PASSWORD 'ringbuilder'; EXCEPTION WHEN duplicate_object THEN END \$\$"
    runuser -u postgres -- psql -qc "DROP DATABASE IF EXISTS ringbuilder WITH (FORCE)" -c "CREATE DATABASE ringbuilder OWNER ringbuilder"
    local files=(-f stubs/SqlServer/setup.sql -f db/schema.sql)
    [ -n "${1:-}" ] && files+=(-f "$1")
    PGPASSWORD=ringbuilder psql -h 127.0.0.1 -U ringbuilder -d ringbuilder -v ON_ERROR_STOP=1 -q "${files[@]}"
}

stop() {
    [ ${#PIDS[@]} -gt 0 ] && kill "${PIDS[@]}" 2>/dev/null || true
    wait 2>/dev/null || true
}

services() {
    trap stop EXIT
    dotnet "$RUN/sqlserver/SqlServer.dll" "$SQLPORT" "$POSTGRES" >"$RUN/sqlserver.log" 2>&1 & PIDS+=($!)
    fastcgi-mono-server4 /applications=/:"$ROOT/src/" /socket=tcp:127.0.0.1:9001 >"$RUN/fastcgi.log" 2>&1 & PIDS+=($!)
    sed -e "s|@RUN@|$RUN|g" -e "s|@SRC@|$ROOT/src|g" -e "s|@PORT@|$PORT|g" host/nginx.conf >"$RUN/nginx.conf"
    nginx -c "$RUN/nginx.conf" & PIDS+=($!)
    for _ in $(seq 120); do
        curl -sf -o /dev/null "http://127.0.0.1:$PORT/SelectDiamondForRing.aspx" && return 0
        sleep 1
    done
    echo "the page did not answer; see $RUN/*.log" >&2
    return 1
}

case "${1:-}" in
    start)
        install; build; database "${2:-}"; services
        echo "The page: http://127.0.0.1:$PORT/SelectDiamondForRing.aspx  (Ctrl-C stops it)"
        wait
        ;;
    test)
        install; build; database tests/data.sql; services
        BASE_URL="http://127.0.0.1:$PORT/" dotnet test tests/PageTests -nologo
        ;;
    *)
        echo "usage: $0 start [data.sql] | test" >&2
        exit 2
        ;;
esac
