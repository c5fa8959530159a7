#!/bin/sh
# Starts the stand-in server (stub.py, answering from data.json) on 127.0.0.1, points the built
# program's config at it and starts the program with Mono. STUB_PORT picks the port (default 8787).
here=$(cd "$(dirname "$0")" && pwd)
port=${STUB_PORT:-8787}
bin=$(cd "$here/../src/bin/Debug/net48" && pwd)
cp "$bin/SNotifier.exe" "$here/SNotifier.exe"
python3 "$here/stub.py" "$port" "$here/data.json" &
stub=$!
trap 'kill $stub' EXIT
sed -i -e "s#<value>[^<]*/kraken/</value>#<value>http://127.0.0.1:$port/kraken/</value>#" \
    -e "s#<value>[^<]*/SNotifier/</value>#<value>http://127.0.0.1:$port/SNotifier/</value>#" "$bin/SNotifier.exe.config"
# the self-update runs the program again as SNUpdater.exe, which reads its own config
cp "$bin/SNotifier.exe.config" "$bin/SNUpdater.exe.config"
mono "$bin/SNotifier.exe" "$@"
# the program may have handed over to SNUpdater.exe and the new SNotifier.exe: keep the stand-in up for them
while pgrep -f "$bin/SN" >/dev/null; do sleep 1; done
