#!/usr/bin/env bash
# Запуск АРМ руководителя: замена SQL Server (localhost:1433), fastcgi-mono-server4 и nginx на 127.0.0.1:8080.
# Ctrl-C останавливает всё.
set -euo pipefail
ROOT=$(cd "$(dirname "$0")" && pwd)
RUN="$ROOT/run"
FCGI=127.0.0.1:9123
mkdir -p "$RUN" "$ROOT/web/TEMP" "$ROOT/web/logs"
dotnet build -nologo -v q "$ROOT/src/Allabex.Web.ArmRuk.csproj" >/dev/null
dotnet build -nologo -v q -c Release -o "$RUN/sqlserver" "$ROOT/stubs/SqlServer/SqlServer.csproj" >/dev/null
# папка отчетов районов (ADE) этой установки: путь абсолютный, через /, чтобы MONO_IOMAP отображал обратные косые черты, которые добавляет код
echo "EXEC set_val 'NASTR_ADE_POSTPROCESS', 'CHAR_VALUE', NULL, 'ade_save_prort(''$ROOT/web/App_Data/ADE'')'" > "$RUN/install.sql"
sed -e "s#@ROOT@#$ROOT#g" -e "s#@RUN@#$RUN#g" -e "s#@FCGI@#$FCGI#g" "$ROOT/nginx.conf.in" > "$RUN/nginx.conf"

pids=()
stop() { trap - INT TERM EXIT; for p in "${pids[@]}"; do kill "$p" 2>/dev/null || true; done; wait 2>/dev/null || true; }
trap stop INT TERM EXIT

dotnet "$RUN/sqlserver/SqlServer.dll" "$ROOT/db/armruk.sql" "$ROOT/stubs/SqlServer/budget.sql" "$RUN/install.sql" &
pids+=($!)
(cd "$ROOT/web" && exec env MONO_IOMAP=all fastcgi-mono-server4 /applications=/:"$ROOT/web/" /socket=tcp:$FCGI /loglevels=Error) >"$RUN/fastcgi.log" 2>&1 &
pids+=($!)
nginx -c "$RUN/nginx.conf" -p "$RUN" &
pids+=($!)
echo "АРМ руководителя: http://127.0.0.1:8080/ (Ctrl-C - остановить)"
wait -n "${pids[@]}"
