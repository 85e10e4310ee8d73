#!/usr/bin/env bash
# Starts the stand-in for the loyalty program's REST service and its sign-in provider
# (stubs/RalvaLorService). On first use it makes a localhost certificate for the https port and has
# Mono trust it. With no arguments the stand-in runs in the foreground; with a command, the stand-in
# runs in the background while the command runs, and the script exits with the command's status.
set -euo pipefail
cd "$(dirname "$0")/.."
service=stubs/RalvaLorService
http_prefix=$(sed -n 's|.*key="HttpPrefix" value="\([^"]*\)".*|\1|p' $service/App.config)
https_port=$(sed -n 's|.*key="HttpsPrefix" value="https://[^:]*:\([0-9]*\)/".*|\1|p' $service/App.config)

certs=~/.config/.mono/httplistener
if [ ! -f "$certs/$https_port.cer" ]; then
  mkdir -p "$certs"
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj /CN=localhost -addext "subjectAltName=DNS:localhost,IP:127.0.0.1" \
    -keyout "$certs/$https_port.key" -out "$certs/$https_port.pem" 2>/dev/null
  openssl x509 -in "$certs/$https_port.pem" -outform DER -out "$certs/$https_port.cer"
  openssl rsa -in "$certs/$https_port.key" -outform PVK -pvk-none -out "$certs/$https_port.pvk" 2>/dev/null
  cert-sync --user "$certs/$https_port.pem" >/dev/null
fi

exe=$service/bin/Debug/net48/RalvaLorService.exe
if [ ! -f $exe ] || [ -n "$(find $service \( -name bin -o -name obj \) -prune -o -type f -newer $exe -print)" ]; then
  dotnet build $service -nologo -v q
fi
[ $# -eq 0 ] && exec mono $exe

mono $exe > $service/bin/service.log 2>&1 &
pid=$!
trap 'kill $pid 2>/dev/null' EXIT
for _ in $(seq 60); do
  curl -s -o /dev/null "$http_prefix" && break
  kill -0 $pid 2>/dev/null || { cat $service/bin/service.log; exit 1; }
  sleep 1
done
set +e
"$@"
exit $?
