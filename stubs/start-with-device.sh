#!/usr/bin/env bash
# Starts the program against the device stand-in (stubs/device.py, a stand-in for the device, not its
# firmware): builds ptyline.so (stand-in for the adapter's modem lines), links a socat pty pair whose
# program end is $DEVICE_TTY (default /dev/ttyUSB0, listed by SerialPort.GetPortNames), starts the
# stand-in on the other end, writes Port.config into the program folder and runs the program with
# LD_PRELOAD. Stand-in and socat are stopped when the program ends.
# Usage: stubs/start-with-device.sh <exe folder> [program argument]
#   DEVICE_TTY=/dev/ttyUSB<n>   the program's end of the link
#   DEVICE_ARGS="..."           more stand-in options, e.g. "--version 9,99a" (a device not in the DEF)
set -euo pipefail
stubs="$(cd "$(dirname "$0")" && pwd)"
exe="$(cd "$1" && pwd)"; shift
tty="${DEVICE_TTY:-/dev/ttyUSB0}"
work="$(mktemp -d)"
trap 'kill ${dev:-} ${link:-} 2>/dev/null || true; rm -rf "$work"' EXIT
gcc -shared -fPIC -o "$work/ptyline.so" "$stubs/ptyline.c" -ldl
socat pty,raw,echo=0,link="$tty" pty,raw,echo=0,link="$work/device" & link=$!
for i in $(seq 50); do [ -e "$work/device" ] && [ -e "$tty" ] && break; sleep 0.1; done
python3 "$stubs/device.py" --port "$work/device" --def "$exe/DMA-3.DEF" ${DEVICE_ARGS:-} & dev=$!
echo "PORT:$tty" > "$exe/Port.config"
cd "$exe"
LD_PRELOAD="$work/ptyline.so" MONO_IOMAP=all mono DormeVex.exe "$@"
