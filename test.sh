#!/usr/bin/env bash
# Builds the whole solution and runs every test under Mono with the xunit console runner.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build Torritix.sln -nologo -v:q
packages="${NUGET_PACKAGES:-$HOME/.nuget/packages}"
# The stand-ins run as Windows tools would: expand.exe first on PATH.
export PATH="$PWD/stubs:$PATH"
cd tests/bin/Debug/net48
status=0
mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" Tests.dll -noshadow -xml results.xml || status=$?
passed=$(grep -o 'passed="[0-9]*"' results.xml | head -1 | tr -dc 0-9)
failed=$(grep -o 'failed="[0-9]*"' results.xml | head -1 | tr -dc 0-9)
echo "${passed:-0} passed, ${failed:-0} failed"
exit "$status"
