#!/usr/bin/env bash
# Starts the program the way a user does, on this machine: PostgreSQL and the SQL Server stand-in
# (stubs/TdsServer) with the database and its schema (with --sample, a new database holding
# db/sample.sql), ETCS.ini in the Windows folder ($WINDIR) and Dbserver.dat in the program's folder,
# then the program with Mono from its folder. Needs a display (DISPLAY, or xvfb-run).
set -euo pipefail
cd "$(dirname "$0")"
export ETCS_DB=${ETCS_DB:-etweb}
if [ "${1:-}" = "--sample" ]; then
  export ETCS_DB=${ETCS_DB}_sample_$(date +%s) ETCS_SAMPLE=1
fi
bash stubs/TdsServer/start.sh
dotnet build ExportLANLETRABrivaRex/ExportLANLETRABrivaRex.csproj -nologo -v q
program=$PWD/ExportLANLETRABrivaRex/bin/Debug/net48
export WINDIR=${WINDIR:-$HOME/.etcs}
mkdir -p "$WINDIR"
# Dbserver.dat: line 2 the database type (0 SQL Server), line 3 the SQL security, line 4 the
# password and line 5 the user, both coded as Generale.CodificaPassword codes them.
code() { python3 -c 'import sys; p=sys.argv[1].upper().strip(); print("".join(chr(c if 1<=c<=255 else 42) for c in (ord(ch)+5+i for i,ch in enumerate(p,1))))' "$1"; }
printf '\n0\n\n%s\n%s\n' "$(code secret)" "$(code etweb)" > "$program/Dbserver.dat"
cat > "$WINDIR/ETCS.ini" <<INI
[General]
ProgramPath=$program
DbServer=127.0.0.1,${TDS_PORT:-14330}
DbNome=$ETCS_DB
SQLSecurity=1
INI
cd "$program"
MONO_IOMAP=all exec mono ExportLANLETRABrivaRex.exe
