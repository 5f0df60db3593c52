#!/usr/bin/env bash
# Builds and runs every test: the xunit tests under Mono, then the site started as start.sh starts it,
# checked with curl. Ends with a line "N passed, N failed".
set -uo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
passed=0 failed=0

dotnet test tests/Melteno.Site.Tests/Melteno.Site.Tests.csproj 2>&1 | tee .test.log
summary=$(grep -E "^(Passed|Failed)! " .test.log | tail -1)
rm -f .test.log
passed=$(sed -nE 's/.*Passed: *([0-9]+).*/\1/p' <<<"$summary")
failed=$(sed -nE 's/.*Failed: *([0-9]+).*/\1/p' <<<"$summary")
[ -n "$passed" ] || { passed=0; failed=1; echo "dotnet test gave no summary"; }

bash start.sh &
site=$!
for _ in $(seq 60); do curl -s -o /dev/null http://127.0.0.1:8080/ && break; sleep 1; done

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

kill $site; wait $site 2>/dev/null
echo "$passed passed, $failed failed"
[ "$failed" = 0 ]
