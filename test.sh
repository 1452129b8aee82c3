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

# Firebird 3 (Debian) on 127.0.0.1:3050 with SYSDBA/masterkey for the database parts and the backup service.
# No systemd here: fbguard is started directly, only when no server answers yet.
if ! command -v fbguard >/dev/null && [ ! -x /usr/sbin/fbguard ]; then
  echo "firebird3.0-server shared/firebird/sysdba_password/first_install password masterkey" | debconf-set-selections
  echo "firebird3.0-server shared/firebird/sysdba_password/new_password password masterkey" | debconf-set-selections
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq firebird3.0-server firebird3.0-utils >/dev/null
fi
fb_up() { (exec 3<>/dev/tcp/127.0.0.1/3050) 2>/dev/null; }
# Plans read from the backup service's config.conf name the database server by this machine's name, which may
# resolve to its network address: Firebird listens on all interfaces, not on localhost only (Debian's setting).
conf=/etc/firebird/3.0/firebird.conf
if grep -q '^RemoteBindAddress = localhost' "$conf"; then
  sed -i 's/^RemoteBindAddress = localhost/#&/' "$conf"
  pkill -x fbguard || true; pkill -x firebird || true
  for _ in $(seq 20); do fb_up || break; sleep 0.5; done
fi
if ! fb_up; then
  mkdir -p /run/firebird3.0 && chown firebird: /run/firebird3.0
  su -s /bin/sh firebird -c "/usr/sbin/fbguard -daemon -forever"
  for _ in $(seq 20); do fb_up && break; sleep 0.5; done
fi
if ! gsec -user SYSDBA -password masterkey -display SYSDBA >/dev/null 2>&1; then
  # the package set a random password: make it masterkey
  (. /etc/firebird/3.0/SYSDBA.password && gsec -user SYSDBA -password "$ISC_PASSWORD" -modify SYSDBA -pw masterkey)
fi

dotnet build AlarmSystem.sln -nologo -v q

# The last line counts the tests in a plain form: "Tests: N passed, N failed, N skipped".
log=$(mktemp)
trap 'rm -f "$log"' EXIT
rc=0
xvfb-run -a dotnet test tests/Tests.csproj --no-build -nologo --logger "console;verbosity=normal" 2>&1 | tee "$log" || rc=$?
count() { grep -E "^ +$1: +[0-9]+ *$" "$log" | tail -n 1 | grep -oE "[0-9]+" || echo 0; }
echo "Tests: $(count Passed) passed, $(count Failed) failed, $(count Skipped) skipped"
exit $rc
