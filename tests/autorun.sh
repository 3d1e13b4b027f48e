#!/usr/bin/env bash
# Runs the real Autorun.exe under Mono against a device laid out in a temporary folder.
set -e
cd "$(dirname "$0")/.."
dotnet build -nologo -v q src/SmartsAutorun/Source/SmartsAutorun >/dev/null
gcc -shared -fPIC -o stubs/libcoredll.so stubs/coredll.c
set +e
tmp=$(mktemp -d); trap 'rm -rf "$tmp"' EXIT
passed=0; failed=0

# device <autorun value>: a fresh device and install folder, the shortcut a script that leaves a mark
device() {
    rm -rf "$tmp"/*; app=$tmp/app; dev=$tmp/dev; lnk="Mobile SMARTS.lnk"
    mkdir -p "$app/MobileSMARTS" "$dev/Windows/Start Menu/Programs" "$dev/Windows/StartUp" "$dev/Windows/Desktop"
    cp src/SmartsAutorun/Source/SmartsAutorun/bin/Debug/net48/Autorun.exe "$app/"
    printf '#!/bin/sh\ntouch "%s/started"\n' "$dev" > "$app/MobileSMARTS/$lnk"
    chmod +x "$app/MobileSMARTS/$lnk"
    printf '<configuration><appSettings><add key="autorun" value="%s"/></appSettings></configuration>\n' "$1" > "$app/MobileSMARTS/MobileSMARTS.exe.config"
}
run() { MONO_IOMAP=all DEVICE_ROOT="$dev" LD_LIBRARY_PATH="$PWD/stubs" mono "$app/Autorun.exe"; }
started() { for i in 1 2 3 4 5 6 7 8 9 10; do [ -e "$dev/started" ] && return 0; sleep 0.5; done; return 1; }
check() { if eval "$2"; then echo "ok   $1"; passed=$((passed+1)); else echo "FAIL $1"; failed=$((failed+1)); fi; }

device false; run
check "shortcut copied to Programs and Desktop" \
    'cmp -s "$app/MobileSMARTS/$lnk" "$dev/Windows/Start Menu/Programs/$lnk" && cmp -s "$app/MobileSMARTS/$lnk" "$dev/Windows/Desktop/$lnk"'

device true; run
check "autorun true: shortcut put in StartUp and started" \
    'cmp -s "$app/MobileSMARTS/$lnk" "$dev/Windows/StartUp/$lnk" && started'

device false; touch "$dev/Windows/StartUp/$lnk" "$dev/Windows/StartUp/Other.lnk"; run
check "autorun false: shortcut removed from StartUp, others stay" \
    '[ ! -e "$dev/Windows/StartUp/$lnk" ] && [ -e "$dev/Windows/StartUp/Other.lnk" ]'

device true; rm "$app/MobileSMARTS/$lnk"; run
check "no installed shortcut: nothing copied" \
    '[ -z "$(find "$dev" -type f)" ]'

device yes; touch "$dev/Windows/StartUp/$lnk"; run
check "autorun not a boolean: counts as false" \
    '[ ! -e "$dev/Windows/StartUp/$lnk" ] && ! started'

echo "$passed passed, $failed failed"
[ "$failed" -eq 0 ]
