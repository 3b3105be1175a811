#!/usr/bin/env bash
# Builds the scheduler and runs its tests on a clean checkout: installs what is missing, starts MariaDB
# with the schema and Xvfb; the tests start the cache stand-in and the SMTP server themselves.
set -euo pipefail
source "$(dirname "$0")/setup.sh"
dotnet test tests/NetNetAdminScheduler.Tests.csproj
