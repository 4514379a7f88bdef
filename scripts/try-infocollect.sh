#!/usr/bin/env bash
# Tries InfoCollect as a user would: builds it, starts a local sshd (scripts/local-sshd.sh) with the
# account infotry, gives it a folder of logs, points the program at that account through a -dpath
# section of Config/InfoCollect.ini, runs the program from its Main and lists the zip it leaves.
set -u
root=$(cd "$(dirname "$0")/.." && pwd)
run="$root/.tryrun"
out="$root/InfoCollect/bin/Debug/net48"
export MONO_IOMAP=all
dotnet build "$root/InfoCollect/InfoCollect.csproj" -nologo -v q || exit 1
bash "$root/scripts/local-sshd.sh" start "$run/sshd" 2222 infotry 'Try-4-Info' || exit 1
trap 'bash "$root/scripts/local-sshd.sh" stop "$run/sshd"' EXIT

mkdir -p /home/infotry/logs/sub
echo "first log" > /home/infotry/logs/a.log
echo "second log" > /home/infotry/logs/b.log
echo "nested log" > /home/infotry/logs/sub/c.log
chown -R infotry /home/infotry/logs
grep -q '^\[LocalSshd\]' "$out/Config/InfoCollect.ini" ||
  printf '\n[LocalSshd]\nAccount=infotry\nPassword=Try-4-Info\nPort=2222\n' >> "$out/Config/InfoCollect.ini"

rm -rf "$run/work"; mkdir -p "$run/work"; cd "$run/work"
echo "/home/infotry/logs/" > PATH_LIST
mono "$out/InfoCollect.exe" -logpath "$run/work/out" -s 127.0.0.1 -f TRY -dpath LocalSshd
code=$?
echo "InfoCollect exit code: $code"
for zip in "$run"/work/out/*/*.zip; do [ -f "$zip" ] && echo "$zip" && unzip -l "$zip"; done
exit $code
