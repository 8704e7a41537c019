#!/usr/bin/env bash
# Builds the program and starts it under Mono: on $DISPLAY when set, otherwise on a new Xvfb
# display :20. Arguments go to the program (one only: a project file, an .osz file, SIMULATE or TRACER).
set -eu
cd "$(dirname "$0")"
exe=src/bin/Debug/net48/DormeVex.exe
dotnet build src -c Debug -v q -nologo >&2
bash scripts/printer.sh || echo "no printer set up (cups missing?)"
if [ -z "${DISPLAY:-}" ]; then
    export DISPLAY=:20
    pgrep -f "Xvfb :20" >/dev/null || { Xvfb :20 -screen 0 1920x1200x24 & sleep 1; }
fi
cd "$(dirname "$exe")"
MONO_IOMAP=all exec ${PRELOAD:+env LD_PRELOAD="$PRELOAD"} mono DormeVex.exe "$@"
