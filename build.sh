#!/bin/sh
# Builds every project and runs every test project (xunit's console runner under Mono and Xvfb).
set -e
cd "$(dirname "$0")"
dotnet build Calleno.slnx -c Release
RUNNER="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
export MONO_IOMAP=all
for TESTS in tests/*/bin/Release/*.Tests.dll; do
    (cd "$(dirname "$TESTS")" && xvfb-run -a mono "$RUNNER" "$(basename "$TESTS")" -noshadow)
done
