#!/usr/bin/env bash
# Stand-in fax install: writes into Mono's registry the values that Form1 reads of the fax
# product (HKCU Software\Galvira Software\Fax, InstallDir pointing at stubs/fax/install) and
# the Skype policy DWORDs (HKLM SOFTWARE\Policies\Skype\Phone). Mono keeps its keys as
# folders, named in lower case, with a values.xml each. ApiURL and DevApiURL point the
# report's upload at the stand-in upload server on port $UPLOAD_PORT (default 8765).
set -e
install=$(cd "$(dirname "$0")/install" && pwd)
server="http://127.0.0.1:${UPLOAD_PORT:-8765}"

key="$HOME/.mono/registry/CurrentUser/software/galvira software/fax"
mkdir -p "$key"
cat > "$key/values.xml" <<XML
<values>
<value name="InstallDir" type="string">$install</value>
<value name="InstalledVersion" type="string">1.0.0</value>
<value name="ToolGUID" type="string">{6A1F3E2B-0C4D-4B8E-9F17-2D5A7C9E4B10}</value>
<value name="DownloadedUpdate" type="string">0</value>
<value name="ExtraID" type="string">standin</value>
<value name="FileToUpload" type="string"></value>
<value name="LastDRM" type="string">2026-12-01</value>
<value name="Log" type="string">1</value>
<value name="PortalURL" type="string">http://localhost/</value>
<value name="ApiURL" type="string">$server</value>
<value name="DevApiURL" type="string">$server</value>
</values>
XML

key="/etc/mono/registry/LocalMachine/software/policies/skype/phone"
mkdir -p "$key"
cat > "$key/values.xml" <<XML
<values>
<value name="DisableApi" type="int">0</value>
<value name="DisableFileTransfer" type="int">0</value>
</values>
XML
