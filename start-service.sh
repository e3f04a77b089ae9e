#!/usr/bin/env bash
# Starts the service the way a service starts here: under mono-service, in the foreground, with
# the stand-ins for the Windows pieces Mono lacks (see README). Builds first when needed.
# Stop it with: kill -TERM $(cat <lock file>)
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
bin="$here/src/Torritix.LANTERIX.WinService/bin/Debug/net48"
exe="$bin/Torritix.LANTERIX.WinService.exe"
if [ ! -f "$exe" ] || [ -n "$(find "$here" -path "$here/tests" -prune -o \( -name '*.cs' -o -name '*.csproj' -o -name '*.c' \) -newer "$exe" -print -quit)" ]; then
  dotnet build "$here/Torritix.sln" -nologo -v:q >&2
fi

export PATH="$here/stubs:$PATH"                    # expand.exe
export MONO_IOMAP=all                               # backslash paths
export LD_PRELOAD="$bin/libwinstubs.so"             # Windows release as the OS version
export WMI_DATA_FILE="${WMI_DATA_FILE:-$bin/wmi-data.xml}"
export COMPUTERNAME="${COMPUTERNAME:-$(cat /proc/sys/kernel/hostname)}"
lock="${SERVICE_LOCK_FILE:-/tmp/TorritixConnectedServiceDelivery.lock}"

# The service runs a Windows Forms message loop, which needs a display.
if [ -z "${DISPLAY:-}" ]; then
  display=":$((90 + RANDOM % 100))"
  Xvfb "$display" -nolisten tcp >/dev/null 2>&1 &
  xvfb=$!
  trap 'kill $xvfb 2>/dev/null || true' EXIT
  export DISPLAY="$display"
fi

echo "Log file: /usr/share/Torritix/DCSD/Service/Logs/DCSDService-$(date +%Y%m%d).log"
echo "Lock file (pid): $lock"
rm -f "$lock"
mono-service --no-daemon -l:"$lock" -d:"$bin" "$exe"
