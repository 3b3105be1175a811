# Sourced by test.sh and start.sh: installs what the scheduler needs from Debian's packages,
# starts MariaDB (in place of SQL Server) and loads the WebAdmin and ODIN schema, and starts Xvfb
# when there is no display.
cd "$(dirname "${BASH_SOURCE[0]}")/.."
packages="mono-devel libmono-system-windows-forms4.0-cil libgdiplus xvfb mariadb-server mariadb-client python3-aiosmtpd nodejs"
missing=$(for p in $packages; do dpkg -s "$p" >/dev/null 2>&1 || echo "$p"; done)
if [ -n "$missing" ]; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y $missing
fi

if ! mariadb-admin ping --silent 2>/dev/null; then
  mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
  (mysqld_safe >/dev/null 2>&1 &)
  for i in $(seq 1 60); do mariadb-admin ping --silent 2>/dev/null && break; sleep 1; done
fi
mariadb < src/Database/WebAdmin.sql
mariadb < src/Database/ODIN.sql

if [ -z "${DISPLAY:-}" ]; then
  export DISPLAY=:99
  pgrep -x Xvfb >/dev/null || (rm -f /tmp/.X99-lock; Xvfb :99 -screen 0 1024x768x24 >/dev/null 2>&1 &)
  sleep 1
fi
