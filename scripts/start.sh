#!/usr/bin/env bash
# Builds the WinForms installer and its stand-ins, starts the server stand-in and runs the installer
# under Mono, on $DISPLAY or under xvfb-run when there is none, as a new user in a fresh HOME.
# CLIENT_INSTALLER_EXIT_CODE, when set, is the exit code of the client installer stand-in.
# DOWNLOAD_RATE (bytes per second, default 2000) slows the CDN so that a download can be watched.
set -euo pipefail
cd "$(dirname "$0")/.."
bash scripts/deps.sh
dotnet build src/Renlenia/Online/Installer/Renlenia.Online.Installer.csproj
dotnet build stubs/installer/ClientInstaller.csproj
run=$(mktemp -d /tmp/installer-run.XXXXXX)
bash scripts/stand-ins.sh "$run/cdn"

python3 stubs/servers/server.py --cdn "$run/cdn" --records "$run/records" --rate "${DOWNLOAD_RATE:-2000}" &
server=$!
trap 'kill $server 2>/dev/null' EXIT
while [ ! -s "$run/records/port" ]; do sleep 0.1; done

# The run's own HOME keeps registry, AppData, logs and Mono's certificate stores apart; the
# server's TLS certificate is trusted there, as a real server's would be.
export HOME=$run/home MONO_REGISTRY_PATH=$run/home/registry
mkdir -p "$HOME"
cert-sync --user "$run/records/tls.pem" >/dev/null
export http_proxy=http://127.0.0.1:$(cat "$run/records/port")
export MONO_IOMAP=all
export LD_LIBRARY_PATH=$PWD/stubs/wintrust/bin${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}
export PATH=$PWD/stubs/explorer:$PATH
export EXPLORER_RECORD=$run/records/explorer.log

echo "Log file:       $HOME/.config/BelsaRen/Logs/installer.log"
echo "Server records: $run/records (events.log, sentry.log, requests.log, explorer.log)"
exe=src/Renlenia/Online/Installer/bin/Debug/net48/Renlenia.Online.Installer.exe
if [ -n "${DISPLAY:-}" ]; then
  mono "$exe"
else
  xvfb-run -a mono "$exe"
fi
