#!/usr/bin/env bash
# Builds RalriDex and runs all its tests, with the host stand-ins of stubs/hosts.sh.
set -eu
cd "$(dirname "$0")/.."
dotnet build RalriDex.slnx
export RELAY_LATEST_VERSION=9.0.0.0
source stubs/hosts.sh
sleep 3
mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
    tests/RalriDex.Tests/bin/Debug/net48/RalriDex.Tests.dll -noshadow
