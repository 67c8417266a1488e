#!/bin/bash
# Stops the Active Directory stand-in (slapd) that start.sh started and removes its folder; see start.sh.
exec bash "$(dirname "${BASH_SOURCE[0]}")/start.sh" stop
