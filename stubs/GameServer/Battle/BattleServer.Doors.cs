// Stand-in for the game's battle server, doors (no server code exists here): F at a doorway sends MSG_OPEN_DOOR 132 or
// MSG_CLOSE_DOOR 133 with its id; the server keeps which doorways stand open and echoes a change (u32 unit, u32
// doorway) to all, whose clients open or close it. Doorways are scene objects (DoorwayMarker) the server has no map of,
// so it takes the client's id; the engine's empty map scenes hold none, so no doorway is ever focused there.
using System.Collections.Generic;
using CS;

namespace GameServer
{
    public sealed partial class ServerBattle
    {
        public readonly HashSet<uint> OpenDoors = new HashSet<uint>();
    }

    public sealed partial class BattleServer
    {
        [Handler(NetMessage.MSG_OPEN_DOOR)]
        void HandleOpenDoor(Session s, Reader r) => Door(s, r.U32("doorway"), true);

        [Handler(NetMessage.MSG_CLOSE_DOOR)]
        void HandleCloseDoor(Session s, Reader r) => Door(s, r.U32("doorway"), false);

        void Door(Session s, uint doorway, bool open)
        {
            BattleUnit u = ActingUnit(s);
            if (u == null || (open ? !u.Battle.OpenDoors.Add(doorway) : !u.Battle.OpenDoors.Remove(doorway))) return;
            Broadcast(u.Battle, new Packet(open ? NetMessage.MSG_OPEN_DOOR : NetMessage.MSG_CLOSE_DOOR).U32(u.Id, "unit").U32(doorway, "doorway"));
        }
    }
}
