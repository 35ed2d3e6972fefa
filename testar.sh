#!/bin/sh
# Builds the launcher, the stand-ins of stubs/ and the tests, then runs every test under Xvfb.
set -e
cd "$(dirname "$0")"
sh stubs/compilar.sh
dotnet build tests/Alvorio.Testes.csproj -nologo -v q
export MONO_IOMAP=all LD_LIBRARY_PATH="$PWD/stubs/bin${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
xvfb-run -a -s "-screen 0 1024x768x24" mono tests/bin/Debug/net48/Alvorio.Testes.exe
