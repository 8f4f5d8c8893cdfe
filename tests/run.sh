#!/usr/bin/env bash
# Builds SPIEFolder, then runs it as the README starts it, one test a job, against a fresh stand-in store.
cd "$(dirname "$0")/.." || exit 2
repo=$PWD
dotnet build src/SPIEFolder -nologo -v q || exit 1
work=$(mktemp -d)
trap 'chattr -i "$work/in/r.txt" 2> /dev/null; rm -rf "$work"' EXIT
cd "$work" || exit 2
export SHAREPOINT_ROOT="$work/sharepoint"
site=http://localhost/sites/dev
lib="$SHAREPOINT_ROOT/localhost/sites/dev/Shared Documents"
mkdir -p "$lib"

make_tree() { mkdir -p "$1/sub" && echo one > "$1/a.txt" && printf 'x\0y' > "$1/b" && echo three > "$1/sub/c.txt"; }

spiefolder() { dotnet run --no-build --project "$repo/src/SPIEFolder" -- "$@"; }

syntax_help() {
    spiefolder | grep -qF 'SYNTAX: SPIEFolder.exe <WebURL> <ListName> <Directory> [<import|export>]'
}

import_tree_and_again() {
    make_tree in
    # a file the user may only read; root ignores the mode, so it is made immutable too
    echo four > in/r.txt && chmod 444 in/r.txt && { [ "$(id -u)" != 0 ] || chattr +i in/r.txt; }
    spiefolder $site "Shared Documents" in Import > /dev/null && diff -r in "$lib" || return 1
    local out
    out=$(spiefolder $site "Shared Documents" in Import)
    [ "$(grep -c 'already exists' <<< "$out")" = 4 ] && grep -q 'c.txt already exists in /sites/dev/Shared Documents/sub' <<< "$out"
}

unknown_list_and_site() {
    local before out
    before=$(find "$SHAREPOINT_ROOT")
    out=$(spiefolder $site Nope out) && grep -q 'Nope' <<< "$out" || return 1
    out=$(spiefolder http://localhost/sites/nope "Shared Documents" out) && grep -q 'http://localhost/sites/nope' <<< "$out" || return 1
    [ ! -e out ] && [ "$(find "$SHAREPOINT_ROOT")" = "$before" ]
}

export_tree() {
    local docs="$SHAREPOINT_ROOT/localhost/sites/dev/Docs"
    make_tree "$docs"
    spiefolder $site Docs exported > /dev/null && diff -r "$docs" exported/Docs
}

passed=0 failed=0
for test in syntax_help import_tree_and_again export_tree unknown_list_and_site; do
    if $test; then passed=$((passed + 1)); echo "ok: $test"; else failed=$((failed + 1)); echo "FAILED: $test"; fi
done
echo "$passed passed, $failed failed"
[ "$failed" = 0 ]
