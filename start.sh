#!/bin/bash
# Starts the updater as its users meet it: from the folder of the running application at 1.0.0.0,
# against the stand-in update server, which offers 2.0.0.0 (both stand-ins are in stubs/).
set -e
cd "$(dirname "$0")"
app=LinkedinLeadsElite
run=$(mktemp -d)
dotnet build src -o "$run/install"
dotnet build stubs/$app -p:Version=1.0.0.0 -o "$run/install"
dotnet build stubs/$app -p:Version=2.0.0.0 -o "$run/new"
updates="$run/server/$app/AppUpdates"
mkdir -p "$updates"
(cd "$run/new" && python3 -m zipfile -c "$updates/$app.zip" $app.exe)
cat > "$updates/AppVersions.xml" <<XML
<NewDataSet>
  <Table1><ApplicationName>$app</ApplicationName><Version>2.0.0.0;$(stat -c %s "$updates/$app.zip");$(date +%Y-%m-%d);+Faster start+New search filters</Version></Table1>
  <Table1><ApplicationName>OtherApp</ApplicationName><Version>3.0.0.0</Version></Table1>
</NewDataSet>
XML
python3 stubs/update-server/server.py "$run/server" 8086 &
server=$!
cp "$(readlink -f "$(command -v mono)")" "$run/$app" # Mono names a managed process after its binary
cd "$run/install"
"$run/$app" $app.exe &
application=$!
trap 'kill $server $application 2>/dev/null' EXIT
export MONO_IOMAP=all http_proxy=http://127.0.0.1:8086
if [ -n "$DISPLAY" ]; then mono AppUpdater.exe a b c; else xvfb-run -a mono AppUpdater.exe a b c; fi
