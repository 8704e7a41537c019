#!/usr/bin/env bash
# Installs what the build and the tests need (Debian packages), builds the program and the tests with the
# .NET SDK and runs the tests with xunit's console runner under Mono and Xvfb.
set -euo pipefail
cd "$(dirname "$0")"
need="mono-devel libgdiplus xvfb xauth socat gcc python3 cups printer-driver-cups-pdf poppler-utils"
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
export HOME="$(mktemp -d)" MONO_IOMAP=all
cd "$out"
rm -f results.xml
# The program leaves threads of its own running, so the runner may not exit by itself once it has
# written its results: it is stopped then.
setsid xvfb-run -a -s "-screen 0 1400x1000x24" env LD_PRELOAD="$PWD/ptyline.so" \
    mono xunit.console.exe DormeVex.Tests.dll -noappdomain -parallel none -verbose -xml results.xml &
runner=$!
for i in $(seq 2400); do
    { [ -s results.xml ] || ! kill -0 $runner 2>/dev/null; } && break
    sleep 1
done
sleep 5
kill -- -$runner 2>/dev/null || true
python3 - <<'PY'
import sys, xml.etree.ElementTree as E
a = E.parse('results.xml').getroot().find('assembly')
print('tests:', a.get('passed'), 'passed,', int(a.get('failed')) + int(a.get('errors')), 'failed')
sys.exit(0 if a.get('failed') == '0' and a.get('errors') == '0' and int(a.get('total')) > 0 else 1)
PY
