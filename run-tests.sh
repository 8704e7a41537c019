#!/usr/bin/env bash
# Installs what the build and the tests need (Debian packages), builds the program and the tests with the
# .NET SDK and runs the tests with xunit's console runner under Mono and Xvfb.
set -euo pipefail
cd "$(dirname "$0")"
need="mono-devel libgdiplus xvfb xauth socat gcc libc6-dev python3 cups printer-driver-cups-pdf poppler-utils"
missing=$(for p in $need; do dpkg -s "$p" >/dev/null 2>&1 || echo "$p"; done)
if [ -n "$missing" ]; then
    apt-get update -q && DEBIAN_FRONTEND=noninteractive apt-get install -y -q $missing
fi
bash scripts/printer.sh
dotnet build tests/DormeVex.Tests -c Debug -v q -nologo
out=tests/DormeVex.Tests/bin/Debug/net48
# The serial adapter's modem lines for the device stand-in's pty (see stubs/ptyline.c).
gcc -shared -fPIC -o "$out/ptyline.so" stubs/ptyline.c -ldl
cp "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net48/* "$out"/
classes=$(sed -n 's/^ *public class \([A-Za-z]*Tests\)\b.*/\1/p' tests/DormeVex.Tests/*.cs)
export MONO_IOMAP=all
cd "$out"
rm -f results-*.xml
# Each test class runs in a runner of its own, with a main window of its own. The program leaves
# threads of its own running, so a runner may not exit by itself once it has written its results:
# it is stopped then.
# One Xvfb display for the whole run.
for disp in $(seq 90 130); do [ -e "/tmp/.X$disp-lock" ] || [ -e "/tmp/.X11-unix/X$disp" ] || break; done
Xvfb ":$disp" -screen 0 1920x1200x24 -nolisten tcp >/dev/null 2>&1 &
xvfb=$!
trap 'kill $xvfb 2>/dev/null || true' EXIT
export DISPLAY=":$disp"
sleep 2
for class in $classes; do
    # a home of its own: a runner stopped while it writes its settings cannot spoil the next one's
    export HOME="$(mktemp -d)"
    setsid env LD_PRELOAD="$PWD/ptyline.so" mono xunit.console.exe \
        DormeVex.Tests.dll -noappdomain -parallel none -verbose -class "DormeVex.Tests.$class" -xml "results-$class.xml" &
    runner=$!
    for i in $(seq 900); do
        { [ -s "results-$class.xml" ] || ! kill -0 $runner 2>/dev/null; } && break
        sleep 1
    done
    sleep 3
    kill -- -$runner 2>/dev/null || true
done
python3 - $classes <<'PY'
import sys, os, xml.etree.ElementTree as E
passed = failed = 0
for c in sys.argv[1:]:
    f = 'results-%s.xml' % c
    if not os.path.exists(f):
        print('no results for', c); failed += 1; continue
    a = E.parse(f).getroot().find('assembly')
    passed += int(a.get('passed')); failed += int(a.get('failed')) + int(a.get('errors'))
print('tests:', passed, 'passed,', failed, 'failed')
sys.exit(0 if failed == 0 and passed > 0 else 1)
PY
