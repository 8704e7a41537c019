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
rc=0
timeout 2400 xvfb-run -a -s "-screen 0 1400x1000x24" env LD_PRELOAD="$PWD/ptyline.so" mono xunit.console.exe DormeVex.Tests.dll -noappdomain -parallel none -xml results.xml || rc=$?
python3 -c "import xml.etree.ElementTree as E; a=E.parse('results.xml').getroot().find('assembly'); print('tests:', a.get('passed'), 'passed,', a.get('failed'), 'failed')" || true
exit $rc
