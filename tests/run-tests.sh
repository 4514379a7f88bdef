#!/usr/bin/env bash
# The one test command (README): builds everything, starts the local servers the tests use
# (sshd, pyftpdlib, aiosmtpd, all on 127.0.0.1, each from Debian's packages), runs every test and
# stops the servers it started, by their ids. Needs root for the sshd test account.
set -u
root=$(cd "$(dirname "$0")/.." && pwd)
run="$root/.testrun"
rm -rf "$run"; mkdir -p "$run/ftp" "$run/mail/tmp" "$run/mail/new" "$run/mail/cur"
export MONO_IOMAP=all
export PATH="$root/stubs/bin:$PATH"
export TEST_RUN_DIR="$run"
export TEST_SSH_PORT=2223 TEST_SSH_USER=infotest TEST_SSH_PASSWORD='Info-Test-7'
export TEST_FTP_HOST=127.0.0.1:2121 TEST_FTP_USER=ftptest TEST_FTP_PASSWORD='Ftp-Test-7'
export TEST_SMTP_MAILBOX="$run/mail"

stop() {
  bash "$root/scripts/local-sshd.sh" stop "$run/sshd"
  for pidfile in "$run"/*.pid; do [ -f "$pidfile" ] && kill "$(cat "$pidfile")" 2>/dev/null; done
}
trap stop EXIT

bash "$root/scripts/local-sshd.sh" start "$run/sshd" "$TEST_SSH_PORT" "$TEST_SSH_USER" "$TEST_SSH_PASSWORD" || exit 1
# The remote folders sit in the test account's home, which it reaches whatever folder holds the checkout.
export TEST_REMOTE_DIR="$(getent passwd "$TEST_SSH_USER" | cut -d: -f6)/remote"
rm -rf "$TEST_REMOTE_DIR"
/usr/bin/python3 "$root/tests/ftpd.py" 2121 "$run/ftp" "$TEST_FTP_USER" "$TEST_FTP_PASSWORD" > "$run/ftp.log" 2>&1 &
echo $! > "$run/ftp.pid"
/usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:2525 -c aiosmtpd.handlers.Mailbox "$run/mail" > "$run/smtp.log" 2>&1 &
echo $! > "$run/smtp.pid"
for port in 2121 2525; do
  for i in $(seq 100); do (echo > "/dev/tcp/127.0.0.1/$port") 2>/dev/null && break; sleep 0.1; done
done

dotnet test "$root/InfoCollect.sln" "$@" < /dev/null
