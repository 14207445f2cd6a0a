#!/usr/bin/env bash
# Installs what the build, the stand-ins and the tests need, builds everything and runs the tests
# under Mono and Xvfb.
set -euo pipefail
cd "$(dirname "$0")/.."
bash scripts/deps.sh
dotnet build Installer.slnx
# A fresh HOME and registry keep the tests' AppData, logs, registry and certificate stores apart.
run_home=$(mktemp -d)
bash scripts/stand-ins.sh "$run_home/cdn"
export STAND_IN_CDN=$run_home/cdn
export LD_LIBRARY_PATH=$PWD/stubs/wintrust/bin${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}
export PATH=$PWD/stubs/explorer:$PATH
HOME=$run_home MONO_REGISTRY_PATH=$run_home/registry MONO_IOMAP=all xvfb-run -a dotnet test Installer.slnx --no-build "$@"
