#!/bin/sh
# Starts the example server host with the CyteNia plug-in from a server root (default: ./ServerRoot).
# Enter (or the end of standard input) stops the service.
set -e
here=$(cd "$(dirname "$0")/.." && pwd)
root=$(mkdir -p "${1:-$here/ServerRoot}" && cd "${1:-$here/ServerRoot}" && pwd)
"$here/scripts/make-db.sh" "$root"
cp "$here"/examples/ServerHost/bin/*.exe "$here"/examples/ServerHost/bin/*.dll "$root/"
MONO_IOMAP=all exec mono "$root/ServerHost.exe"
