#!/usr/bin/env bash
# Starts the example site as users meet it: installs what is missing, builds, then starts the mail
# server (127.0.0.1:25), the content database stand-in (127.0.0.1:14330) and the web server on
# http://127.0.0.1:8080/. Everything it writes goes to run/ at the top of the checkout.
#   bash example/start.sh        start
#   bash example/start.sh stop   stop
set -e
here=$(cd "$(dirname "$0")" && pwd)
top=$(dirname "$here")
run="$top/run"

stop() {
	for pid in "$run"/*.pid; do
		[ -f "$pid" ] && kill "$(cat "$pid")" 2>/dev/null || true
		rm -f "$pid"
	done
}
if [ "${1:-}" = stop ]; then
	stop
	echo "stopped"
	exit 0
fi

need=""
command -v mono >/dev/null || need="$need mono-complete"
command -v nginx >/dev/null || [ -x /usr/sbin/nginx ] || need="$need nginx-light"
command -v fastcgi-mono-server4 >/dev/null || need="$need mono-fastcgi-server4"
/usr/bin/python3 -c "import aiosmtpd" 2>/dev/null || need="$need python3-aiosmtpd"
if [ -n "$need" ]; then
	apt-get update
	DEBIAN_FRONTEND=noninteractive apt-get install -y $need
fi

stop
dotnet build "$top/tests/Tests.csproj"
mkdir -p "$here/bin" "$run/mail/new" "$run/mail/cur" "$run/mail/tmp" "$run/eventlog" "$run/nginx"
cp "$top"/PREPWebPartLibrary20/bin/Debug/net48/*.dll "$here/bin/"

cd "$run"
nohup /usr/bin/python3 -c "import sys, aiosmtpd.smtp, aiosmtpd.main; aiosmtpd.smtp.SMTP.line_length_limit = 1 << 20; sys.argv[0] = 'aiosmtpd'; aiosmtpd.main.main()" -n -l 127.0.0.1:25 -c aiosmtpd.handlers.Mailbox "$run/mail" > smtp.log 2>&1 &
echo $! > smtp.pid
nohup mono "$top/stubs/ContentDb/bin/Debug/net48/ContentDb.exe" "$here/App_Data/site.xml" 14330 > contentdb.log 2>&1 &
echo $! > contentdb.pid
MONO_EVENTLOG_TYPE="local:$run/eventlog" nohup fastcgi-mono-server4 /applications=/:"$here" /socket=tcp:127.0.0.1:9000 > fastcgi.log 2>&1 &
echo $! > fastcgi.pid
cat > nginx.conf <<CONF
daemon off;
pid $run/nginx/nginx.pid;
error_log $run/nginx/error.log;
events {}
http {
	access_log $run/nginx/access.log;
	client_body_temp_path $run/nginx/body;
	fastcgi_temp_path $run/nginx/fastcgi;
	proxy_temp_path $run/nginx/proxy;
	uwsgi_temp_path $run/nginx/uwsgi;
	scgi_temp_path $run/nginx/scgi;
	client_max_body_size 20m;
	server {
		listen 127.0.0.1:8080;
		root $here;
		location / {
			include /etc/nginx/fastcgi_params;
			fastcgi_param PATH_INFO "";
			fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
			fastcgi_pass 127.0.0.1:9000;
		}
	}
}
CONF
nohup /usr/sbin/nginx -c "$run/nginx.conf" -p "$run/nginx" > nginx.log 2>&1 &
echo $! > nginx.pid

echo "PREP site: http://127.0.0.1:8080/Default.aspx (sign in as PREP\\ina, PREP\\alice, PREP\\bob or PREP\\carol)"
echo "Mail lands in $run/mail (a Maildir), the event log in $run/eventlog/Application, the matrix trace in $run/trace.log"
echo "Stop it with: bash example/start.sh stop"
