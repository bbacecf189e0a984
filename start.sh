#!/bin/bash
# Starts the test station: the sample configuration goes to ~/Pruef_config_iolink/ when absent,
# the camera runtime stand-in is started, and the program runs from the home folder (the sample
# configuration's folders are relative to it). Without a display it runs under xvfb-run.
set -e
repo="$(cd "$(dirname "$0")" && pwd)"
[ -d ~/Pruef_config_iolink ] || cp -r "$repo/Pruef_config_iolink" ~/
mkdir -p ~/Pruef_config_iolink/Ergebnisse
"$repo/stubs/eyevision_runtime.sh"
cd ~
export MONO_IOMAP=all LANG=de_DE.UTF-8
if [ -z "$DISPLAY" ]; then
    exec xvfb-run -a -s "-screen 0 1400x900x24" mono "$repo/src/bin/Debug/net48/Pruefsystem.exe"
fi
exec mono "$repo/src/bin/Debug/net48/Pruefsystem.exe"
