#!/usr/bin/env bash
# Builds every part and runs all tests under Mono (the README's test command).
set -eu
cd "$(dirname "$0")/.."
dotnet build Optimizer.sln -nologo -v q
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
home=$(mktemp -d)
# Mono's registry emulation and the user folders live under HOME: a fresh one per run. Mono does not expand
# %localappdata%, so the variable points into that HOME too.
HOME=$home MONO_REGISTRY_PATH=$home/registry MONO_IOMAP=all localappdata=$home/.local/share \
    mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" bin/Tests.dll -noshadow "$@"
