#!/bin/bash
# Builds the launcher, BugReport and the stand-in patch server, publishes a small sample patch set,
# serves it on 127.0.0.1:${PORT:-8080} and starts the launcher from build/game/Launcher.
# The game folder starts with one outdated file, one missing file and one ignored file.
set -euo pipefail
cd "$(dirname "$0")/.."
PORT=${PORT:-8080}
dotnet build Hosting -v q -nologo
dotnet build BugReport -v q -nologo
dotnet build stubs/PatchServer -v q -nologo
dotnet build stubs/Game -v q -nologo
dotnet build stubs/SampleInstaller -v q -nologo
dotnet build stubs/SampleSetup -v q -nologo
SERVER="mono $PWD/stubs/PatchServer/bin/Debug/net48/PatchServer.exe"
rm -rf build && mkdir -p build/sample/Launcher build/server
cp -r Hosting/bin/Debug/net48/. build/sample/Launcher
sed -i "s|127.0.0.1:8080|127.0.0.1:$PORT|; s|CrashReportURL=\"\"|CrashReportURL=\"http://127.0.0.1:$PORT/report\"|; s|LogReportURL=\"\"|LogReportURL=\"http://127.0.0.1:$PORT/report\"|; s|Reporter=\"\"|Reporter=\"STFU Launcher\"|g; s|LogReportEnabled=\"False\"|LogReportEnabled=\"True\"|" build/sample/Launcher/environment.config
# The sample client
cd build/sample
mkdir -p Binaries/Win64 STFUGame/Config Engine/Config
cp ../../stubs/Game/bin/Debug/net48/STFU.exe Binaries/Win64/
echo "sample readme" > Binaries/readme.txt
printf '[Game]\nName=Sample\n' > STFUGame/Config/DefaultGame.ini
printf '[Engine]\nQuality=High\n' > Engine/Config/BaseEngine.ini
echo "server copy" > Binaries/dxdiag.txt
# The sample third-party installer (SAMPLE_SETUP_EXIT=1: its setup asks for a reboot)
mkdir -p TPI
cp ../../stubs/SampleInstaller/bin/Debug/net48/{SampleInstaller.dll,TPI.XML} ../../stubs/SampleSetup/bin/Debug/net48/SampleSetup.exe TPI/
cd ../..
$SERVER build build/sample build/server Launcher 1.0.0.1 Launcher
$SERVER build build/sample build/server Client 1.0.0.1 Binaries STFUGame Engine TPI
# SELF_UPDATE=1: the server also publishes a newer launcher, the same build with one changed file
if [ "${SELF_UPDATE:-}" = 1 ]; then
  cp -r build/sample/Launcher build/newer && echo "<!-- 1.0.0.2 -->" >> build/newer/launcher.config
  mkdir -p build/newer-src && mv build/newer build/newer-src/Launcher
  $SERVER build build/newer-src build/server Launcher 1.0.0.2 Launcher
fi
mkdir -p build/server/Environment/NA build/server/Armas build/server/notes
printf '[Environment]\nRegion=NA\n' > build/server/Environment/NA/EnvironmentGame.ini
echo "latest" > build/server/Armas/ArmasLatest.dat
echo "link" > build/server/Armas/ArmasLink.dat
echo "<html><body><h1>Patch notes</h1><p>Sample patch 1.0.0.1</p></body></html>" > build/server/notes/en-US.html
echo "<html><body><h1>Список изменений</h1><p>Пример обновления 1.0.0.1</p></body></html>" > build/server/notes/ru-RU.html
# The installed game: everything but one file, one file outdated, the ignored file changed
mkdir -p build/game && cp -r build/sample/. build/game
rm build/game/Engine/Config/BaseEngine.ini
echo "old readme" > build/game/Binaries/readme.txt
echo "local copy, never patched" > build/game/Binaries/dxdiag.txt
# SAMPLE_SETUP_EXIT: the sample runtime counts as not installed yet, so its setup runs: the game's
# entry in Mono's registry, which records it (and the language), is dropped.
if [ -n "${SAMPLE_SETUP_EXIT:-}" ]; then
  grep -l ">$PWD/build/game<" /etc/mono/registry/LocalMachine/software/*/*/*/values.xml 2>/dev/null | xargs -r dirname | xargs -r rm -rf || true
fi
$SERVER serve build/server "$PORT" > build/server.log 2>&1 &
SERVER_PID=$!
trap 'kill $SERVER_PID' EXIT
cd build/game/Launcher
# The display is kept until the launchers of a self-update restart have exited too: mono processes
# running STFULauncher(_Temp).exe, not the shells whose command lines hold that name.
RUN='mono STFULauncher.exe "$@"; while pgrep -f "^[^ ]*mono[^ ]* [^ ]*STFULauncher(_Temp)?\.exe" > /dev/null; do sleep 1; done'
export LD_LIBRARY_PATH=$PWD
if [ -n "${DISPLAY:-}" ]; then sh -c "$RUN" launcher "$@"; else xvfb-run -a sh -c "$RUN" launcher "$@"; fi
