#!/usr/bin/env bash
# Builds the wintrust stand-in and fills the CDN folder $1 with what the installers download: the
# client installer stand-in, signed with stubs/signing, under each name the code asks for, and the
# CEF packages. Run after the dotnet build.
set -euo pipefail
cd "$(dirname "$0")/.."
mkdir -p stubs/wintrust/bin
gcc -shared -fPIC -O2 -o stubs/wintrust/bin/libwintrust.so stubs/wintrust/wintrust.c
dir=$1/static/exe/installer
mkdir -p "$dir"
rm -f "$dir"/*
osslsigncode sign -certs stubs/signing/signing.pem -key stubs/signing/signing.key \
  -in stubs/installer/bin/Debug/net48/ClientInstaller.exe -out "$dir/RenleniaWindowsWinform_Full.exe" >/dev/null
for name in RenleniaWindowsWPF_Full.exe RenleniaWindowsWPF_Full_ARM64.exe; do cp "$dir/RenleniaWindowsWinform_Full.exe" "$dir/$name"; done
for arch in x64 x86; do 7za a -bd "$dir/cef-$arch.7z" stubs/installer/Program.cs >/dev/null; done
