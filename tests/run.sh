#!/bin/bash
# Runs the built exe under Mono as its users do; the dialog needs a display (xvfb-run).
cd "$(dirname "$0")/.."
exe=src/bin/Debug/net48/SBChromeStart.exe
origin=chrome-extension://YOUR_CHROME_EXTENSION_ID/
export HOME=$(mktemp -d) MONO_IOMAP=all PATH=$PWD/stubs:$PATH
passed=0 failed=0

check() # a name, then a condition
{
    if eval "$2"; then passed=$((passed + 1)); else failed=$((failed + 1)); echo "FAILED: $1"; echo "$out"; fi
}

# Sends one native messaging message: its length in 4 bytes, little-endian, then the JSON.
send()
{
    printf "\\$(printf %03o ${#1})\0\0\0%s" "$1"
}

rm -f src/bin/Debug/net48/SBChromeStart.manifest.json
out=$(mono $exe 2>&1)
check "install writes the manifest and registers it" '[[ $out == *"Manifest created successfully"* && $out == *"Host registered successfully"* ]] && grep -q "\"$origin\"" src/bin/Debug/net48/SBChromeStart.manifest.json'
out=$(mono $exe 2>&1)
check "a second install finds both and prints nothing" '[ -z "$out" ]'

message='{"source": "https://apps.example.org/", "url": "https://apps.example.org/deploy/App.application?v=1 2"}'
out=$(send "$message" | mono $exe $origin --parent-window=0 2>&1)
check "the extension's url is opened with ClickOnce" '[ "$out" = "rundll32.exe dfshim.dll,ShOpenVerbApplication https://apps.example.org/deploy/App.application?v=1%202" ]'
out=$(send "$message" | mono $exe chrome-extension://another/ --parent-window=0 2>&1)
check "another extension launches nothing" '[ -z "$out" ]'

(xdotool search --sync --onlyvisible --name '^OK$' > /dev/null && touch "$HOME/found" && xdotool key Return) &
out=$(send '{"source": "https://apps.example.org/", "url": "not a url"}' | timeout 60 mono $exe $origin --parent-window=0 2>&1)
rc=$?
check "a url that is not a URI is reported in a dialog" '[ $rc = 0 ] && [ -e "$HOME/found" ] && [[ $out == *UriFormatException* && $out != *rundll32* ]]'

echo "$passed passed, $failed failed"
[ $failed = 0 ]
