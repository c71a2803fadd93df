#!/usr/bin/env bash
# Builds, then starts the SQL Server stand-in, fastcgi-mono-server4 and nginx, all on 127.0.0.1.
# Stopping it (Ctrl-C) stops all three.
# Usage: ./start.sh [database file] [SQL files run when that file is new, such as the users]
set -e
here=$(cd "$(dirname "$0")" && pwd)
db=${1:-$here/weblogin.db}
shift || true
dotnet build -v q --nologo "$here/WebLogin/WebLogin.csproj"
dotnet build -v q --nologo "$here/stubs/SqlServer/SqlServer.csproj"
tmp=$(mktemp -d)
trap 'kill $(jobs -p) 2>/dev/null; rm -rf "$tmp"' EXIT
trap 'exit 130' INT TERM
dotnet "$here/stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll" "$db" "$here/CheckCenter/schema.sql" "$@" &
fastcgi-mono-server4 /applications=/:"$here/WebLogin/src" /socket=tcp:127.0.0.1:9000 &
nginx -p "$tmp/" -c "$here/nginx.conf" &
echo "Login.aspx: http://127.0.0.1:8080/Login.aspx"
wait
