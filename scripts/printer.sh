#!/usr/bin/env bash
# Sets up the printer host: a CUPS PDF printer named PDF as the default queue. Printed pages land as PDF files
# in ~/PDF of the user who printed (root: /root/PDF, see /etc/cups/cups-pdf.conf).
set -eu
pgrep -x cupsd >/dev/null || { cupsd; sleep 1; }
if ! lpstat -p PDF >/dev/null 2>&1; then
    lpadmin -p PDF -E -v cups-pdf:/ -m lsb/usr/cups-pdf/CUPS-PDF_opt.ppd
fi
lpadmin -d PDF
