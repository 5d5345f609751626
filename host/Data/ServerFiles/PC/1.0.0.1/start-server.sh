#!/bin/sh
# Started by the instancer for a lobby of version 1.0.0.1: a game server, its arguments
# ("-configPath host/Data LobbyIP:x LobbyPort:y") passed on to the game.
cd "$(dirname "$0")/../../../../.." && exec dotnet run --no-build --project host -- server "$@"
