#!/usr/bin/env bash
# Builds the whole solution and runs all tests on a clean Debian machine.
# Installs what is missing (Mono, Xvfb), then runs the xunit tests under Mono inside Xvfb.
set -euo pipefail
cd "$(dirname "$0")"

need=()
command -v mono >/dev/null || need+=(mono-complete)
command -v xvfb-run >/dev/null || need+=(xvfb xauth)
if [ ${#need[@]} -gt 0 ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${need[@]}" >/dev/null
fi

export MONO_IOMAP=all
dotnet build AlarmSystem.sln -nologo -v q
xvfb-run -a dotnet test tests/Tests.csproj --no-build -nologo --logger "console;verbosity=normal"
