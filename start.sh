#!/usr/bin/env bash
# Starts the game from the repository root: the stand-in servers (stubs/GameServer) in the background, unless they
# already listen on the login port of Data/config/ServerData.txt, then the player (stubs/UnityPlayer) in the
# foreground, which reads typed commands on standard input. Arguments go to the game (its first one is the launch
# argument CS.Environment reads). The servers keep running after the player ends (so a second run, or a second
# player, finds the same accounts); their log is GameServer.log and their process id GameServer.pid;
# `./start.sh --stop` ends that process alone. GAMESERVER_ARGS (environment) holds options for servers it starts,
# e.g. "--battle-mode deathmatch".
set -euo pipefail
cd "$(dirname "$0")"
if [ "${1:-}" = "--stop" ]; then
  pid=$(cat GameServer.pid 2>/dev/null || true)
  if [ -n "$pid" ] && grep -qs GameServer.dll "/proc/$pid/cmdline"; then kill "$pid"; fi
  rm -f GameServer.pid
  exit 0
fi
dotnet build Game.slnx -nologo -v q -clp:ErrorsOnly >&2
port=$(awk -F'\t' '$1 == "1" { print $3 }' Data/config/ServerData.txt)
listening() { (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; }
if ! listening; then
  nohup dotnet stubs/GameServer/bin/Debug/net10.0/GameServer.dll ${GAMESERVER_ARGS:-} >GameServer.log 2>&1 &
  echo $! >GameServer.pid
  for _ in $(seq 100); do listening && break; sleep 0.1; done
fi
exec dotnet stubs/UnityPlayer/bin/Debug/net10.0/UnityPlayer.dll "$@"
