#!/usr/bin/env bash
# Stand-in for the Govee lights' LAN: runs the command in a network namespace of its own, with loopback
# only and multicast on, so no scan leaves this machine. Needs root.
exec unshare -n bash -c 'ip link set lo up multicast on && ip route add 224.0.0.0/4 dev lo src 127.0.0.1 && exec "$@"' lan.sh "$@"
