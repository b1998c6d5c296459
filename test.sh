#!/usr/bin/env bash
# Installs what is missing (Mono), builds every project and runs the tests under Mono.
set -e
cd "$(dirname "$0")"
if ! command -v mono >/dev/null; then
	apt-get update
	DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete
fi
dotnet test tests/Tests.csproj
