#!/usr/bin/env bash
# Builds and starts the WinForms installer under Mono, on $DISPLAY or under xvfb-run when there is none.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build src/Renlenia/Online/Installer/Renlenia.Online.Installer.csproj
exe=src/Renlenia/Online/Installer/bin/Debug/net48/Renlenia.Online.Installer.exe
# No host the code names is contacted: requests go to a local proxy port.
export http_proxy=http://127.0.0.1:9
if [ -n "${DISPLAY:-}" ]; then
  MONO_IOMAP=all mono "$exe"
else
  MONO_IOMAP=all xvfb-run -a mono "$exe"
fi
