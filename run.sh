#!/usr/bin/env bash
# Starts BeldaRen on this machine: builds it, starts the server stand-in (stubs/Backend) on a free
# port of 127.0.0.1, points every address of the app and its libraries at it, and runs the app on
# the phone stand-in (host/), which reads its commands from standard input:
#   ./run.sh                  type the commands (show, tap, type, pick, back, wait, quit)
#   ./run.sh < commands.txt   run a list of them
set -euo pipefail

root="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
backend_project="$(ls "$root"/stubs/Backend/*.csproj | head -n 1)"
host_project="$root/host/BeldaRen.Host.csproj"
vehicle_project="$root/stubs/Vehicle/Vehicle.csproj"

dotnet build "$backend_project" -nologo -v quiet >&2
dotnet build "$host_project" -nologo -v quiet >&2
dotnet build "$vehicle_project" -nologo -v quiet >&2
vehicle_dll="$(dotnet msbuild "$vehicle_project" -nologo -getProperty:TargetPath)"
backend_dll="$(dotnet msbuild "$backend_project" -nologo -getProperty:TargetPath)"
host_dll="$(dotnet msbuild "$host_project" -nologo -getProperty:TargetPath)"

# A port nothing listens on.
port=$((20000 + RANDOM % 20000))
while (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; do
    port=$((port + 1))
done
base="http://127.0.0.1:$port"

backend_log="$(mktemp "${TMPDIR:-/tmp}/beldaren-backend.XXXXXX.log")"
dotnet "$backend_dll" --urls "$base" </dev/null >"$backend_log" 2>&1 &
backend_pid=$!
# The dongle and the vehicle: RP1210 over TCP on 127.0.0.1 (27015 plain, 15027 TLS), SLP announcements
# sent by unicast to the port the app's dongle finder listens on.
vehicle_log="$(mktemp "${TMPDIR:-/tmp}/beldaren-vehicle.XXXXXX.log")"
dotnet "$vehicle_dll" --address 127.0.0.1 --slp-target 127.0.0.1:10427 </dev/null >"$vehicle_log" 2>&1 &
vehicle_pid=$!
trap 'kill "$backend_pid" "$vehicle_pid" 2>/dev/null || true; wait "$backend_pid" "$vehicle_pid" 2>/dev/null || true; rm -f "$backend_log" "$vehicle_log"' EXIT

for _ in $(seq 1 600); do
    if (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; then
        break
    fi
    if ! kill -0 "$backend_pid" 2>/dev/null; then
        echo "The server stand-in did not start:" >&2
        cat "$backend_log" >&2
        exit 1
    fi
    sleep 0.1
done

# Every address of the app and its libraries goes to the stand-in.
export BELDAREN_API_URL="$base/api/v1/"
export BELDAREN_GD_API_URL="$base/api/v1/"
export BELDAREN_GDPROXY_URL="$base/gd-proxy-api/v1/"
export BELDAREN_APPROVALS_URL="$base"
export BELDAREN_TICKETS_URL="$base"
export BELDAREN_DIAGNOSTICS_URL="$base"
export BELDAREN_PINGFEDERATE_URL="$base"
export BELDAREN_PINGACCESS_URL="$base"
export BELDAREN_FIDO_URL="$base/Fido.Server"
export BELDAREN_REACHABLE_HOST="127.0.0.1:$port"

set +e
dotnet "$host_dll"
status=$?
set -e
exit "$status"
