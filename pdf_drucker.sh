#!/bin/bash
# Stands in for the station's report printer: Debian's CUPS with the PDF printer of
# printer-driver-cups-pdf as default destination (reports land in ~/PDF). Starts cupsd when it
# is not running and prints "cups" if it did.
set -e
gestartet=""
if ! pgrep -x cupsd >/dev/null; then
    cupsd
    for i in $(seq 20); do lpstat -p >/dev/null 2>&1 && break; sleep 0.5; done
    gestartet=cups
fi
lpstat -p PDF >/dev/null 2>&1 || lpadmin -p PDF -v cups-pdf:/ -E -m lsb/usr/cups-pdf/CUPS-PDF_opt.ppd 2>/dev/null
lpadmin -d PDF
echo "$gestartet"
