#!/bin/bash
# Builds BugReport and the stand-in report server, serves build/reports on 127.0.0.1:${PORT:-8080}
# and starts BugReport from the launcher's folder with -url pointing at it and the arguments given
# (by default a crash report of two files). Reports are saved under build/reports/reports/.
set -euo pipefail
cd "$(dirname "$0")/.."
PORT=${PORT:-8080}
dotnet build BugReport -v q -nologo
dotnet build stubs/PatchServer -v q -nologo
mkdir -p build/reports
mono stubs/PatchServer/bin/Debug/net48/PatchServer.exe serve build/reports "$PORT" > build/reports.log 2>&1 &
SERVER_PID=$!
trap 'kill $SERVER_PID' EXIT
cd Hosting/bin/Debug/net48
[ $# -gt 0 ] || set -- -type crash -title "STFU Error Report" -summary "Sample crash" -file environment.config -file launcher.config
export LD_LIBRARY_PATH=$PWD
RUN='mono BugReport.exe -url http://127.0.0.1:'$PORT'/report "$@"'
if [ -n "${DISPLAY:-}" ]; then sh -c "$RUN" bugreport "$@"; else xvfb-run -a sh -c "$RUN" bugreport "$@"; fi
