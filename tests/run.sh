#!/usr/bin/env bash
# Builds everything (both programs, the stand-ins, the tests) and runs the tests under Mono.
set -eo pipefail
cd "$(dirname "$0")/.."
dotnet build DebugTools.sln -nologo -v q
[ stubs/ptyfix.so -nt stubs/ptyfix.c ] || gcc -shared -fPIC -o stubs/ptyfix.so stubs/ptyfix.c -ldl
runner="$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
rc=0
LD_PRELOAD="$PWD/stubs/ptyfix.so" xvfb-run -a mono "$runner" tests/bin/Debug/Tests.dll -xml tests/bin/results.xml -parallel none || rc=$?
sed -n 's/.*<assembly [^>]*total="\([0-9]*\)" passed="\([0-9]*\)" failed="\([0-9]*\)" skipped="\([0-9]*\)".*/tests: \2 passed, \3 failed, \4 skipped/p' tests/bin/results.xml
exit $rc
