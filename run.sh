#!/usr/bin/env bash
# Builds ValsaLio and starts what its runs need on this machine.
#   ./run.sh test               build everything and run the tests
#   ./run.sh ValsaLio | AutoPO  import Paths.reg and run that program under mono-service
set -euo pipefail
cd "$(dirname "$0")"
ROOT=$PWD
export MONO_IOMAP=all
export MONO_EVENTLOG_TYPE=local:/var/lib/valsalio/eventlog
mkdir -p /var/lib/valsalio/eventlog

build() {
    dotnet build ValsaLio.slnx -v q -nologo
}

case "${1:-}" in
test)
    build
    export MONO_EVENTLOG_TYPE=local:$ROOT/.run/test/eventlog MONO_REGISTRY_PATH=$ROOT/.run/test/registry
    rm -rf .run/test && mkdir -p .run/test/eventlog
    dotnet test ValsaLio.slnx --no-build
    ;;
ValsaLio | AutoPO)
    build
    [ "$1" = ValsaLio ] && dir=$ROOT/002_ValsaLio/src/bin/Debug/net48 || dir=$ROOT/001_AutoPO/src/AutoPO/bin/Debug/net48
    mono stubs/RegImport/bin/Debug/net48/RegImport.exe 002_ValsaLio/src/Paths.reg
    exec mono-service --debug -l:/var/lib/valsalio/$1.lock -d:$dir $dir/$1.exe
    ;;
*)
    sed -n '2,5p' "$0"; exit 2 ;;
esac
