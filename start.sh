#!/usr/bin/env bash
# Starts TransportManager in the device folder device/ (laid out on first use) with the stand-ins
# of stubs/: the registration server, a Bluetree modem, WinVNC, shutdown and, in the foreground,
# zulu. The first start runs in debug mode, later ones hidden as on the device (the program turns
# debug mode off at each start); "bash start.sh debug" turns it on again. Build first (README.md).
set -e
root=$(cd "$(dirname "$0")" && pwd)
if [ -z "$DISPLAY" ]; then
    exec xvfb-run -a bash "$root/start.sh" "$@"
fi
bin=$root/src/bin/Debug/net48
port=8088
mkdir -p "$root/device/broker"
cd "$root/device"

for folder in 'c:\viper\MailBox\Outbox' 'c:\viper\MailBox\Inbox' 'c:\viper\Mailbox\Outbox\Active' \
              'c:\viper\Mailbox\Inbox\Active' 'c:\viper\Mailbox\Cache' 'c:\viper\package'; do
    mkdir -p "$folder"
done
settings='c:\viper\Wireless\settings.xml'
if [ ! -f "$settings" ]; then
    printf '<settings>\n  <debug-mode>true</debug-mode>\n  <privateIpAddr>127.0.0.1</privateIpAddr>\n</settings>\n' > "$settings"
fi
if [ "$1" = debug ]; then
    sed -i 's#<debug-mode>[^<]*#<debug-mode>true#' "$settings"
fi
if [ ! -f 'c:\viper\Wireless\WirelessDNS.xml' ]; then
    {
        echo '<WirelessDNSNames>'
        for site in WIRELESS_REGISTRATION_SERVER=http://127.0.0.1:$port WIRELESS_ICMP_STATUS=127.0.0.1 \
                    WIRELESS_SITE_INFO=http://127.0.0.1:$port/default.aspx?deviceID= \
                    WIRELESS_GOOGLE_HOME=127.0.0.1 WIRELESS_DURABLE_FILE_TRANSFER=127.0.0.1; do
            echo "  <site><name>${site%%=*}</name><address>${site#*=}</address><status>T</status></site>"
        done
        echo '</WirelessDNSNames>'
    } > 'c:\viper\Wireless\WirelessDNS.xml'
fi
if [ ! -f 'c:\viper\data\zulu.ini' ]; then
    printf 'viper.system.majorversion=4\nviper.system.minorversion=1.2\nviper.system.maintversion=3\nviper.system.buildversion=1.045\n' > 'c:\viper\data\zulu.ini'
fi

# where Process.Start and File.Exists look for the utilities (README.md)
mkdir -p c:/viper/Wireless '/Program Files/UltraVNC'
printf '#!/bin/sh\nexec mono "%s" "$@"\n' "$root/stubs/PackageUtility/bin/Debug/net48/PackageUtility.exe" > c:/viper/Wireless/PackageUtility.exe
chmod +x c:/viper/Wireless/PackageUtility.exe
cp c:/viper/Wireless/PackageUtility.exe 'c:\viper\Wireless\PackageUtility.exe'
cp "$root/stubs/WinVNC/WinVNC.exe" 'C:\Program Files\UltraVNC\WinVNC.exe'
cp "$root/stubs/WinVNC/WinVNC.exe" '/Program Files/UltraVNC/WinVNC.exe'
export PATH="$root/stubs/Shutdown:$PATH"

trap 'kill $(jobs -p) 2>/dev/null' EXIT
mono "$root/stubs/SlingshotServer/bin/Debug/net48/SlingshotServer.exe" $port broker &
mono "$root/stubs/Modem/bin/Debug/net48/Modem.exe" bluetree -75 166.130.12.34 ESN:80ABCDEF '<MODEM_PASSWORD>' &
mono "$bin/TransportManager.exe" &
sleep 3
echo "zulu: type MESSAGE [WPARAM [LPARAM]] or copydata TAG DATA POLYGON (numbers in README.md); Ctrl-D ends"
"$bin/zulu"
