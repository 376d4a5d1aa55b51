#!/usr/bin/env bash
# Builds the stand-ins for the adapter's native libraries into stubs/native/bin with gcc:
# the kernel32 shim (copied beside VocomDevices.dll by its project) and the config and locate
# libraries, whose paths go into the registry values "Config Dll" / "Locate Dll".
set -euo pipefail
cd "$(dirname "$0")"
mkdir -p bin
flags="-shared -fPIC -O2 -Wall -Wextra -Wno-format-truncation -std=gnu11"
gcc $flags -o bin/libkernel32.so kernel32.c -ldl
gcc $flags -fvisibility=hidden -o bin/libadapterconfig.so config.c adapter.c -lpthread -lcrypto -lz
gcc $flags -fvisibility=hidden -o bin/libadapterlocate.so locate.c adapter.c
# the sample list, unless the one in bin was already edited
[ -f bin/devices.txt ] || cp devices.txt bin/devices.txt
