#!/bin/sh
# Stand-in for the receipt printer: starts CUPS when it is not running and adds a cups-pdf queue
# named Ticket, whose jobs become PDFs in ~/PDF. Running it twice does no harm.
set -e
if ! lpstat -r 2>/dev/null | grep -q "scheduler is running"; then
    cupsd
    while ! lpstat -r 2>/dev/null | grep -q "scheduler is running"; do sleep 1; done
fi
lpadmin -p Ticket -E -v cups-pdf:/ -P /usr/share/ppd/cups-pdf/CUPS-PDF_noopt.ppd
