#!/usr/bin/env bash
# Builds and starts the whole program: the SQL Server stand-in (schema plus the .sql files named here),
# fastcgi-mono-server4 on the site and nginx on http://127.0.0.1:8080/. Ctrl-C or kill stops all three.
set -e
cd "$(dirname "$0")"
root=$PWD
dotnet build src/PMSInfo -v q -nologo
dotnet build stubs/SqlServerStandIn -v q -nologo -o .run/standin
sqls=()
for f in "$@"; do sqls+=("$(realpath "$f")"); done
mkdir -p .run/nginx
cat > .run/nginx.conf <<CONF
worker_processes 1;
pid $root/.run/nginx.pid;
error_log $root/.run/nginx/error.log;
events {}
http {
    access_log off;
    client_body_temp_path $root/.run/nginx;
    fastcgi_temp_path $root/.run/nginx;
    server {
        listen 127.0.0.1:8080;
        root $root/src/PMSInfo;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_param PATH_INFO "";
            fastcgi_pass 127.0.0.1:9000;
        }
    }
}
CONF
trap 'kill $(jobs -p) 2>/dev/null' EXIT
dotnet .run/standin/SqlServerStandIn.dll 14330 src/PMSInfo/App_Data/PMSInfo.sql "${sqls[@]}" &
fastcgi-mono-server4 /applications=/:"$root/src/PMSInfo" /socket=tcp:127.0.0.1:9000 &
nginx -c "$root/.run/nginx.conf" -g 'daemon off;' &
wait -n
