#!/bin/bash
# 代用品：シリアル装置の代わり。socat の擬似端末 /dev/ttyS10 と /dev/ttyS11 を立て、
# 書かれたものを /tmp/ttyS10.out と /tmp/ttyS11.out に残し、ioctl.so を読込ませて引数のコマンドを実行する。
# /dev/ttyS0 から ttyS3 は使わない。
set -e
root=$( cd "$( dirname "$0" )/.." && pwd )
mkdir -p "$root/obj"
gcc -shared -fPIC -o "$root/obj/ioctl.so" "$root/stubs/ioctl.c" -ldl
trap 'kill $( jobs -p ) 2> /dev/null' EXIT
for n in 10 11
do
	socat -u pty,raw,echo=0,link=/dev/ttyS$n CREATE:/tmp/ttyS$n.out &
done
while [ ! -e /dev/ttyS10 ] || [ ! -e /dev/ttyS11 ]
do
	sleep 0.1
done
LD_PRELOAD="$root/obj/ioctl.so" "$@"
