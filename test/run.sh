#!/usr/bin/env bash
# Builds the receiver, runs it as a process in a temporary folder and sends it uploads on 127.0.0.1:4299.
set -u
cd "$(dirname "$0")/.."
tmp=$(mktemp -d) pid=
trap 'kill $pid 2>/dev/null; rm -rf "$tmp"' EXIT
dotnet build src -o "$tmp/app" -nologo -v q >/dev/null || { echo "build failed"; exit 1; }
f=$tmp/'c:\datareceived.bin' pass=0 fail=0
check() { if [ $? = 0 ]; then pass=$((pass + 1)); else fail=$((fail + 1)); echo "FAIL: $1"; fi; }
# run FILE: starts the program, sends FILE from the connection it accepts, closes it and waits for the exit
run() {
  (cd "$tmp" && exec timeout 30 dotnet app/WiiLoadClient.dll >out 2>&1) & pid=$!
  for _ in $(seq 100); do exec 3<>/dev/tcp/127.0.0.1/4299 && break; sleep 0.1; done 2>/dev/null
  cat "$1" >&3; exec 3>&-
  wait $pid; code=$?
}
head -c 3000 /dev/urandom >"$tmp/a"; head -c 1500 /dev/urandom >"$tmp/b"
run "$tmp/a"
[ $code = 0 ]; check "first run exits 0"
grep -q '^Connected with 127\.0\.0\.1 at port [0-9]' "$tmp/out"; check "connect line"
grep -qx 'Read up to 3000' "$tmp/out"; check "progress reaches 3000"
grep -qx 'Disconnected from 127\.0\.0\.1' "$tmp/out"; check "disconnect line"
cmp -s "$tmp/a" "$f"; check "first payload lands byte for byte"
run "$tmp/b"
cat "$tmp/a" "$tmp/b" | cmp -s - "$f"; check "second payload is appended"
run /dev/null
[ $code = 0 ]; check "empty client exits 0"
cat "$tmp/a" "$tmp/b" | cmp -s - "$f"; check "empty client leaves the file as it was"
echo "$pass passed, $fail failed"
[ $fail = 0 ]
