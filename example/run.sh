#!/usr/bin/env bash
# Builds and starts the example with the stand-in PHP service and echo server on loopback.
# Ports: PHP_PORT (8080), TCP_PORT (6540), UDP_PORT (6541).
set -eu
cd "$(dirname "$0")/.."
PHP_PORT=${PHP_PORT:-8080} TCP_PORT=${TCP_PORT:-6540} UDP_PORT=${UDP_PORT:-6541}
dotnet build example -v q -nologo
php -S 127.0.0.1:$PHP_PORT stubs/phpservice.php 2>/dev/null & web=$!
php stubs/echo_server.php $TCP_PORT & echo=$!
trap 'kill $web $echo' EXIT
sleep 1
mono example/bin/Debug/net48/SelsaLin.Example.exe http://127.0.0.1:$PHP_PORT/ $TCP_PORT $UDP_PORT
