#!/usr/bin/env bash
# Starts the site: fastcgi-mono-server4 behind nginx on 127.0.0.1:${PORT:-8080}.
# WEB_ROOT (default: web/ beside this script) is the site root. Stops both on TERM/INT.
repo=$(cd "$(dirname "$0")" && pwd)
web=$(cd "${WEB_ROOT:-$repo/web}" && pwd)
port=${PORT:-8080}
fcgi=${FCGI_PORT:-$((port + 1000))}
run=$(mktemp -d)
export MONO_IOMAP=all
cat > "$run/nginx.conf" <<CONF
daemon off;
pid $run/nginx.pid;
error_log $run/error.log;
events { worker_connections 64; }
http {
  access_log off;
  client_body_temp_path $run/body;
  fastcgi_temp_path $run/fastcgi;
  proxy_temp_path $run/proxy;
  uwsgi_temp_path $run/uwsgi;
  scgi_temp_path $run/scgi;
  client_max_body_size 64m;
  server {
    listen 127.0.0.1:$port;
    root $web;
    location / {
      index calberio.aspx;
      include /etc/nginx/fastcgi_params;
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_param PATH_INFO "";
      fastcgi_pass 127.0.0.1:$fcgi;
    }
  }
}
CONF
fastcgi-mono-server4 /applications=/:"$web" /socket=tcp:127.0.0.1:$fcgi > "$run/fastcgi.log" 2>&1 &
mono_pid=$!
nginx -c "$run/nginx.conf" &
nginx_pid=$!
stop() { kill $nginx_pid $mono_pid 2>/dev/null; wait 2>/dev/null; rm -rf "$run"; exit 0; }
trap stop TERM INT
echo "CalbeRio at http://127.0.0.1:$port/ (logs in $run)"
wait
