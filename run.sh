#!/usr/bin/env bash
# ./run.sh        builds and starts the game (AppMain.Main) on the PSM host stand-in
# ./run.sh test   builds everything and runs the tests
set -euo pipefail
cd "$(dirname "$0")"

# The game opens /Application/... and /Documents/... by absolute path, as on the device.
ln -sfn "$PWD/Application" /Application
mkdir -p /Documents

if [ "${1:-}" = "test" ]; then
    dotnet test tests/Game.Tests.csproj
else
    dotnet run --project Game.csproj
fi
