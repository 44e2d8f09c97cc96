#!/bin/bash
# Stand-in for plugging the LI device in: socat links a pseudo-terminal as /dev/ttyUSB<n> (n: first
# argument, default 9) and runs the stand-in device (LIDevice.exe) behind it; its memory is the file
# in the second argument (default /tmp/li-device<n>.txt). Stopping this script unplugs the device.
n=${1:-9}
exe=$(cd "$(dirname "$0")" && pwd)/bin/Debug/net48/LIDevice.exe
exec socat PTY,link=/dev/ttyUSB$n,raw,echo=0 EXEC:"mono $exe ${2:-/tmp/li-device$n.txt}"
