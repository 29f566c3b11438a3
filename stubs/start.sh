#!/bin/bash
# Starts the service from its build output against the stand-ins on loopback: loads local.sql
# into 1807-34, starts both board stand-ins, the COM1 pseudo-terminal with the alarm-unit
# stand-in, and mono-service in the foreground. Ctrl+C stops all of them.
set -e
stubs="$(cd "$(dirname "$0")" && pwd)"
devices="$stubs/Devices/bin/Debug/net48/Devices.exe"
cd "$stubs/../src/bin/Debug/net48"
psql -h 127.0.0.1 -U postgres -d 1807-34 -q -f "$stubs/local.sql"
# Backup.Execute(folder) starts libs\pg_dump.exe: Mono wants that name as a file and runs libs/pg_dump.exe.
mkdir -p libs && cp "$stubs/pg_dump.exe" libs/pg_dump.exe && cp "$stubs/pg_dump.exe" 'libs\pg_dump.exe'
export PATH="$stubs:$PATH" MONO_IOMAP=all
trap 'kill $(jobs -p) 2>/dev/null' EXIT
mono "$devices" board 15021 "$stubs/board1.txt" &
mono "$devices" board 15022 "$stubs/board2.txt" &
socat pty,raw,echo=0,link=COM1 pty,raw,echo=0,link=alarm &
sleep 1
mono "$devices" alarm alarm 2 &
rm -f chrone.lock
mono-service --debug -l:chrone.lock ChroneService.exe
