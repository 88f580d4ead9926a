#!/bin/bash
# Makes the shipped database DorraVex_DB.sdf (an SQLite file) from DorraVex_DB.sql and writes
# DorraVex_DB_Fingerprint.hash: the SHA1 of that file (40 lower-case hex digits, as
# CLLEvaluationLicense computes it), encrypted by the library's own CenaHash.Encrypt.
# Needs sqlite3 and Mono (mcs, csharp). Run it after every change to DorraVex_DB.sql.
set -euo pipefail
cd "$(dirname "$0")"

rm -f DorraVex_DB.sdf
sqlite3 DorraVex_DB.sdf < DorraVex_DB.sql
sha1=$(sha1sum DorraVex_DB.sdf | cut -d ' ' -f 1)

tmp=$(mktemp -d)
trap 'rm -rf "$tmp"' EXIT
mcs -nologo -target:library -out:"$tmp/CenaHash.dll" src/Hashing/CenaHash.cs
csharp -e "Console.WriteLine(System.Reflection.Assembly.LoadFrom(\"$tmp/CenaHash.dll\").GetType(\"DorraVexBusinessObjects.Hashing.CenaHash\").GetMethod(\"Encrypt\", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).Invoke(null, new object[] { \"$sha1\" }));" > DorraVex_DB_Fingerprint.hash
