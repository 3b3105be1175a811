#!/usr/bin/env bash
# Starts NetNetAdmin Scheduler: MariaDB with the schema, the cache stand-in (stubs/cache-service.js),
# an SMTP server (Debian's aiosmtpd, mails kept in /tmp/netnetadmin-mail) and the window (under Xvfb without a display).
set -euo pipefail
source "$(dirname "$0")/setup.sh"
dotnet build src/NetNetAdminScheduler.csproj
(echo > /dev/tcp/127.0.0.1/8090) 2>/dev/null || (node stubs/cache-service.js >/dev/null 2>&1 &)
(echo > /dev/tcp/127.0.0.1/2525) 2>/dev/null || (/usr/bin/python3 -m aiosmtpd -n -l localhost:2525 -c aiosmtpd.handlers.Mailbox /tmp/netnetadmin-mail >/dev/null 2>&1 &)
cd src/bin/Debug/net48
exec mono NetNetAdminScheduler.exe
