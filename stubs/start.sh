#!/usr/bin/env bash
# Starts Login_UI on this machine with the stand-ins: writes this user's settings into Mono's
# registry (the pipe and device values and the exit password encrypted with Crypto's key), starts
# the helper-service stand-in with its telemetry collector, and runs Login_UI.exe with mono, under
# xvfb-run when there is no DISPLAY. Lines typed here go to the helper-service stand-in.
# Usage: stubs/start.sh [url] [--dev]; DISPLAY_MODE=1 for the fullscreen kiosk, WRITE_STATS=1 for
# the statistics files.
set -e
cd "$(dirname "$0")/.."
dotnet build Login_UI.csproj -nologo -v q
dotnet build stubs/HelperService/HelperService.csproj -nologo -v q

PIPE=login_ui_helper
DEVICE_NAME=this-device
DEVICE_ID=device-0001
EXIT_PASSWORD=exit
TELEMETRY=http://127.0.0.1:8765/

hex() { printf %s "$1" | od -An -tx1 | tr -d ' \n'; }
constant() { sed -n "s/.*const string $1 = \"\(.*\)\";/\1/p" src/Common/crypto/Crypto.cs; }
KEY=$(hex "$(constant KEY)")
IV=$(hex "$(constant IV)")
encrypt() { printf %s "$1" | openssl enc -aes-256-cbc -K "$KEY" -iv "$IV" -base64 -A; }

# HKCU\SOFTWARE\Login_UI, as Mono keeps it.
REG=~/.mono/registry/CurrentUser/software/login_ui
mkdir -p "$REG"
cat > "$REG/values.xml" <<XML
<values>
<value name="Url" type="string">http://localhost/login</value>
<value name="Language" type="string">${LANGUAGE_CODE:-en}</value>
<value name="LogLevel" type="int">0</value>
<value name="TelemetryUrl" type="string">$TELEMETRY</value>
<value name="WriteStats" type="int">${WRITE_STATS:-0}</value>
<value name="DisplayMode" type="int">${DISPLAY_MODE:-0}</value>
<value name="PipeName" type="string">$(encrypt "$PIPE")</value>
<value name="DeviceName" type="string">$(encrypt "$DEVICE_NAME")</value>
<value name="DeviceId" type="string">$(encrypt "$DEVICE_ID")</value>
<value name="ExitPassword" type="string">$(encrypt "$EXIT_PASSWORD")</value>
</values>
XML

mono stubs/HelperService/bin/Debug/net48/HelperService.exe "$PIPE" "$DEVICE_NAME" "$DEVICE_ID" "$TELEMETRY" <&0 &
helper=$!
trap 'kill $helper 2>/dev/null' EXIT
sleep 1
echo "log: ~/.config/Login_UI/logs/Login_UI.log; exit password: $EXIT_PASSWORD"
if [ -z "$DISPLAY" ]; then run="xvfb-run -a -s -noreset"; fi
$run mono bin/Debug/net48/Login_UI.exe "$@" </dev/null
