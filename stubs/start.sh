#!/usr/bin/env bash
# Starts DORVOTIA on this host (Mono on Linux, no device) on the current display: builds the program and
# its launcher, starts the device stand-in (its options pass through, e.g. --mode 1), then the program
# through the launcher with the serial-line preload library; the device stops when the program ends.
set -eu
root=$(cd "$(dirname "$0")/.." && pwd)
dotnet build "$root/stubs/Launcher/Launcher.csproj" -nologo -v q
python3 "$root/stubs/device/device.py" "$@" &
device=$!
trap 'kill $device 2>/dev/null || true' EXIT
sleep 1
bash "$root/stubs/serial/preload.sh" mono "$root/stubs/Launcher/bin/Debug/net48/DORVOTIA.Launcher.exe"
