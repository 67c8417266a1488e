#!/bin/bash
# Stand-in for an Active Directory domain controller (its LDAP side) for ScanWin on non-Windows hosts:
# starts Debian's OpenLDAP slapd on 127.0.0.1 with an AD-like schema (ad.schema), AD's rootDSE extras
# (rootdse.ldif) and a seed directory: the domain DC=corp,DC=example (domain.ldif) and its configuration
# partition with Exchange servers (configuration.ldif). See stubs/README.md.
# It installs nothing: it needs `apt-get install slapd ldap-utils`.
#
# Usage:  eval "$(stubs/ldap/start.sh)"   starts slapd; prints  export SCANWIN_LDAP_SERVER=127.0.0.1:PORT
#         stubs/ldap/stop.sh  (or start.sh stop)  stops the slapd it started
# Running it again stops the slapd it started before and starts a fresh one from the seed.
# SCANWIN_LDAP_DIR (default /tmp/scanwin-ldap): its folder (config, databases, slapd.pid, the env file `env`).
# SCANWIN_LDAP_PORT (default 3890): the first port tried; the next free one is taken if it is in use.
set -euo pipefail

HERE=$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)
STATE=${SCANWIN_LDAP_DIR:-/tmp/scanwin-ldap}
PORT=${SCANWIN_LDAP_PORT:-3890}

stop_slapd()
{
    local pid
    [ -f "$STATE/slapd.pid" ] || return 0
    pid=$(cat "$STATE/slapd.pid")
    if [ -n "$pid" ] && [ "$(cat /proc/"$pid"/comm 2>/dev/null)" = "slapd" ]; then
        kill "$pid"
        for _ in $(seq 50); do
            [ -d /proc/"$pid" ] || break
            sleep 0.2
        done
    fi
    rm -f "$STATE/slapd.pid"
}

port_in_use()
{
    (exec 3<>/dev/tcp/127.0.0.1/"$1") 2>/dev/null
}

# replaces "@DAYS_AGO n@" with the FILETIME (100 ns since 1601-01-01 UTC) of n days before now
render_seed()
{
    local now line n filetime
    now=$(date +%s)
    while IFS= read -r line; do
        if [[ $line =~ @DAYS_AGO\ ([0-9]+)@ ]]; then
            n=${BASH_REMATCH[1]}
            filetime=$(( (now - n * 86400 + 11644473600) * 10000000 ))
            line=${line/"${BASH_REMATCH[0]}"/$filetime}
        fi
        printf '%s\n' "$line"
    done < "$1"
}

stop_slapd
if [ "${1:-}" = "stop" ]; then
    rm -rf "$STATE"
    exit 0
fi

for _ in $(seq 50); do
    port_in_use "$PORT" || break
    PORT=$((PORT + 1))
done

rm -rf "$STATE"
mkdir -p "$STATE/domain" "$STATE/configuration"

cat > "$STATE/slapd.conf" <<EOF
include /etc/ldap/schema/core.schema
include $HERE/ad.schema
pidfile $STATE/slapd.pid
argsfile $STATE/slapd.args
modulepath /usr/lib/ldap
moduleload back_mdb
rootDSE $HERE/rootdse.ldif
loglevel none

# rootDSE and schema: anyone (AD lets anonymous read its rootDSE)
access to dn.base="" by * read
access to dn.base="cn=Subschema" by * read

# the configuration partition (listed first: its suffix lies below the domain's)
database mdb
suffix "CN=Configuration,DC=corp,DC=example"
directory $STATE/configuration
maxsize 16777216
limits users size.soft=1000 size.hard=1000 size.pr=1000 size.prtotal=unlimited
access to * by users read by * none

# the domain partition; anonymous may only find a user's DN by its account name (to bind as DOMAIN\\user or UPN)
database mdb
suffix "DC=corp,DC=example"
directory $STATE/domain
maxsize 16777216
limits users size.soft=1000 size.hard=1000 size.pr=1000 size.prtotal=unlimited
access to attrs=userPassword
    by anonymous auth
    by * none
access to dn.base="DC=corp,DC=example" attrs=entry
    by users read
    by anonymous search
access to dn.subtree="DC=corp,DC=example" filter=(objectClass=user) attrs=entry
    by users read
    by anonymous read
access to dn.subtree="DC=corp,DC=example" filter=(objectClass=user) attrs=sAMAccountName,userPrincipalName
    by users read
    by anonymous search
access to *
    by users read
    by * none
EOF

render_seed "$HERE/configuration.ldif" > "$STATE/configuration.ldif"
render_seed "$HERE/domain.ldif" > "$STATE/domain.ldif"
slapadd -q -f "$STATE/slapd.conf" -b "CN=Configuration,DC=corp,DC=example" -l "$STATE/configuration.ldif"
slapadd -q -f "$STATE/slapd.conf" -b "DC=corp,DC=example" -l "$STATE/domain.ldif"

slapd -f "$STATE/slapd.conf" -h "ldap://127.0.0.1:$PORT/"

for _ in $(seq 50); do
    if ldapsearch -x -LLL -H "ldap://127.0.0.1:$PORT" -b "" -s base defaultNamingContext > /dev/null 2>&1; then
        echo "export SCANWIN_LDAP_SERVER=127.0.0.1:$PORT" > "$STATE/env"
        cat "$STATE/env"
        exit 0
    fi
    sleep 0.2
done
echo "slapd did not answer on 127.0.0.1:$PORT" >&2
stop_slapd
exit 1
