#!/usr/bin/env bash
# Runs a command with the serial-line stand-in (ptyserial.c, built here with gcc) preloaded, so that
# Mono's SerialPort opens the device stand-in's pseudo-terminal. Usage: bash stubs/serial/preload.sh CMD...
set -eu
here=$(cd "$(dirname "$0")" && pwd)
mkdir -p "$here/bin"
gcc -shared -fPIC -O2 -o "$here/bin/ptyserial.so" "$here/ptyserial.c" -ldl
LD_PRELOAD="$here/bin/ptyserial.so" exec "$@"
