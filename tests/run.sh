#!/usr/bin/env bash
# Builds the whole solution (the native decoder included) and runs every test assembly with the
# net48 xunit console runner under Mono and Xvfb; ends with the line "N passed, N failed".
set -eo pipefail
cd "$(dirname "$0")/.."
dotnet build Nexus.slnx -c Release -nologo -v q
packages="$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')"
runner="${packages%/}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
# Settings, logs and recordings of the program under test go to a folder of their own.
export XDG_CONFIG_HOME="$(mktemp -d)"
log="$XDG_CONFIG_HOME/xunit.log"
set +e
xvfb-run -a -s "-screen 0 1600x1000x24" mono "$runner" tests/*/bin/Release/net48/*.Tests.dll -parallel none -noshadow 2>&1 | tee "$log"
rc=${PIPESTATUS[0]}
set -e
# Per-assembly summary lines read "Total: 5, Errors: 0, Failed: 1, Skipped: 0, Time: ...".
awk -F'[:,] *' '/ Total: +[0-9]+, Errors:/ { t += $2; f += $4 + $6; s += $8; n++ }
    END { if (n) print t - f - s " passed, " f " failed" (s ? ", " s " skipped" : "") }' "$log"
exit "$rc"
