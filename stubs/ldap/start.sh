#!/bin/sh
# Stand-in directory server (stubs/ldap): starts slapd on 127.0.0.1:389 with its database in a
# temp folder and loads the entries of the LDIF given as argument. Idempotent; run as root.
set -e
HERE=$(cd "$(dirname "$0")" && pwd)
LDIF=$(cd "$(dirname "$1")" && pwd)/$(basename "$1")
DIR=${LDAP_DIR:-${TMPDIR:-/tmp}/cymedor-slapd}
# Debian's package starts its own slapd on install: stop it so that port 389 is free.
if [ -f /var/run/slapd/slapd.pid ] && kill -0 "$(cat /var/run/slapd/slapd.pid)" 2>/dev/null; then
  service slapd stop >/dev/null 2>&1 || kill "$(cat /var/run/slapd/slapd.pid)"
fi
# Stop ours from an earlier run, then start again from an empty database.
if [ -f "$DIR/slapd.pid" ]; then
  PID=$(cat "$DIR/slapd.pid")
  kill "$PID" 2>/dev/null || true
  while kill -0 "$PID" 2>/dev/null; do sleep 0.1; done
fi
rm -rf "$DIR" && mkdir -p "$DIR/db"
sed -e "s|@DIR@|$DIR|g" -e "s|@HERE@|$HERE|g" "$HERE/slapd.conf" > "$DIR/slapd.conf"
slapadd -q -f "$DIR/slapd.conf" -l "$LDIF"
slapd -f "$DIR/slapd.conf" -h "ldap://127.0.0.1:389/"
for i in $(seq 50); do
  ldapsearch -x -LLL -H ldap://127.0.0.1:389 -b "" -s base namingContexts >/dev/null 2>&1 && exit 0
  sleep 0.1
done
echo "slapd did not start" >&2; exit 1
