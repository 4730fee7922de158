#!/usr/bin/env bash
# Builds everything (solution and the native stand-ins) and runs the tests under Mono.
# Prints the runner's counts as "N passed, N failed"; exits non-zero when a step fails.
set -euo pipefail
cd "$(dirname "$0")"

# The native stand-ins (stubs/), copied beside the service by its build.
mkdir -p stubs/bin
gcc -shared -fPIC -O2 -Wall -o stubs/bin/libwsDnfEngine.so stubs/wsDnfEngine.c -lpthread
gcc -shared -fPIC -O2 -Wall -o stubs/bin/libdnslib.so stubs/dnslib.c
gcc -shared -fPIC -O2 -Wall -o stubs/bin/libkernel32.so stubs/kernel32.c

dotnet build wsDnf.sln -c Debug -nologo -v q

packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
set +e
mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" tests/bin/Debug/net48/wsDnf.Tests.dll -noshadow | tee /tmp/wsdnf-tests.log
rc=${PIPESTATUS[0]}
set -e
summary=$(grep -E 'Total: [0-9]+' /tmp/wsdnf-tests.log | tail -1)
total=$(echo "$summary" | sed -E 's/.*Total: ([0-9]+).*/\1/')
failed=$(echo "$summary" | sed -E 's/.*Failed: ([0-9]+).*/\1/')
errors=$(echo "$summary" | sed -E 's/.*Errors: ([0-9]+).*/\1/')
skipped=$(echo "$summary" | sed -E 's/.*Skipped: ([0-9]+).*/\1/')
echo "$((total - failed - errors - skipped)) passed, $((failed + errors)) failed"
exit $rc
