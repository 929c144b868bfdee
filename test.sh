#!/usr/bin/env bash
# Builds both programs and runs every test.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build src/Reader.csproj
dotnet test tests/Reader.Tests
