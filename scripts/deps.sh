#!/usr/bin/env bash
# Installs the Debian packages that the build, the stand-ins and the tests use, when any is missing.
set -euo pipefail
packages="mono-devel libgdiplus xvfb xauth osslsigncode p7zip-full openssl gcc python3"
if ! dpkg -s $packages >/dev/null 2>&1; then
  sudo=""; [ "$(id -u)" = 0 ] || sudo=sudo
  $sudo apt-get update -qq
  DEBIAN_FRONTEND=noninteractive $sudo apt-get install -y -qq $packages
fi
