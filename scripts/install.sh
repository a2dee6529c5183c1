#!/bin/bash
# Installs the Debian packages that Back end's build, tests and programs need.
set -e
packages="mono-complete mono-4.0-service mono-fastcgi-server4 nginx mariadb-server python3-aiosmtpd"
sudo=""; [ "$(id -u)" = 0 ] || sudo=sudo
if ! dpkg -s $packages >/dev/null 2>&1; then
  $sudo apt-get update
  DEBIAN_FRONTEND=noninteractive $sudo apt-get install -y $packages
fi
