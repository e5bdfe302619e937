#!/usr/bin/env bash
# Hosts for the Files sources (Galsarix.Ics.Client.Files): FTP (vsftpd), SFTP (openssh-server) and POP3
# (dovecot-pop3d, ssl = no), from Debian's packages, each with its own config and port, on 127.0.0.1 only.
# Test user: icsfiles / icsfiles. Folders: ~/ftp (FTP), ~/sftp (SFTP), ~/Maildir (POP3).
# Ports: FTP 2121 (passive 30100-30120), SFTP 2222, POP3 1110. Run as root; idempotent; needs no stdin.
set -euo pipefail
export DEBIAN_FRONTEND=noninteractive
CONF=/etc/galsarix-ics
USER_NAME=icsfiles
USER_HOME=/home/$USER_NAME
LOG=/var/log/galsarix-ics-hosts.log

listening() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }

missing=()
for p in vsftpd openssh-server dovecot-pop3d; do
  dpkg-query -W -f='${Status}' "$p" 2>/dev/null | grep -q 'ok installed' || missing+=("$p")
done
if [ ${#missing[@]} -gt 0 ]; then
  apt-get update -qq
  apt-get install -y -qq --no-install-recommends "${missing[@]}" </dev/null >/dev/null
fi

# The test user, its password and its folders.
id "$USER_NAME" >/dev/null 2>&1 || useradd -m -s /bin/bash "$USER_NAME"
echo "$USER_NAME:$USER_NAME" | chpasswd
install -d -o "$USER_NAME" -g "$USER_NAME" -m 0777 "$USER_HOME/ftp" "$USER_HOME/sftp"
install -d -o "$USER_NAME" -g "$USER_NAME" -m 0700 "$USER_HOME/Maildir"
install -d -o "$USER_NAME" -g "$USER_NAME" -m 0777 "$USER_HOME/Maildir/new" "$USER_HOME/Maildir/cur" "$USER_HOME/Maildir/tmp"
install -d -m 0755 "$CONF"

# FTP
install -d -m 0755 /var/run/vsftpd/empty
cat >"$CONF/vsftpd.conf" <<EOF
listen=YES
listen_ipv6=NO
listen_address=127.0.0.1
listen_port=2121
background=YES
anonymous_enable=NO
local_enable=YES
write_enable=YES
local_umask=022
pasv_enable=YES
pasv_address=127.0.0.1
pasv_min_port=30100
pasv_max_port=30120
secure_chroot_dir=/var/run/vsftpd/empty
pam_service_name=vsftpd
ssl_enable=NO
seccomp_sandbox=NO
EOF
listening 2121 || /usr/sbin/vsftpd "$CONF/vsftpd.conf" </dev/null >>"$LOG" 2>&1

# SFTP
install -d -m 0755 /run/sshd
ssh-keygen -A >/dev/null
cat >"$CONF/sshd_config" <<EOF
Port 2222
ListenAddress 127.0.0.1
HostKey /etc/ssh/ssh_host_rsa_key
HostKey /etc/ssh/ssh_host_ecdsa_key
HostKey /etc/ssh/ssh_host_ed25519_key
PidFile /run/sshd-galsarix-ics.pid
PasswordAuthentication yes
KbdInteractiveAuthentication no
PermitRootLogin no
UsePAM yes
Subsystem sftp internal-sftp
EOF
listening 2222 || /usr/sbin/sshd -f "$CONF/sshd_config" -E "$LOG" </dev/null >>"$LOG" 2>&1

# POP3
cat >"$CONF/dovecot.conf" <<EOF
protocols = pop3
listen = 127.0.0.1
base_dir = /run/dovecot-galsarix-ics
ssl = no
disable_plaintext_auth = no
auth_mechanisms = plain login
mail_location = maildir:~/Maildir
log_path = /var/log/galsarix-ics-hosts.log
pop3_uidl_format = %08Xu%08Xv
passdb {
  driver = pam
}
userdb {
  driver = passwd
}
service pop3-login {
  inet_listener pop3 {
    port = 1110
  }
}
service imap-login {
  inet_listener imap {
    port = 0
  }
}
EOF
listening 1110 || /usr/sbin/dovecot -c "$CONF/dovecot.conf" </dev/null >>"$LOG" 2>&1

for port in 2121 2222 1110; do
  for _ in $(seq 50); do listening "$port" && break; sleep 0.1; done
  listening "$port" || { echo "hosts-files: nothing listens on 127.0.0.1:$port" >&2; tail -n 20 "$LOG" >&2; exit 1; }
done
echo "hosts-files: FTP 2121, SFTP 2222, POP3 1110 on 127.0.0.1 (user $USER_NAME)"
