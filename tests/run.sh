#!/bin/bash
# Builds odp.net.config, then runs the built exe under mono as a user would, each case against a fresh
# copy of /etc/mono given as MONO_CFG_DIR.
set -u
cd "$(dirname "$0")/.."
dotnet build -nologo -v q || exit 1
exe=bin/Debug/net48/odp.net.config.exe
work=$(mktemp -d)
trap 'rm -rf "$work"' EXIT
passed=0
failed=0

# fresh NAME: a new folder holding a copy of /etc/mono; prints its path
fresh()
{
  mkdir "$work/$1" && cp -r /etc/mono "$work/$1/" && echo "$work/$1"
}

# check NAME CONDITION...: counts the case as passed when every condition holds
check()
{
  local name=$1 cond
  shift
  for cond in "$@"; do
    if ! eval "$cond"; then
      echo "FAIL $name: $cond"
      failed=$((failed + 1))
      return
    fi
  done
  echo "ok $name"
  passed=$((passed + 1))
}

# Provider entry and section declaration: a run with a version, then a rerun with none.
dir=$(fresh reruns)
cfg=$dir/mono/4.5/machine.config
out1=$(MONO_CFG_DIR=$dir mono $exe 2.112.1.0)
entries1=$(grep -c 'invariant="Oracle.DataAccess.Client"' "$cfg")
sections1=$(grep -c '<section name="oracle.dataaccess.client"' "$cfg")
# the line after <configSections>, and the one after that
mapfile -t lines < <(grep -A2 '<configSections>' "$cfg")
first=${lines[1]}
second=${lines[2]}
out2=$(MONO_CFG_DIR=$dir mono $exe)
entries2=$(grep -o 'invariant="Oracle.DataAccess.Client"[^>]*' "$cfg")

check "provider entry" \
  '[[ $out1 == *"<add "*"Version=2.112.1.0"* ]]' \
  '[ "$entries1" = 1 ]' \
  '[ $(echo "$entries2" | grep -c .) = 1 ]' \
  '[[ $entries2 == *"Version=2.102.4.0"* ]]'

check "section declaration" \
  '[[ $out1 == *"\"oracle.dataaccess.client\" added!"* ]]' \
  '[ "$sections1" = 1 ]' \
  '[[ $first == *"<section name=\"oracle.dataaccess.client\""* ]]' \
  '[ "${first%%<*}" = "${second%%<*}" ]' \
  '[ $(grep -c "<section name=\"oracle.dataaccess.client\"" "$cfg") = 1 ]' \
  '[[ $out2 == *"\"oracle.dataaccess.client\" exists!"* ]]'

# Error path: Setup1 fails when system.data is not declared, and Setup2 does not run.
dir=$(fresh error)
cfg=$dir/mono/4.5/machine.config
sed -i '/<section name="system.data"/d' "$cfg"
out=$(MONO_CFG_DIR=$dir mono $exe)
check "error path" \
  '[ $(echo "$out" | grep -c .) = 1 ]' \
  '[[ $out == Error:* ]]' \
  '! grep -q "oracle.dataaccess.client" "$cfg"'

echo "$passed passed, $failed failed"
[ "$failed" = 0 ]
