#!/bin/sh
# Starts or stops the web site: fastcgi-mono-server4 behind nginx on 127.0.0.1.
#   scripts/web.sh start [SERVER_ROOT] [PORT]    (defaults: ./ServerRoot, 8080; FastCGI listens on PORT+1)
#   scripts/web.sh stop [SERVER_ROOT]
# The start copies the built site into SERVER_ROOT/SelnoRexWeb and creates the database and the folders the pages use.
set -e
here=$(cd "$(dirname "$0")/.." && pwd)
cmd="${1:?usage: web.sh start|stop [SERVER_ROOT] [PORT]}"
root=$(mkdir -p "${2:-$here/ServerRoot}" && cd "${2:-$here/ServerRoot}" && pwd)
port="${3:-8080}"
run="$root/.web"
if [ "$cmd" = stop ]; then
    [ -f "$run/nginx.pid" ] && nginx -c "$run/nginx.conf" -p "$run" -s stop 2>/dev/null || true
    [ -f "$run/fastcgi.pid" ] && kill "$(cat "$run/fastcgi.pid")" 2>/dev/null || true
    rm -f "$run/fastcgi.pid"
    exit 0
fi
"$here/scripts/make-db.sh" "$root"
mkdir -p "$run/tmp" "$root/SelnoRexWeb/UserOnlineInfo" "$root/UserInfo" "$root/Server_Plug_in/Abet_File/ServerMsgList" "$root/Documents/User Documents"
cp -r "$here/SelnoRexWeb/Index.aspx" "$here/SelnoRexWeb/web.config" "$here/SelnoRexWeb/bin" "$here/SelnoRexWeb/user" "$root/SelnoRexWeb/"
sed -e "s|@RUN@|$run|g" -e "s|@WEB@|$root/SelnoRexWeb|g" -e "s|@PORT@|$port|g" -e "s|@FCGI@|$((port + 1))|g" \
    "$here/scripts/nginx.conf" > "$run/nginx.conf"
MONO_IOMAP=all nohup fastcgi-mono-server4 /applications=/:"$root/SelnoRexWeb" /socket=tcp:127.0.0.1:$((port + 1)) \
    > "$run/fastcgi.log" 2>&1 &
echo $! > "$run/fastcgi.pid"
nginx -c "$run/nginx.conf" -p "$run"
echo "SelnoRex web: http://127.0.0.1:$port/Index.aspx"
