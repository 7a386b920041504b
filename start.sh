#!/bin/sh
# Starts the stub server (stubs/server.py), then Downloader.exe under Mono and Xvfb, as a user would.
# Its arguments go to Downloader.exe: [/q [tempPath] [profilePath] [desktopPath]].
root="$(cd "$(dirname "$0")" && pwd)"
mcs -out:"$root/stubs/www/NDP451-KB2858728-x86-x64-AllOS-ENU.exe" "$root/stubs/DotNet451Setup.cs" || exit 1
dotnet build "$root/src/source/2ndStep_Downloader" || exit 1
python3 "$root/stubs/server.py" &
server=$!
trap 'kill $server' EXIT
sleep 1
cd "$root/src/source/2ndStep_Downloader/bin/Debug/net48"
PATH="$root/stubs:$PATH" xvfb-run -a mono Downloader.exe "$@"
