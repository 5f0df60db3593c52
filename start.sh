#!/usr/bin/env bash
# Builds and starts the site on http://127.0.0.1:8080/: Debian's nginx in front of fastcgi-mono-server4,
# in the foreground. Ctrl+C (or the end of either server) stops both.
set -euo pipefail
cd "$(dirname "$0")"
root=$PWD

dotnet build src/Melteno.Site.csproj -nologo -v q >/dev/null
mkdir -p .run
# melteno.apiUrl points at the content API stand-in's demo content in this checkout.
cat > src/local.config <<XML
<appSettings>
  <add key="melteno.apiUrl" value="file://$root/stubs/melteno.sdk/content/" />
</appSettings>
XML

export MONO_IOMAP=all
(cd src && exec fastcgi-mono-server4 /applications=/:"$root/src/" /socket=tcp:127.0.0.1:9000) >.run/fastcgi.log 2>&1 &
fastcgi=$!
nginx -p "$root/" -c host/nginx.conf -e .run/nginx-error.log &
web=$!
trap 'kill $fastcgi $web 2>/dev/null || true' EXIT INT TERM
echo "Serving http://127.0.0.1:8080/ (Ctrl+C stops it)"
wait -n
