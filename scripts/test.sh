#!/usr/bin/env bash
# Installs what the build and the tests need, builds everything and runs the tests under Mono and Xvfb.
set -euo pipefail
cd "$(dirname "$0")/.."
packages="mono-devel libgdiplus xvfb xauth"
if ! dpkg -s $packages >/dev/null 2>&1; then
  sudo=""; [ "$(id -u)" = 0 ] || sudo=sudo
  $sudo apt-get update -qq
  DEBIAN_FRONTEND=noninteractive $sudo apt-get install -y -qq $packages
fi
dotnet build Installer.slnx
# A fresh HOME and registry keep the tests' AppData, logs, registry and certificate stores apart.
run_home=$(mktemp -d)
HOME=$run_home MONO_REGISTRY_PATH=$run_home/registry MONO_IOMAP=all xvfb-run -a dotnet test Installer.slnx --no-build
