#!/bin/bash
# Starts DebugTool or upgrade_tool under Mono with the device stand-in (stubs/DeviceStub, standing in
# for the scanner) on the other end of a socat pty pair. The program sees the device as COM7 in its
# working folder run/debugtool or run/upgrade; the stand-in writes device.log and keeps the image it
# was given in device_image.bin there. Socat and the stand-in end when the program exits.
# usage: bash stubs/start.sh debugtool|upgrade [device options]
#   device options: --dialect generic|v133|x1500  --mode app|boot  --project CODE  --device-id ID
#                   --image-type 0|1  --image-size WxH  --image-file FILE
# a pkg for trying: mono stubs/DeviceStub/bin/Debug/DeviceStub.exe mkpkg <data file> <notes> <project code> <out.pkg>
set -e
root="$(cd "$(dirname "$0")/.." && pwd)"
stub="$root/stubs/DeviceStub/bin/Debug/DeviceStub.exe"
case "$1" in
    debugtool) exe="$root/001_DebugTool/bin/Debug/DebugTool.exe" ;;
    upgrade) exe="$root/002_upgradetool/bin/Debug/upgrade_tool.exe" ;;
    *) sed -n '2,9p' "$0"; exit 2 ;;
esac
prog="$1"
shift
for f in "$exe" "$stub"; do
    [ -f "$f" ] || { echo "missing $f: build it first (dotnet build)"; exit 1; }
done
[ -f "$root/stubs/ptyfix.so" ] || gcc -shared -fPIC -o "$root/stubs/ptyfix.so" "$root/stubs/ptyfix.c" -ldl

mkdir -p "$root/run/$prog"
cd "$root/run/$prog"
rm -f COM7 dev7
socat pty,link=COM7,raw,echo=0 pty,link=dev7,raw,echo=0 &
socat_pid=$!
trap 'kill $stub_pid $socat_pid 2>/dev/null; wait 2>/dev/null' EXIT
for i in $(seq 50); do
    [ -e COM7 ] && [ -e dev7 ] && break
    sleep 0.1
done
mono "$stub" "$@" dev7 > device.log 2>&1 &
stub_pid=$!
sleep 0.5
kill -0 $stub_pid 2>/dev/null || { cat device.log; exit 2; }
LD_PRELOAD="$root/stubs/ptyfix.so" mono "$exe"
