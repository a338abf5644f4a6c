#!/usr/bin/env bash
# Builds FaxServiceTester and starts it on the stand-in fax install (stubs/fax).
set -e
here=$(cd "$(dirname "$0")" && pwd)
dotnet build "$here/../src" -nologo -v q
bash "$here/fax/register.sh"
export APPDATA="$here/fax/appdata" MONO_IOMAP=all
exec mono "$here/../src/bin/Debug/net48/FaxServiceTester.exe"
