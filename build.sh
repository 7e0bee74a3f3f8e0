#!/usr/bin/env bash
# Installs what a fresh Debian machine lacks, builds the solution into bin/ and runs the tests.
set -euo pipefail
cd "$(dirname "$0")"

missing=()
for package in mono-devel mono-4.0-service xvfb xauth gcc procps; do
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
runner=~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe
# Each test's start and end is printed (-verbose). A run that prints nothing for ten minutes hangs: Mono writes the
# stacks of its threads (SIGQUIT) and the run is ended. The tests that did not pass (failed, or not run for a hang or
# an end of the runner) run once more, twice at most: a test fails the build when it fails each time. A run that
# fails with no failed or unfinished test ends the build with its status.
# The test methods of a run's output whose runner line ends in [<mark>; a program's output without its line end may
# stand before that line.
tests_marked() {
  sed -n "s/^.*    \(PellaLor\.Tests\.[A-Za-z0-9_.]*\).* \[$2/\1/p" "$1" | sort -u
}
passed=()
for attempt in 1 2 3; do
  excluded=()
  for method in "${passed[@]}"; do
    excluded+=(-nomethod "$method")
  done
  log=bin/TestOutput.$attempt.txt
  : > "$log"
  # (in a process group of its own, with the programs that its tests start)
  PELLALOR_TEST_RUN=$$.$attempt setsid xvfb-run -a mono "$runner" bin/PellaLor.Tests.dll -noshadow -verbose "${excluded[@]}" > "$log" 2>&1 &
  run=$!
  tail -n +1 -f --pid=$run "$log" &
  while kill -0 $run 2>/dev/null; do
    sleep 20
    if [ $(( $(date +%s) - $(stat -c %Y "$log") )) -gt 600 ]; then
      pkill -QUIT -s $run -f "^mono $runner" || true
      sleep 30
      kill -KILL -- -$run 2>/dev/null || true
    fi
  done
  status=0
  wait $run || status=$?
  # what the run's tests left running ends with it: its process group, and the services that its tools restarted in
  # sessions of their own, which carry the run's mark in their environment
  kill -KILL -- -$run 2>/dev/null || true
  grep -lsxz "PELLALOR_TEST_RUN=$$.$attempt" /proc/[0-9]*/environ | cut -d/ -f3 | xargs -r kill -KILL 2>/dev/null || true
  wait
  tests_marked "$log" 'STARTING\]$' > bin/started.txt
  tests_marked "$log" 'FINISHED\] Time: .*' > bin/finished.txt
  tests_marked "$log" 'FAIL\]$' > bin/failed.txt
  # the failed tests' names, and those of tests that did not end, on the build's output after the run's
  comm -23 bin/started.txt bin/finished.txt > bin/unfinished.txt
  sed 's/^/failed: /' bin/failed.txt
  sed 's/^/did not end: /' bin/unfinished.txt
  if [ $status -eq 0 ]; then
    exit 0
  fi
  # an error of the run that no test's failure or hang explains (a fixture's cleanup, an end of the runner)
  if [ ! -s bin/failed.txt ] && [ ! -s bin/unfinished.txt ]; then
    echo "run $attempt ended with $status, and none of its tests failed or hung"
    exit $status
  fi
  mapfile -t -O ${#passed[@]} passed < <(comm -23 bin/finished.txt bin/failed.txt)
  echo "run $attempt ended with $status; ${#passed[@]} tests have passed"
done
exit $status
