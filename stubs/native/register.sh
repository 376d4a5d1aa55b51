#!/usr/bin/env bash
# Registers the stand-in config and locate libraries (stubs/native/bin, built by build.sh) in
# Mono's registry, as the adapter's installation would: HKLM\SOFTWARE\TALRIRIX I+ME GmbH\VOCOM II,
# values "Config Dll" and "Locate Dll". Mono keeps HKLM under $MONO_REGISTRY_PATH; other values
# of the key are kept.
set -euo pipefail
: "${MONO_REGISTRY_PATH:?set MONO_REGISTRY_PATH to the registry folder of Mono}"
bin="$(cd "$(dirname "$0")" && pwd)/bin"
key="$MONO_REGISTRY_PATH/LocalMachine/software/talririx i+me gmbh/vocom ii"
mkdir -p "$key"
touch "$key/values.xml"
{
    echo '<values>'
    awk '/<value name="(Config|Locate) Dll"/ { skip = 1 }
         !skip && !/<\/?values>/ { print }
         /<\/value>/ { skip = 0 }' "$key/values.xml"
    echo "<value name=\"Config Dll\" type=\"string\">$bin/libadapterconfig.so</value>"
    echo "<value name=\"Locate Dll\" type=\"string\">$bin/libadapterlocate.so</value>"
    echo '</values>'
} > "$key/values.tmp"
mv "$key/values.tmp" "$key/values.xml"
