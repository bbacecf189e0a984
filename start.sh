#!/bin/bash
# Starts the test station: the sample configuration goes to ~/Pruef_config_iolink/ when absent,
# the camera runtime stand-in is started, and the program runs from the home folder (the sample
# configuration's folders are relative to it). Without a display it runs under xvfb-run.
set -e
repo="$(cd "$(dirname "$0")" && pwd)"
if [ ! -d ~/Pruef_config_iolink ]; then
    cp -r "$repo/Pruef_config_iolink" ~/
    # Mono finds files through relative paths only without backslashes; the output paths the
    # program joins with "\" become absolute.
    sed -i "s#Pruef_config_iolink/#$HOME/Pruef_config_iolink/#g" ~/Pruef_config_iolink/ausgabe.shsw
fi
mkdir -p ~/Pruef_config_iolink/Ergebnisse ~/Pruef_config_iolink/Fehler
"$repo/stubs/eyevision_runtime.sh"
# A bench file named relative to where the script was called from stays found after the cd.
[ -z "$PRUEF_BENCH" ] || export PRUEF_BENCH="$(realpath "$PRUEF_BENCH")"
cd ~
export MONO_IOMAP=all LANG=de_DE.UTF-8
if [ -z "$DISPLAY" ]; then
    exec xvfb-run -a -s "-screen 0 1400x900x24" mono "$repo/src/bin/Debug/net48/Pruefsystem.exe"
fi
exec mono "$repo/src/bin/Debug/net48/Pruefsystem.exe"
