#!/bin/sh
# Builds the stand-ins of stubs/ into stubs/bin: libuser32.so, libkernel32.so and Alvorio.bin.
set -e
cd "$(dirname "$0")"
mkdir -p bin
gcc -shared -fPIC -O2 -o bin/libuser32.so user32.c
gcc -shared -fPIC -O2 -o bin/libkernel32.so kernel32.c
gcc -O2 -o bin/Alvorio.bin Alvorio.bin.c
