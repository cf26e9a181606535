# Starts the hosts that RalriDex needs here, each a stand-in (see README); source it from bash.
# CUPS with the queues PDF (cups-pdf, the default) and Label (raw, to socket://127.0.0.1:9100),
# the stand-in label printer on 127.0.0.1:9100 appending all it receives to $LABEL_OUTPUT,
# the stand-in relay and update API on http://localhost:8090/ (latest version $RELAY_LATEST_VERSION),
# the stand-in RUNDLL32 on PATH, and Xvfb with a system tray (trayer) when no display is set.
stubs=$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)
export PATH="$stubs:$PATH"
export LABEL_OUTPUT="${LABEL_OUTPUT:-/tmp/label-printer.out}"
pgrep -x cupsd >/dev/null || /usr/sbin/cupsd
for _ in $(seq 50); do lpstat -r 2>/dev/null | grep -q "is running" && break; sleep 0.2; done
lpadmin -p PDF -v cups-pdf:/ -m lsb/usr/cups-pdf/CUPS-PDF_opt.ppd -E 2>/dev/null
lpadmin -d PDF
lpadmin -p Label -v socket://127.0.0.1:9100 -E
pgrep -f "TCP-LISTEN:9100" >/dev/null || socat -u TCP-LISTEN:9100,fork,reuseaddr "OPEN:$LABEL_OUTPUT,creat,append" &
pkill -f RelayStandIn.exe || true
mono "$stubs/RelayStandIn/bin/Debug/net48/RelayStandIn.exe" http://localhost:8090/ "${RELAY_LATEST_VERSION:-1.0.0.0}" >/tmp/relay-stand-in.log 2>&1 &
if [ -z "${DISPLAY:-}" ]; then
    export DISPLAY=:99
    pgrep -x Xvfb >/dev/null || { Xvfb :99 -screen 0 1024x768x24 >/dev/null 2>&1 & sleep 1; }
    pgrep -x trayer >/dev/null || trayer --edge top --align right --widthtype request --height 24 >/dev/null 2>&1 &
fi
