#!/usr/bin/env bash
# Stand-in sign-in server: makes the self-signed certificate for https://localhost that the server
# listens with, and adds it to the machine's trust store (Debian: update-ca-certificates), which is
# the store curl and .NET on Linux use. Safe to run again: a valid certificate is kept.
#
#   bash stubs/AuthServer/make-cert.sh
#
# Writes cert/localhost.crt and cert/localhost.key beside this script.
set -euo pipefail

here="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
cert_dir="$here/cert"
crt="$cert_dir/localhost.crt"
key="$cert_dir/localhost.key"
trusted="/usr/local/share/ca-certificates/pridavex-authserver-localhost.crt"

as_root() {
    if [ "$(id -u)" = 0 ]; then "$@"; else sudo "$@"; fi
}

if ! command -v openssl >/dev/null || ! command -v update-ca-certificates >/dev/null; then
    as_root apt-get update -qq
    DEBIAN_FRONTEND=noninteractive as_root apt-get install -y -qq openssl ca-certificates >/dev/null
fi

mkdir -p "$cert_dir"
if [ -s "$crt" ] && [ -s "$key" ] && openssl x509 -in "$crt" -noout -checkend 86400 >/dev/null 2>&1; then
    echo "Keeping the certificate in $cert_dir"
else
    openssl req -x509 -newkey rsa:2048 -nodes -sha256 -days 3650 \
        -keyout "$key" -out "$crt" \
        -subj "/CN=localhost" \
        -addext "subjectAltName=DNS:localhost,IP:127.0.0.1,IP:::1" \
        -addext "basicConstraints=critical,CA:TRUE" \
        -addext "keyUsage=critical,digitalSignature,keyEncipherment,keyCertSign" \
        -addext "extendedKeyUsage=serverAuth" 2>/dev/null
    chmod 600 "$key"
    echo "Made a certificate for localhost in $cert_dir"
fi

if ! cmp -s "$crt" "$trusted"; then
    as_root mkdir -p "$(dirname "$trusted")"
    as_root cp "$crt" "$trusted"
    as_root update-ca-certificates >/dev/null
    echo "Added it to the trust store ($trusted)"
else
    echo "The trust store already has it"
fi
