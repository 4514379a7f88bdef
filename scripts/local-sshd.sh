#!/usr/bin/env bash
# Starts or stops an sshd from Debian's openssh-server on 127.0.0.1, with its own config and a
# password account, for trying InfoCollect and for the tests. Needs root (it makes the account).
#   scripts/local-sshd.sh start DIR PORT USER PASSWORD
#   scripts/local-sshd.sh stop DIR
set -e
dir=$2
case "$1" in
start)
  port=$3 user=$4 password=$5
  mkdir -p "$dir" /run/sshd
  id "$user" >/dev/null 2>&1 || useradd -m -s /bin/bash "$user"
  echo "$user:$password" | chpasswd
  [ -f "$dir/host_key" ] || ssh-keygen -q -t ed25519 -N '' -f "$dir/host_key"
  cat > "$dir/sshd_config" <<CONFIG
ListenAddress 127.0.0.1
Port $port
HostKey $dir/host_key
PidFile $dir/sshd.pid
PasswordAuthentication yes
KbdInteractiveAuthentication no
UsePAM yes
AllowUsers $user
Subsystem sftp internal-sftp
CONFIG
  /usr/sbin/sshd -f "$dir/sshd_config" -E "$dir/sshd.log"
  for i in $(seq 50); do (echo > "/dev/tcp/127.0.0.1/$port") 2>/dev/null && exit 0; sleep 0.1; done
  echo "sshd did not start; see $dir/sshd.log" >&2; exit 1 ;;
stop)
  if [ -f "$dir/sshd.pid" ]; then kill "$(cat "$dir/sshd.pid")" 2>/dev/null || true; rm -f "$dir/sshd.pid"; fi ;;
*)
  echo "usage: $0 start DIR PORT USER PASSWORD | stop DIR" >&2; exit 2 ;;
esac
