#!/bin/bash
# Builds the solution in Release and runs the tests under Mono; the last line is "N passed, N failed".
cd "$(dirname "$0")/.." || exit 1
dotnet build Valvidor.slnx -c Release -nologo -v q || { echo "0 passed, 1 failed"; exit 1; }
runner=$(ls -d "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe)
log=$(mktemp)
xvfb-run -a mono "$runner" out/bin/Valvidor.Tests.dll -noshadow -parallel none "$@" 2>&1 | tee "$log"
total=$(grep -o 'Total: [0-9]*' "$log" | tail -1 | grep -o '[0-9]*')
failed=$(grep -o 'Failed: [0-9]*' "$log" | tail -1 | grep -o '[0-9]*')
errors=$(grep -o 'Errors: [0-9]*' "$log" | tail -1 | grep -o '[0-9]*')
rm -f "$log"
if [ -z "$total" ]; then
  echo "0 passed, 1 failed"
  exit 1
fi
failed=$((failed + errors))
echo "$((total - failed)) passed, $failed failed"
[ "$failed" -eq 0 ]
