#!/usr/bin/env bash
# Builds FaxServiceTester and starts it on the stand-in fax install (stubs/fax), with the
# stand-in upload server (stubs/UploadServer) on port $UPLOAD_PORT (default 8765) storing the
# reports in $REPORTS (default /tmp/faxservice-reports).
set -e
here=$(cd "$(dirname "$0")" && pwd)
dotnet build "$here/UploadServer" -nologo -v q
dotnet build "$here/../src" -nologo -v q
bash "$here/fax/register.sh"
mono "$here/UploadServer/bin/Debug/net48/UploadServer.exe" "${UPLOAD_PORT:-8765}" "${REPORTS:-/tmp/faxservice-reports}" &
server=$!
trap 'kill $server' EXIT
export APPDATA="$here/fax/appdata" MONO_IOMAP=all
mono "$here/../src/bin/Debug/net48/FaxServiceTester.exe"
