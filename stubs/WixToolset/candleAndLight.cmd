#!/bin/sh
# Stand-in for the WiX candle + light script (candleAndLight.cmd): the stand-in heat.exe beside it does both steps.
exec mono "$(dirname "$0")/heat.exe" candleAndLight "$@"
