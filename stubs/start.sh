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
key=$certs/$https_port.key
# Mono's TLS refuses the key when it reads a part back from the .pvk file with a needless leading
# zero byte: each part's DER integer must fill its field.
full_key() {
  [ -f "$key" ] && openssl rsa -in "$key" -text -noout 2>/dev/null | awk '/^[a-zA-Z]/ { part = $1 } /^ / { gsub(/[ :]/, ""); hex[part] = hex[part] $0 }
    END { n = length(hex["modulus:"]) / 2 - 1; full = length(hex["privateExponent:"]) / 2 >= n
          split("prime1: prime2: exponent1: exponent2: coefficient:", halves, " ")
          for (i in halves) full = full && length(hex[halves[i]]) / 2 >= n / 2
          exit !full }'
}
if [ ! -f "$certs/$https_port.cer" ] || ! full_key; then
  mkdir -p "$certs"
  until full_key; do openssl genrsa -out "$key" 2048 2>/dev/null; done
  openssl req -x509 -key "$key" -days 3650 -subj /CN=localhost -addext "subjectAltName=DNS:localhost,IP:127.0.0.1" -out "$certs/$https_port.pem"
  openssl x509 -in "$certs/$https_port.pem" -outform DER -out "$certs/$https_port.cer"
  openssl rsa -in "$key" -outform PVK -pvk-none -out "$certs/$https_port.pvk" 2>/dev/null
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
