#!/usr/bin/env bash
# Builds and runs every test: the xunit tests under Mono, then the site started as start.sh starts it,
# checked with curl. Ends with a line "N passed, N failed".
set -uo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
passed=0 failed=0

# The tests run in a zone west of UTC, so a date read in the server's zone instead of its own shows.
TZ=America/New_York dotnet test tests/Melteno.Site.Tests/Melteno.Site.Tests.csproj 2>&1 | tee .test.log
summary=$(grep -E "^(Passed|Failed)! " .test.log | tail -1)
rm -f .test.log
passed=$(sed -nE 's/.*Passed: *([0-9]+).*/\1/p' <<<"$summary")
failed=$(sed -nE 's/.*Failed: *([0-9]+).*/\1/p' <<<"$summary")
[ -n "$passed" ] || { passed=0; failed=1; echo "dotnet test gave no summary"; }

bash start.sh &
site=$!
# nginx answers 502 until fastcgi-mono-server4 is up.
for _ in $(seq 90); do [ "$(curl -s -o /dev/null -w '%{http_code}' http://127.0.0.1:8080/)" = 200 ] && break; sleep 1; done

# check NAME URL STATUS [TEXT...]: the answer has the status and holds each text.
check() {
    local name=$1 url=$2 status=$3 body code text
    shift 3
    body=$(curl -s -w '\n%{http_code}' "http://127.0.0.1:8080$url")
    code=${body##*$'\n'}
    body=${body%$'\n'*}
    local ok=1
    [ "$code" = "$status" ] || ok=0
    for text in "$@"; do grep -qF -- "$text" <<<"$body" || ok=0; done
    if [ $ok = 1 ]; then passed=$((passed + 1)); echo "ok    $name"; else failed=$((failed + 1)); echo "FAIL  $name ($code)"; fi
}

check "home page at /" / 200 "<h1>Home</h1>" '<li class="ispath"><a href="Default.aspx?id=pages/home">Home'
check "about page" /about.aspx 200 "<h1>About</h1>" '<li class="ispath"><a href="Default.aspx?id=pages/about">About' "We opened an office" "We are hiring"
check "child page by its name" /team.aspx 200 "<h1>Team</h1>" '<li class="inpath"><a href="Default.aspx?id=pages/about">About' '<li class="ispath"><a href="Default.aspx?id=pages/team">Team'
check "unknown page" /nothing.aspx 404
check "newsletter page" "/Newsletter.aspx?id=newsletters/2026-12" 200 "<h1>December 2026</h1>"
check "newsletter without its folder" "/Newsletter.aspx?id=newsletters/none" 404

# png NAME QUERY: Text.axd answers image/png; an empty QUERY's answer must have an empty body.
png() {
    local name=$1 query=$2 headers size
    headers=$(curl -s -D - -o .text.png "http://127.0.0.1:8080/Text.axd?$query")
    size=$(stat -c %s .text.png); rm -f .text.png
    local ok=0
    if [ "$3" = empty ]; then [ "$size" = 0 ] && ok=1; else [ "$size" -gt 0 ] && ok=1; fi
    grep -qi '^content-type: image/png' <<<"$headers" || ok=0
    if [ $ok = 1 ]; then
        passed=$((passed + 1)); echo "ok    $name"
    else
        failed=$((failed + 1)); echo "FAIL  $name"
    fi
}
png "text as an image" "t=Hello&x=cms/Data/fonts/default.xml" image
png "font file outside the application" "t=Hello&x=/etc/hostname" empty

kill $site; wait $site 2>/dev/null
echo "$passed passed, $failed failed"
[ "$failed" = 0 ]
