#!/bin/sh
# Stand-in LAN for the video-wall device, in network namespaces so that no traffic leaves this
# machine: a bridge holding the PC's 10.231.0.1/16; the device stand-in with MAC 02:14:0C:0A:0B:07
# on 10.231.4.7:9760, which also serves the serial link /dev/ttyUSB9 (a socat pseudo-terminal
# pair); and a host with another MAC holding every other address from 10.231.4.1 to 10.231.4.255.
# Usage, as root, after the build: stubs/lan.sh up|down
cd "$(dirname "$0")"
RUN=/tmp/vw1404c-lan
DEVICE_MAC=02:14:0C:0A:0B:07

down() {
    [ -f $RUN/pids ] && kill $(cat $RUN/pids) 2>/dev/null
    rm -rf $RUN
    ip netns del vwdevice 2>/dev/null
    ip netns del vwhosts 2>/dev/null
    ip link del vwbr0 2>/dev/null
    return 0
}

# host NAMESPACE MAC ADDRESS...: a namespace on the bridge whose interface has MAC and each
# ADDRESS in the /16.
host() {
    ns=$1 mac=$2
    shift 2
    ip netns add $ns &&
    ip link add $ns type veth peer name eth0 netns $ns &&
    ip link set $ns master vwbr0 up &&
    ip -n $ns link set eth0 address $mac &&
    for a in "$@"; do echo "address add $a/16 dev eth0"; done | ip -n $ns -batch - &&
    ip -n $ns link set eth0 up
}

up() {
    down
    mkdir -p $RUN
    ip link add vwbr0 type bridge &&
    ip address add 10.231.0.1/16 dev vwbr0 &&
    ip link set vwbr0 up &&
    host vwdevice $DEVICE_MAC 10.231.4.7 &&
    host vwhosts 02:00:00:00:00:09 $(seq 1 255 | grep -vx 7 | sed 's/^/10.231.4./') || return 1
    socat pty,link=/dev/ttyUSB9,raw,echo=0 pty,link=$RUN/device-tty,raw,echo=0 &
    echo $! >> $RUN/pids
    for i in $(seq 50); do [ -e $RUN/device-tty ] && break; sleep 0.1; done
    ip netns exec vwdevice mono Device/bin/Debug/net48/Device.exe $DEVICE_MAC 10.231.4.7 $RUN/device-tty &
    echo $! >> $RUN/pids
    for i in $(seq 100); do
        ip netns exec vwdevice ss -ltn | grep -q 10.231.4.7:9760 && return 0
        sleep 0.1
    done
    echo "lan.sh: the device stand-in did not start" >&2
    return 1
}

case "$1" in
    up) up ;;
    down) down ;;
    *) echo "usage: $0 up|down" >&2; exit 2 ;;
esac
