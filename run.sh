#!/usr/bin/env bash
# ./run.sh        builds and starts the game (AppMain.Main) on the PSM host stand-in
# ./run.sh test   builds everything and runs the tests
set -euo pipefail
cd "$(dirname "$0")"

# The game opens /Application/... and /Documents/... by absolute path, as on the device.
ln -sfn "$PWD/Application" /Application
mkdir -p /Documents

# Runs the tests of one category on a copy of Application/ with only the named settings switched on.
with_settings() {
    local category=$1 file=$2; shift 2
    rm -rf "/tmp/Application.$category"
    cp -r Application "/tmp/Application.$category"
    for key in "$@"; do
        sed -i "s/^$key .*/$key true/" "/tmp/Application.$category/Settings/$file"
    done
    ln -sfn "/tmp/Application.$category" /Application
    rm -f /Documents/*.cfg
    dotnet test tests/Game.Tests.csproj --no-build --filter "Category=$category"
}

if [ "${1:-}" = "test" ]; then
    trap 'ln -sfn "$PWD/Application" /Application' EXIT
    rm -f /Documents/*.cfg
    dotnet test tests/Game.Tests.csproj --filter "Category!=Developer&Category!=Demo"
    with_settings Developer Debug.cfg Debug.DeveloperMode Debug.HasGamePad
    with_settings Demo AppSettings.cfg App.Demo
else
    dotnet run --project Game.csproj
fi
