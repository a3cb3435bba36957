# The settings a run of the library on this machine needs (source it): the native stand-ins, the USB key's files,
# the stand-in server's port and folder, and TEMP, which Mono leaves unset.
run=$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)/run
export LD_LIBRARY_PATH=$run${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH} HX_USBKEY_KEY=$run/usbkey.key HX_USBKEY_CERT=$run/usbkey.der
export HX_STANDIN_PORT=${HX_STANDIN_PORT:-8800} HX_STANDIN_RUN=$run TEMP=${TEMP:-/tmp}
