#!/usr/bin/env bash
# Builds both programs and the SQL Server stand-in, starts the web program (database, stand-in, host)
# and runs every test project under Mono. Ends with "N passed, N failed".
set -u
cd "$(dirname "$0")"
fail=0
dotnet build -nologo -v q src/Sydarex/Sydarex.csproj || fail=1
./start-web.sh || fail=1
dotnet build -nologo -v q -c Release stubs/GmService/GmService.csproj || fail=1
passed=0; failed=0
for proj in tests/*/*.csproj; do
  name=$(basename "$proj" .csproj)
  if ! dotnet build -nologo -v q "$proj"; then fail=1; failed=$((failed+1)); continue; fi
  # the runner comes with the test projects' restore
  runner=$(ls -d "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net472 2>/dev/null)
  out=$(MONO_IOMAP=all mono "$runner/xunit.console.exe" "tests/$name/bin/Debug/net48/$name.dll" 2>&1)
  rc=$?; echo "$out"
  line=$(echo "$out" | grep -E "Total: [0-9]+" | tail -1)
  total=$(echo "$line" | sed -E 's/.*Total: ([0-9]+).*/\1/'); failures=$(echo "$line" | sed -E 's/.*Failed: ([0-9]+).*/\1/')
  errors=$(echo "$line" | sed -E 's/.*Errors: ([0-9]+).*/\1/'); skipped=$(echo "$line" | sed -E 's/.*Skipped: ([0-9]+).*/\1/')
  if [ -z "$line" ]; then failed=$((failed+1)); fail=1
  else passed=$((passed+total-failures-skipped)); failed=$((failed+failures+errors)); fi
  [ $rc -eq 0 ] || fail=1
done
echo "$passed passed, $failed failed"
exit $fail
