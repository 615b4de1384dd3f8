#!/usr/bin/env bash
# Stand-in web services: makes the server's certificate and makes Mono trust it.
# Usage: stubs/WebServices/trust.sh        (run once before the server or the service starts)
#  1. makes CERT_DIR/localhost.{pem,key,pfx} when missing: a self-signed certificate for localhost
#     and 127.0.0.1 (openssl; the .pfx with SHA1/3DES, which Mono 6.8 reads). CERT_DIR is
#     $WEBSERVICES_CERT_DIR, or bin/cert beside this script, where the server looks by default;
#  2. adds it to this user's Mono trust store (cert-sync --user, ~/.config/.mono), which Mono's
#     HttpWebRequest checks, so the service's https calls go through with their scheme unchanged.
# One certificate serves every data folder: cert-sync keeps only the certificates of its last
# bundle when that bundle brings nothing new, so a second certificate would push the first out.
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
cert="${WEBSERVICES_CERT_DIR:-$here/bin/cert}"
mkdir -p "$cert"
if [ ! -f "$cert/localhost.pfx" ]; then
    # A subject of its own: cert-sync also drops a trusted certificate whose subject hash a new
    # one shares.
    openssl req -x509 -newkey rsa:2048 -nodes -days 3650 \
        -subj "/O=Dorleren web services stand-in $(date +%s)-$$-$RANDOM/CN=localhost" \
        -addext "subjectAltName=DNS:localhost,IP:127.0.0.1" \
        -addext "basicConstraints=critical,CA:TRUE" \
        -addext "keyUsage=critical,digitalSignature,keyEncipherment,keyCertSign" \
        -addext "extendedKeyUsage=serverAuth" \
        -keyout "$cert/localhost.key" -out "$cert/localhost.pem" 2>/dev/null
    openssl pkcs12 -export -in "$cert/localhost.pem" -inkey "$cert/localhost.key" \
        -out "$cert/localhost.pfx" -passout pass: \
        -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1
fi
cert-sync --quiet --user "$cert/localhost.pem" >&2
hash="$(openssl x509 -in "$cert/localhost.pem" -noout -hash)"
if ! cat "$HOME/.config/.mono/new-certs/Trust/$hash".* 2>/dev/null | grep -qF "$(sed -n 2p "$cert/localhost.pem")"; then
    echo "cert-sync did not add $cert/localhost.pem to Mono's trust store" >&2
    exit 1
fi
echo "$cert"
