#!/bin/bash
# Builds the program, its stand-ins and the tests, then runs the tests under Mono.
# Extra arguments go to the xunit console runner (e.g. -class iAnyGo.Tests.LanguageTests).
cd "$(dirname "$0")"
if ! command -v mono >/dev/null; then
    apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y mono-runtime mono-devel || exit 1
fi
dotnet build tests/iAnyGo.Tests.csproj -c Release -nologo -v q || exit 1
runner="$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
out=$(mktemp)
MONO_IOMAP=all mono "$runner" tests/bin/Release/net48/iAnyGo.Tests.dll -parallel none "$@" 2>&1 | tee "$out"
status=${PIPESTATUS[0]}
summary=$(grep -E "Total: [0-9]+" "$out" | tail -1)
total=$(echo "$summary" | sed -E 's/.*Total: ([0-9]+).*/\1/')
failed=$(echo "$summary" | sed -E 's/.*Failed: ([0-9]+).*/\1/')
errors=$(echo "$summary" | sed -E 's/.*Errors: ([0-9]+).*/\1/')
skipped=$(echo "$summary" | sed -E 's/.*Skipped: ([0-9]+).*/\1/')
rm -f "$out"
if [ -z "$summary" ]; then echo "0 passed, 0 failed"; exit 1; fi
echo "$((total - failed - skipped)) passed, $((failed + errors)) failed"
[ "$status" -eq 0 ] && [ "$failed" -eq 0 ] && [ "$errors" -eq 0 ]
