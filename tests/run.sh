#!/usr/bin/env bash
# The test command: builds everything, starts MariaDB (a private instance on loopback when none
# answers) and Xvfb (when no DISPLAY is set), creates the schema and runs the tests under Mono.
set -eu
cd "$(dirname "$0")/.."
dotnet build example/Example.csproj
dotnet build tests/Evneno.CountryKit.Water.Tests.csproj

port=${TOPOBASE_PORT:-3307}
export TOPOBASE_CONNECTION="Server=localhost;Port=$port;User ID=topobase;Password=topobase;Database=topobase"
sql="mariadb --protocol=tcp -h localhost -P $port -u topobase -ptopobase"
if ! $sql -e 'SELECT 1' >/dev/null 2>&1; then
    data=$(mktemp -d)
    mariadb-install-db --no-defaults --user=root --datadir="$data/db" >/dev/null
    mariadbd --no-defaults --user=root --datadir="$data/db" --socket="$data/sock" --pid-file="$data/pid" \
        --log-error="$data/err" --port="$port" --bind-address=127.0.0.1 &
    db=$!
    trap 'kill $db; wait $db; rm -rf "$data"' EXIT
    for i in $(seq 60); do
        mariadb -S "$data/sock" -u root -e 'SELECT 1' >/dev/null 2>&1 && break
        sleep 1
    done
    mariadb -S "$data/sock" -u root -e "CREATE USER topobase@localhost IDENTIFIED BY 'topobase'; GRANT ALL ON topobase.* TO topobase@localhost"
fi
$sql -e 'DROP DATABASE IF EXISTS topobase; CREATE DATABASE topobase'
cat src/WaterModel.sql stubs/Topobase/Topobase.sql | $sql topobase

runner=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')xunit.runner.console/2.9.3/tools/net472/xunit.console.exe
xvfb=
[ -n "${DISPLAY:-}" ] || xvfb="xvfb-run -a"
$xvfb mono "$runner" tests/bin/Debug/net48/Evneno.CountryKit.Water.Tests.dll -noappdomain
