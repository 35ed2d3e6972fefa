#!/bin/sh
# Starts the launcher under Xvfb (or on $DISPLAY when it is set) with the stand-ins of stubs/:
# the Windows libraries on LD_LIBRARY_PATH and the stand-in update server on 127.0.0.1:8931,
# serving a published folder that holds the stand-in game client.
set -e
cd "$(dirname "$0")"
sh stubs/compilar.sh
dotnet build Alvorio.csproj -nologo -v q
mkdir -p stubs/bin/jogo stubs/bin/site
cp stubs/bin/Alvorio.bin stubs/bin/jogo/
printf 'SITE\thttps://site.example\nVERSAO\t1.0\nNOTICIA\tServidor de teste local.\n' > stubs/bin/cabecalho.txt
python3 stubs/servidor.py publicar stubs/bin/jogo stubs/bin/site stubs/bin/cabecalho.txt
python3 stubs/servidor.py servir stubs/bin/site 8931 &
SERVIDOR=$!
trap 'kill $SERVIDOR' EXIT
export MONO_IOMAP=all LD_LIBRARY_PATH="$PWD/stubs/bin${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
if [ -n "$DISPLAY" ]; then mono bin/Debug/net48/Alvorio.exe "$@"
else xvfb-run -a -s "-screen 0 1024x768x24" mono bin/Debug/net48/Alvorio.exe "$@"; fi
