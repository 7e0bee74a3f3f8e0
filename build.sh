#!/usr/bin/env bash
# Installs what a fresh Debian machine lacks, builds the solution into bin/ and runs the tests.
set -euo pipefail
cd "$(dirname "$0")"

missing=()
for package in mono-devel mono-4.0-service xvfb xauth gcc; do
  dpkg -s "$package" >/dev/null 2>&1 || missing+=("$package")
done
# the LDAP server (OpenLDAP) that the Active Directory user directory's tests start on a loopback port
dpkg -s slapd >/dev/null 2>&1 || missing+=(slapd)
# the web fonts of the MailGateway site, Open Sans, which the build copies into its fonts folder
dpkg -s fonts-open-sans >/dev/null 2>&1 || missing+=(fonts-open-sans)
if [ ${#missing[@]} -gt 0 ]; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y "${missing[@]}"
fi

dotnet build PellaLor.sln -c Release -nologo -v:q
export MONO_IOMAP=all
# the windowed tools' tests need an X display: the tests run on a virtual one of their own (Xvfb)
status=0
xvfb-run -a mono ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe bin/PellaLor.Tests.dll -noshadow \
  -xml bin/TestResults.xml || status=$?
# the failed tests' names once more at the end, where a shortened output still shows them
grep -o '<test name="[^"]*"[^>]*result="Fail"' bin/TestResults.xml | sed 's/^<test name="\([^"]*\)".*/failed: \1/' || true
exit $status
