#!/usr/bin/env bash
# Builds both programs and runs every test: the exporter's under dotnet, the news reader's under
# Mono with the xunit console runner, in a virtual X display.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build src/Reader.csproj
dotnet build src/MyNewsReader/MyNewsReader.csproj
dotnet test tests/Reader.Tests
dotnet build tests/MyNewsReader.Tests
cd tests/MyNewsReader.Tests/bin/Debug/net48
timeout 600 xvfb-run -a mono xunit.console.exe MyNewsReader.Tests.dll
