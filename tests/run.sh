#!/usr/bin/env bash
# Installs node-red/, starts Node-RED on localhost:1880 with a fresh user dir, runs the tests against it
# and stops Node-RED whatever their result.
set -euo pipefail
cd "$(dirname "$0")/.."
npm ci --prefix node-red --no-audit --no-fund
userDir=$(mktemp -d)
node-red/node_modules/.bin/node-red --settings node-red/settings.js --userDir "$userDir" > "$userDir/node-red.log" 2>&1 &
nodeRed=$!
trap 'kill $nodeRed; rm -rf "$userDir"' EXIT
for _ in $(seq 60); do
  (echo > /dev/tcp/127.0.0.1/1880) 2> /dev/null && break
  kill -0 $nodeRed || { cat "$userDir/node-red.log"; exit 1; }
  sleep 1
done
dotnet test tests
