#!/usr/bin/env bash
# Builds the add-in, the stand-ins and the tests, then runs the tests under Mono in Xvfb.
# Prints "N passed, N failed" on a line of its own; exits non-zero when a test fails.
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build ActOutlookAddIn.sln -nologo -v quiet
out=tests/ActOutlookAddIn.Tests/bin/Debug/net48
runner="$HOME/.nuget/packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe"
work="$(mktemp -d)"
results="$work/results.xml"
# The tests save the add-in's settings in the registry: keep Mono's registry (HKCU lives under
# HOME, HKLM under MONO_REGISTRY_PATH) and the add-in's log apart from the user's.
export MONO_REGISTRY_PATH="$work/registry"
set +e
(cd "$out" && HOME="$work" xvfb-run -a mono "$runner" ActOutlookAddIn.Tests.dll -noshadow -parallel none -xml "$results")
status=$?
set -e
python3 - "$results" <<'PY'
import sys, xml.etree.ElementTree as ET
try:
    assemblies = ET.parse(sys.argv[1]).getroot().findall("assembly")
except Exception:
    assemblies = []
passed = sum(int(a.get("passed", 0)) for a in assemblies)
failed = sum(int(a.get("failed", 0)) + int(a.get("errors", 0)) for a in assemblies)
print(f"{passed} passed, {failed} failed")
PY
exit $status
