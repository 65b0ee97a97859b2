#!/bin/bash
# Builds ET, its stand-ins and tests, then runs the tests with the raw-socket preload (as root)
# under an Xvfb of their own, started first and waited for.
cd "$(dirname "$0")"
dotnet build ET.slnx -nologo || exit 1
display=$(mktemp)
Xvfb -displayfd 3 -screen 0 1024x768x24 -nolisten tcp 3>"$display" 2>/dev/null &
xvfb=$!
until [ -s "$display" ]; do kill -0 $xvfb 2>/dev/null || exit 1; sleep 0.1; done
DISPLAY=:$(cat "$display") dotnet test ET.slnx --no-build -e LD_PRELOAD="$PWD/tests/bin/Debug/net48/librawsocket.so"
status=$?
kill $xvfb
rm -f "$display"
exit $status
