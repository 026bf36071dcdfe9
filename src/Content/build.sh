#!/bin/bash
# Rebuilds every placeholder asset of the game into this folder: ./build.sh
#   Fonts/*.xnb, Textures/*.xnb, Models/*.xnb  (make_content.py writes the sources into a
#   temp folder, dotnet-mgcb 3.8.1.303 builds them) and Audio/Orbitroid.xgs,
#   "Audio/Wave Bank.xwb", "Audio/Sound Bank.xsb" (make_xact.py writes them directly).
# All of it is blank placeholder art and silent sound. The built files are committed, so
# building or running the game needs no content pipeline; rerun this after editing the
# tables in make_content.py (MODELS, TEXTURES, FONTS) or make_xact.py (CUES).
# Needs: python3, the .NET SDK, apt packages libminizip1 and fontconfig (for Assimp and fonts).
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
tmp="$(mktemp -d)"
trap 'rm -rf "$tmp"' EXIT

python3 "$here/make_xact.py" "$here/Audio"
python3 "$here/make_content.py" "$tmp"

# dotnet-mgcb 3.8.1.303 (targets net6; roll forward onto the installed runtime)
export PATH="$PATH:$HOME/.dotnet/tools" DOTNET_ROLL_FORWARD=Major DOTNET_CLI_TELEMETRY_OPTOUT=1
if ! dotnet tool list -g | grep -q "dotnet-mgcb *3\.8\.1\.303"; then
  dotnet tool update -g dotnet-mgcb --version 3.8.1.303
fi
# Its Assimp opens libminizip and "libdl.so" (Debian only ships libdl.so.2).
if ! ldconfig -p | grep -q libminizip.so.1; then
  apt-get install -y libminizip1
fi
mkdir -p "$tmp/lib"
ln -s "$(ldconfig -p | awk '/libdl\.so\.2 /{print $NF; exit}')" "$tmp/lib/libdl.so"
export LD_LIBRARY_PATH="$tmp/lib${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"

(cd "$tmp" && mgcb /@:Content.mgcb /quiet > "$tmp/mgcb.log" 2>&1) || { cat "$tmp/mgcb.log" >&2; echo "mgcb failed" >&2; exit 1; }

# Copy the built assets over the old ones (other .xnb here, e.g. Models/Steer.xnb, are kept;
# delete by hand the .xnb of a row you remove).
for d in Fonts Textures Models; do
  mkdir -p "$here/$d"
  cp "$tmp/bin/$d/"*.xnb "$here/$d/"
done
echo "content built: $(find "$here" -name '*.xnb' | wc -l) .xnb files, $(ls "$here/Audio" | wc -l) XACT files"
