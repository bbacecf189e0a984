#!/bin/bash
# STAND-IN: not the camera's EyeVision runtime (a host program that is not rebuilt). Before it
# connects to the camera, the program only looks for a running process whose executable is named
# "Runtime"; this starts a copy of sleep under that name, unless one runs already.
pgrep -x Runtime >/dev/null && exit 0
ziel="${TMPDIR:-/tmp}/eyevision/Runtime"
mkdir -p "$(dirname "$ziel")"
cp "$(command -v sleep)" "$ziel"
nohup "$ziel" infinity >/dev/null 2>&1 &
