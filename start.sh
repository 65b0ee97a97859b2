#!/bin/bash
# Builds ET and starts it in its output folder with the stand-ins of stubs/, under Xvfb when no
# display is set; run it as root, which packet capture needs. "./start.sh ets" starts the ETS
# stand-in instead, in a folder of its own.
cd "$(dirname "$0")"
export PATH="$PWD/stubs:$PATH" MONO_IOMAP=all
if [ "$1" = ets ]; then
	dotnet build stubs/ETS/ETS.csproj -v q -nologo || exit 1
	cd stubs/ETS/bin/Debug/net48 && exec mono ETS.exe
fi
dotnet build ET/ET.csproj -v q -nologo || exit 1
cd ET/bin/Debug/net48
export LD_PRELOAD="$PWD/librawsocket.so"
if [ -n "$DISPLAY" ]; then exec mono ET.exe; else exec xvfb-run -a mono ET.exe; fi
