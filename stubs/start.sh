#!/usr/bin/env bash
# Starts RalriDex under Mono with its host stand-ins (stubs/hosts.sh). Build first: dotnet build RalriDex.slnx
source "$(dirname "$0")/hosts.sh"
exec mono "$stubs/../RalriDex/bin/Debug/net48/RalriDex.exe" "$@"
