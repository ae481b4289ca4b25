#!/bin/bash
# Starts the program with the stand-ins of stubs/: builds if needed, starts the server stand-in
# (unless one already answers on the port), points the proxy setting at it, and runs the program
# (under Xvfb at 240x320, with a window manager, when there is no DISPLAY).
set -e
cd "$(dirname "$0")"
ROOT=$(pwd)
PORT=${STUB_PORT:-8765}
dotnet build -v q -nologo stubs/Server/StubServer.csproj >/dev/null
dotnet build -v q -nologo src/LORROLIO.csproj >/dev/null
if ! (exec 3<>"/dev/tcp/127.0.0.1/$PORT") 2>/dev/null; then
    mono stubs/Server/bin/Debug/net48/StubServer.exe --port "$PORT" &
    SERVER=$!
    trap 'kill $SERVER 2>/dev/null' EXIT INT TERM
    sleep 1
fi
export http_proxy="http://127.0.0.1:$PORT" HTTP_PROXY="http://127.0.0.1:$PORT"
export PATH="$ROOT/stubs/bin:$PATH" MONO_IOMAP=all
cd src/bin/Debug/net48
if [ -n "$DISPLAY" ]; then
    mono LORROLIO.exe "$@"
else
    # A window manager gives the forms focus, so that their Activated handlers run.
    xvfb-run -a -s "-screen 0 240x320x24" sh -c 'matchbox-window-manager -use_titlebar no & exec mono LORROLIO.exe "$@"' sh "$@"
fi
