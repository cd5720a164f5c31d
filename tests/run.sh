#!/bin/bash
# End-to-end tests of the Accesses page, one per job, through fastcgi-mono-server4 and nginx.
cd "$(dirname "$0")/.." || exit 1
dotnet build src/Accesses/Accesses || exit 1
export LOGPARSER_ROOT=$(mktemp -d)
log=$LOGPARSER_ROOT/WINDOWS/system32/LogFiles/W3SVC1/ex$(date +%y%m%d).log
url=http://127.0.0.1:8080/
fastcgi-mono-server4 /applications=/:src/Accesses/Accesses /socket=tcp:127.0.0.1:9000 & fcgi=$!
nginx -p . -c nginx.conf -e stderr & web=$!
trap 'kill $fcgi $web; rm -rf "$LOGPARSER_ROOT"' EXIT
passed=0 failed=0
check() # test name, patterns that the answer must hold
{
    local name=$1 pattern
    shift
    for pattern; do
        grep -q -- "$pattern" <<<"$page" || { failed=$((failed + 1)); echo "FAIL: $name: no $pattern"; return; }
    done
    passed=$((passed + 1))
}
hit() # uri, status
{
    echo "$(date -u +'%F %T') GET $1 $2" >> "$log"
}
field() # the page's hidden field
{
    sed -n "s/.*id=\"$1\" value=\"\([^\"]*\)\".*/\1/p" <<<"$page"
}
post() # fields beyond the view state
{
    page=$(curl -s "$@" --data-urlencode "__VIEWSTATE=$(field __VIEWSTATE)" \
        --data-urlencode "__EVENTVALIDATION=$(field __EVENTVALIDATION)" "$url")
}

# Open before today's log exists: every query aborts, and each count is 0 so far
for i in $(seq 60); do
    page=$(curl -s -o /dev/null -w '%{http_code}' "$url")
    [ "$page" = 000 ] || [ "$page" = 502 ] || break
    sleep 1
done
page=$(curl -s "$url")
check "open without a log" "id=\"lblNumSearches\">0 so far<" "id=\"lblNumRestores\">0 so far<" \
    "id=\"lblNumRetrievals\">0 so far<"

# Open
mkdir -p "$(dirname "$log")"
printf '#Software: Microsoft Internet Information Services 6.0\n#Fields: date time cs-method cs-uri-stem sc-status\n' > "$log"
hit /search.asp 200; hit /cgi/Search_Now.asp 200; hit /search.asp 404; hit /restore.asp 200; hit /default.asp 200
page=$(curl -s "$url")
check open "id=\"lblLogName\">${log##*/}<" "id=\"lblIntervalLabel\">10<" "id=\"lblNumSearches\">2<" \
    "id=\"lblNumRestores\">1<" "id=\"lblNumRetrievals\">0 so far<"

# Refresh
hit /search.asp 200; hit /files/download.asp 200
post -d cmdRefresh.x=5 -d cmdRefresh.y=5
check refresh "id=\"lblNumSearches\">3<" "id=\"lblNumRetrievals\">1<"

# Timer
hit /restore.asp 200
post -H 'X-MicrosoftAjax: Delta=true' -d 'ScriptManager1=updStatusPanel|tmrUpdateInterval' \
    -d __EVENTTARGET=tmrUpdateInterval -d __ASYNCPOST=true
check timer "|updatePanel|updStatusPanel|" "id=\"lblNumRestores\">2<"

echo "$passed passed, $failed failed"
[ "$failed" = 0 ]
