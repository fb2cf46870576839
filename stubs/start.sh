#!/usr/bin/env bash
# Starts a host example: "rhino" (the Rhino host with TweenerPI and any further plug-in
# assemblies given after it; commands are read from stdin), "gh1" (the Grasshopper 1 host with
# TweenerGH) or "gh2" (the Grasshopper 2 host with TweenerG2); "rhino-net48" and "gh1-net48" run
# the net48 builds of the first two under Mono. It builds what it runs, starts the licence server
# stand-in on a free loopback port, points the licence setting at it and puts the browser
# stand-in on the PATH.
set -e
root="$(cd "$(dirname "$0")/.." && pwd)"
host="$1"; shift
case "$host" in
  rhino) projects="stubs/RhinoHost TweenerPI/TweenerPI.csproj TweenerG2/TweenerG2.csproj"
         run=("$root/stubs/RhinoHost/bin/Debug/net10.0/RhinoHost.dll" "$root/TweenerPI/bin/Debug/net10.0/TweenerPI.dll") ;;
  gh1)   projects="stubs/GrasshopperHost TweenerGH/TweenerGH.csproj"
         run=("$root/stubs/GrasshopperHost/bin/Debug/net10.0/GrasshopperHost.dll" "$root/TweenerGH/bin/Debug/net10.0/TweenerGH.dll") ;;
  rhino-net48) projects="stubs/RhinoHost TweenerPI/TweenerPI.csproj"
         run=("$root/stubs/RhinoHost/bin/Debug/net48/RhinoHost.exe" "$root/TweenerPI/bin/Debug/net48/TweenerPI.dll") ;;
  gh1-net48) projects="stubs/GrasshopperHost TweenerGH/TweenerGH.csproj"
         run=("$root/stubs/GrasshopperHost/bin/Debug/net48/GrasshopperHost.exe" "$root/TweenerGH/bin/Debug/net48/TweenerGH.dll") ;;
  gh2)   projects="stubs/Grasshopper2Host TweenerG2/TweenerG2.csproj"
         run=("$root/stubs/Grasshopper2Host/bin/Debug/net10.0/Grasshopper2Host.dll" "$root/TweenerG2/bin/Debug/net10.0/TweenerG2.dll") ;;
  *) echo "usage: $0 rhino|gh1|gh2|rhino-net48|gh1-net48 [plug-in assemblies]" >&2; exit 2 ;;
esac
for p in stubs/LicenseServer $projects; do dotnet build "$root/$p" -nologo -v q >/dev/null; done
port=$(python3 -c 'import socket; s = socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')
dotnet "$root/stubs/LicenseServer/bin/Debug/net10.0/LicenseServer.dll" "$port" >/dev/null &
server=$!
trap 'kill $server' EXIT
until (echo > "/dev/tcp/127.0.0.1/$port") 2>/dev/null; do sleep 0.2; done
export TWEENER_LICENSE_SERVER="http://127.0.0.1:$port/"
export PATH="$root/stubs/bin:$PATH"
case "$host" in
  *-net48) MONO_IOMAP=all mono "${run[@]}" "$@" ;;
  *) dotnet "${run[@]}" "$@" ;;
esac
