#!/usr/bin/env bash
# End-to-end test: starts the site with start.sh on a throwaway database with its own user, drives
# the pages with curl and a cookie jar as a browser does, and ends with "N passed, N failed".
here=$(cd "$(dirname "$0")" && pwd)
site=http://127.0.0.1:8080
tmp=$(mktemp -d)
echo "INSERT INTO Sys_user (username, pwd) VALUES ('alice', 'abc');" > "$tmp/users.sql"
"$here/start.sh" "$tmp/test.db" "$tmp/users.sql" > "$tmp/start.log" 2>&1 &
start=$!
trap 'kill $start; wait $start; rm -rf "$tmp"' EXIT
for i in $(seq 180); do curl -sf -o /dev/null $site/Login.aspx && break; sleep 1; done
passed=0
failed=0

check()
{
    if eval "$2"; then passed=$((passed + 1)); echo "ok: $1"; else failed=$((failed + 1)); echo "FAILED: $1"; fi
}

# One request in the session of cookie jar $1, redirects followed; the page lands in $tmp/page
# and the address it came from in $url
fetch()
{
    url=$(curl -sL -b "$tmp/$1" -c "$tmp/$1" -o "$tmp/page" -w '%{url_effective}' "${@:2}")
}

# Opens page $2 in session $1, then posts its form back with the fields $3...
post()
{
    fetch "$1" "$site/$2"
    local fields=()
    for name in __VIEWSTATE __EVENTVALIDATION; do
        fields+=(--data-urlencode "$name=$(grep -o "id=\"$name\" value=\"[^\"]*" "$tmp/page" | cut -d'"' -f4)")
    done
    for field in "${@:3}"; do fields+=(--data-urlencode "$field"); done
    fetch "$1" "${fields[@]}" "$site/$2"
}

# The sign-in link, in array $1, of the key that the signed-in page shows, with token $2 when given
link()
{
    local key=$(grep -o '时间:[^<]*' "$tmp/page" | cut -d: -f2- | sed 's/ $//')
    local token=${2:-$(grep -o '令牌:[^ <]*' "$tmp/page" | cut -d: -f2)}
    eval "$1"'=(-G --data-urlencode "client_key=$key" --data-urlencode "token=$token" --data-urlencode user=alice $site/Login.aspx)'
}

shows() { grep -q "$1" "$tmp/page"; }
at_login() { [ "$url" = "$site/Login.aspx" ] && shows 'name="blogin"'; }

fetch a $site/Login.aspx
check "Login.aspx shows the form" 'shows "name=\"username\"" && shows "type=\"password\" name=\"pwd\"" && shows "name=\"blogin\""'
post a Login.aspx username=alice pwd= blogin=登录
check "an empty field asks for both" 'shows "请输入完整" && ! shows 成功进入'
post a Login.aspx username=alice pwd=abd blogin=登录
check "a wrong password is refused" 'shows "用户名或密码错误" && ! shows 成功进入'
post a Login.aspx username=alice pwd=abc blogin=登录
check "the right password signs in" 'shows 成功进入 && shows "用户名:alice" && grep -Eq "令牌:[0-9a-f-]{36}" "$tmp/page"'
link active
link wrong 00000000-0000-0000-0000-000000000000
fetch e $site/order.aspx
check "order.aspx without a session goes to Login.aspx" at_login
fetch f "${active[@]}"
check "the token link signs in" 'shows 成功进入 && shows "用户名:alice"'
fetch w "${wrong[@]}"
check "a wrong token link goes to the plain Login.aspx" at_login
post b Login.aspx username=alice pwd=abc blogin=登录
link second
post a order.aspx Button1=退出
check "a stale key does not sign out" 'shows 成功进入 && ! shows 成功退出'
post b order.aspx Button1=退出
check "sign-out with the active key" 'shows 成功退出 && ! shows "name=\"Button1\""'
fetch b $site/order.aspx
check "order.aspx after sign-out goes to Login.aspx" at_login
fetch h "${second[@]}"
check "the signed-out token link no longer admits" at_login
pids=()
for i in 1 2 3 4 5; do (tmp=$tmp/$i; mkdir "$tmp"; post c Login.aspx username=alice pwd=abc blogin=登录; shows 成功进入) & pids+=($!); done
together=0
for pid in "${pids[@]}"; do wait $pid && together=$((together + 1)); done
check "five sign-ins at the same time all sign in" '[ $together = 5 ]'
echo "$passed passed, $failed failed"
[ "$failed" = 0 ] || { cat "$tmp/start.log"; exit 1; }
