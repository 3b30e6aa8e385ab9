#!/usr/bin/env bash
# The stand-in device that starts the app off-device, with the pharmacy web-service stand-in (stubs/Backend):
# builds both, starts the backend in the background on BACKEND_PORT (default 5080; 0 = any free port), points the
# app at it (RALSANEX_BASE_URL), runs the device with the given options (--fresh, --data DIR, --log), and stops the
# backend on exit. With RALSANEX_BASE_URL already set, no backend is started and the app uses that address.
#   stubs/Device/start.sh --fresh          then type commands (help lists them), or pipe them in
set -euo pipefail
root="$(cd "$(dirname "${BASH_SOURCE[0]}")/../.." && pwd)"
cd "$root"
build() { local log; log="$(dotnet build "$1" -c Debug -v q -nologo 2>&1)" || { echo "$log" >&2; exit 1; }; }
build stubs/Device/Device.csproj
if [ -z "${RALSANEX_BASE_URL:-}" ]; then
  build stubs/Backend/Backend.csproj
  out="$(mktemp)"
  dotnet stubs/Backend/bin/Debug/net10.0/Backend.dll --port "${BACKEND_PORT:-5080}" --no-stdin >"$out" 2>&1 </dev/null &
  backend=$!
  trap 'kill "$backend" 2>/dev/null; wait "$backend" 2>/dev/null; rm -f "$out"' EXIT
  for _ in $(seq 1 300); do
    url="$(sed -n 's/^Backend stand-in listening on \([^ ]*\).*/\1/p' "$out")"
    [ -n "$url" ] && break
    kill -0 "$backend" 2>/dev/null || { echo "the backend stand-in did not start:" >&2; cat "$out" >&2; exit 1; }
    sleep 0.1
  done
  [ -n "$url" ] || { echo "the backend stand-in did not start in 30 s" >&2; exit 1; }
  case "$url" in */) ;; *) url="$url/" ;; esac
  export RALSANEX_BASE_URL="$url"
fi
dotnet stubs/Device/bin/Debug/net10.0/Device.dll "$@"
