#!/usr/bin/env bash
# Builds everything and runs every test: starts the services the tests need first (slapd with
# the test entries, PostgreSQL and the SQL Server stand-in), then runs the tests under a display.
set -euo pipefail
cd "$(dirname "$0")"
bash stubs/ldap/start.sh tests/ldap/entries.ldif
bash stubs/TdsServer/start.sh
export MONO_IOMAP=all
xvfb-run -a -s "-screen 0 1280x1024x24" dotnet test ExportLANLETRABrivaRex.sln "$@"
