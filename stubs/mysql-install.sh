#!/bin/bash
# Stands in for a MySQL installation on the web server: lays out DIR as one (bin/mysql, data/ and
# a client config my.cnf), starts Debian's MariaDB server on a socket in DIR with no TCP, makes
# the back end's user minonex and writes the registry values that MySQLBackendLib reads.
# Usage: MONO_REGISTRY_PATH=REG stubs/mysql-install.sh DIR; clients then need MYSQL_HOME=DIR.
# Stop the server with: kill $(cat DIR/mysqld.pid)
set -e
: "${MONO_REGISTRY_PATH:?names the folder of Mono registry}"
dir=$(realpath -m "$1")
password=$(od -An -N12 -tx1 /dev/urandom | tr -d ' \n')
user=$(id -un)
mkdir -p "$dir/bin"
ln -sf "$(command -v mariadb)" "$dir/bin/mysql"
printf '[client]\nsocket=%s/mysqld.sock\n' "$dir" > "$dir/my.cnf"
mariadb-install-db --no-defaults --user="$user" --auth-root-socket-user="$user" --datadir="$dir/data" > "$dir/install.log"
mariadbd --no-defaults --user="$user" --datadir="$dir/data" --socket="$dir/mysqld.sock" --skip-networking \
	--pid-file="$dir/mysqld.pid" --log-error="$dir/mysqld.err" < /dev/null > /dev/null 2>&1 &
for i in $(seq 100); do [ -S "$dir/mysqld.sock" ] && break; sleep 0.2; done
mariadb --no-defaults --socket="$dir/mysqld.sock" -u"$user" \
	-e "CREATE USER minonex@localhost IDENTIFIED BY '$password'; GRANT ALL ON *.* TO minonex@localhost WITH GRANT OPTION"

# Mono keeps HKEY_LOCAL_MACHINE as one folder a key, in lower case, under MONO_REGISTRY_PATH.
key() {
	folder=$MONO_REGISTRY_PATH/LocalMachine/software/minonex/webppliance$1
	mkdir -p "$folder"
	{ echo '<values>'; printf '<value name="%s" type="string">%s</value>\n' "${@:2}"; echo '</values>'; } > "$folder/values.xml"
}
key "" ServerFQDN "$(hostname -f 2>/dev/null || hostname)"
key /servicecomponents/mysql/backend MysqlPath "$dir/" MysqlMinonexPassword "$password"
