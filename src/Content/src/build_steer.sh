#!/bin/sh
# Rebuilds ../Models/Steer.xnb from Steer.xml (XmlImporter + PassThroughProcessor, dotnet-mgcb 3.8.1.303:
#   dotnet tool install -g dotnet-mgcb --version 3.8.1.303).
# The importer needs the clip's types, so the three CustomAvatarAnimation files are compiled alone into a
# throwaway AvatarOrbitroid.dll (same assembly name as the game, so the .xnb names the game's types).
set -e
HERE=$(cd "$(dirname "$0")" && pwd)
SRC=$(cd "$HERE/../.." && pwd)
TMP=$(mktemp -d)
trap 'rm -rf "$TMP"' EXIT
cat > "$TMP/AvatarOrbitroid.csproj" <<PROJ
<Project Sdk="Microsoft.NET.Sdk">
  <PropertyGroup><TargetFramework>net10.0</TargetFramework><AssemblyName>AvatarOrbitroid</AssemblyName>
    <EnableDefaultCompileItems>false</EnableDefaultCompileItems></PropertyGroup>
  <ItemGroup>
    <Compile Include="$SRC/Keyframe.cs;$SRC/CustomAvatarAnimationData.cs" />
    <PackageReference Include="MonoGame.Framework.DesktopGL" Version="3.8.1.303" />
  </ItemGroup>
</Project>
PROJ
dotnet build "$TMP/AvatarOrbitroid.csproj" -c Release -o "$TMP/bin" -nologo -v q
DOTNET_ROLL_FORWARD=Major mgcb /platform:DesktopGL /outputDir:"$SRC/Content/Models" /intermediateDir:"$TMP/obj" \
    /workingDir:"$HERE" /reference:"$TMP/bin/AvatarOrbitroid.dll" \
    /importer:XmlImporter /processor:PassThroughProcessor /build:Steer.xml
