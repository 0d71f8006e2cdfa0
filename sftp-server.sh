#!/usr/bin/env bash
# Installs and starts the local SFTP server that the tests and the example use: OpenSSH's sshd on
# 127.0.0.1:2222, from its own config and host key, account sftpuser / sftppass. Does nothing while it is up.
set -e
dir=/tmp/sharpssh-sftp
if [ ! -x /usr/sbin/sshd ] || ! command -v mono >/dev/null; then
	apt-get update
	DEBIAN_FRONTEND=noninteractive apt-get install -y openssh-server mono-devel
fi
if ! id sftpuser >/dev/null 2>&1; then
	useradd -m -d /home/sftpuser -s /bin/sh sftpuser
	echo sftpuser:sftppass | chpasswd
fi
up() { (exec 3<>/dev/tcp/127.0.0.1/2222) 2>/dev/null; }
if up; then
	exit 0
fi
mkdir -p $dir /run/sshd
[ -f $dir/host_key ] || ssh-keygen -q -t ed25519 -N '' -f $dir/host_key
cat > $dir/sshd_config <<CONF
ListenAddress 127.0.0.1:2222
HostKey $dir/host_key
PidFile $dir/sshd.pid
PasswordAuthentication yes
Subsystem sftp internal-sftp
CONF
/usr/sbin/sshd -f $dir/sshd_config -E $dir/sshd.log
for i in $(seq 50); do
	up && exit 0
	sleep 0.1
done
echo "sshd is not answering on 127.0.0.1:2222" >&2; cat $dir/sshd.log >&2
exit 1
