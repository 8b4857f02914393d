#!/usr/bin/env bash
# Stand-in update server: puts the stand-in Updater.exe and its MD5 (versions.txt) into update/,
# then serves this folder with stubs/StubServer, on http://*:8090/ unless a prefix is given.
set -e
here=$(cd "$(dirname "$0")" && pwd)
stubs=$(dirname "$here")
dotnet build "$stubs/Updater/Updater.csproj" -v q -nologo
dotnet build "$stubs/StubServer/StubServer.csproj" -v q -nologo
cp "$stubs/Updater/bin/Debug/net48/Updater.exe" "$here/update/Updater.exe"
md5sum "$here/update/Updater.exe" | cut -c1-32 | tr -d '\n' > "$here/update/versions.txt"
exec mono "$stubs/StubServer/bin/Debug/net48/StubServer.exe" "${1:-http://*:8090/}" "$here"
