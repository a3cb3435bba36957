#!/bin/bash
# Sets up this machine's stand-ins (run as root, again at will): builds the native stand-in libraries,
# makes the SM2 and TLS keys and certificates in stubs/run/, points the code's host names at 127.0.0.1
# and starts the TLS front on port 443 for the stand-in server on ${HX_STANDIN_PORT:-8800}.
set -e
cd "$(dirname "$0")"
mkdir -p run
gcc -shared -fPIC -O2 -o run/libHxSKFAtlHelper.so native/HxSKFAtlHelper.c -lcrypto
gcc -shared -fPIC -O2 -o run/libshell32.so native/shell32.c -l:libgdiplus.so.0
gcc -shared -fPIC -O2 -o run/libuser32.so native/user32.c -lX11
cd run
ID=distid:1234567812345678
# Subject of a certificate named $1
subj() { echo "/C=CN/ST=北京市/L=北京市/O=测试单位/OU=电子签章/CN=$1"; }
if [ ! -f ca.pem ]; then
    openssl genpkey -algorithm SM2 -out ca.key
    openssl req -new -x509 -utf8 -key ca.key -sm3 -sigopt $ID -days 3650 -subj "$(subj 测试SM2根证书)" -out ca.pem
fi
for n in usbkey phone; do
    [ -f $n.der ] && continue
    openssl genpkey -algorithm SM2 -out $n.key
    openssl req -new -utf8 -key $n.key -sm3 -sigopt $ID -subj "$(subj "$([ $n = usbkey ] && echo 张三 || echo 李四)")" -out $n.csr
    openssl x509 -req -in $n.csr -vfyopt $ID -CA ca.pem -CAkey ca.key -CAcreateserial -sm3 -sigopt $ID -days 365 \
        -extfile <(echo "basicConstraints=CA:FALSE"; echo "keyUsage=critical,digitalSignature,nonRepudiation") \
        -outform DER -out $n.der
    rm $n.csr
    # PKCS#8 with explicit curve parameters: BouncyCastle 1.8.1 knows no SM2 curve name; OpenSSL still signs SM2 with it
    openssl ec -in $n.key -param_enc explicit | openssl pkcs8 -topk8 -nocrypt -out $n.p8 && mv $n.p8 $n.key
done
HOSTS="sign.example tsa.example qrseal.example"
if [ ! -f tls.pem ]; then
    openssl req -new -x509 -newkey rsa:2048 -nodes -keyout tlsca.key -sha256 -days 3650 -subj "/CN=Stand-in TLS CA $(date +%s)" -out tlsca.pem
    openssl req -new -newkey rsa:2048 -nodes -keyout tls.key -subj "/CN=sign.example" -out tls.csr
    openssl x509 -req -in tls.csr -CA tlsca.pem -CAkey tlsca.key -CAcreateserial -sha256 -days 365 \
        -extfile <(echo "subjectAltName=$(printf 'DNS:%s,' $HOSTS | sed 's/,$//')") -out tls.crt
    cat tls.crt tls.key > tls.pem
    rm tls.csr tls.crt tls.key
fi
grep -q "sign.example" /etc/hosts || echo "127.0.0.1 $HOSTS" >> /etc/hosts
# The system trusts tlsca.pem, and so Mono (ca-certificates-mono's hook runs cert-sync on the system's list)
if ! cmp -s tlsca.pem /usr/local/share/ca-certificates/hx-standin-tlsca.crt; then
    cp tlsca.pem /usr/local/share/ca-certificates/hx-standin-tlsca.crt
    update-ca-certificates >/dev/null
fi
[ -f socat.pid ] && kill "$(cat socat.pid)" 2>/dev/null && sleep 0.5 || true
setsid socat OPENSSL-LISTEN:443,bind=127.0.0.1,fork,reuseaddr,cert=tls.pem,verify=0 TCP:127.0.0.1:${HX_STANDIN_PORT:-8800} \
    </dev/null >socat.log 2>&1 &
echo $! > socat.pid
