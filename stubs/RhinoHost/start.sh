#!/usr/bin/env bash
# Starts the Rhino host example with TweenerPI (and any other plug-in assemblies given as
# arguments): builds, starts the licence server stand-in on a free loopback port, points the
# licence setting at it, puts the browser stand-in on the PATH, then reads commands from stdin.
set -e
root="$(cd "$(dirname "$0")/../.." && pwd)"
dotnet build "$root/stubs/RhinoHost" -nologo -v q >/dev/null
dotnet build "$root/stubs/LicenseServer" -nologo -v q >/dev/null
dotnet build "$root/002_TweenerPI/TweenerPI.csproj" -nologo -v q >/dev/null
port=$(python3 -c 'import socket; s = socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')
dotnet "$root/stubs/LicenseServer/bin/Debug/net10.0/LicenseServer.dll" "$port" >/dev/null &
server=$!
trap 'kill $server' EXIT
until (echo > "/dev/tcp/127.0.0.1/$port") 2>/dev/null; do sleep 0.2; done
export TWEENER_LICENSE_SERVER="http://127.0.0.1:$port/"
export PATH="$root/stubs/bin:$PATH"
dotnet "$root/stubs/RhinoHost/bin/Debug/net10.0/RhinoHost.dll" "$root/002_TweenerPI/bin/Debug/net10.0/TweenerPI.dll" "$@"
