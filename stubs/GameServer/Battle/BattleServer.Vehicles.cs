// Stand-in for the game's battle server, vehicles (no server code exists here): a vehicle of VehicleData stands beside
// each player at the begin (MSG_VEHICLES_SPAWN); a unit mounts a free seat within reach (MSG_MOUNT_VEHICLE
// 134), the driver's keys (MSG_DRIVE_*_START/_END 136-143) are echoed and drive it: the server moves it by its data
// (engine power, top speeds, turn speed) and sends its status (MSG_VEHICLES_STATUS over UDP) while it moves; its
// passengers ride at their seats; MSG_UNMOUNT_VEHICLE 135 sets a passenger down at the seat's unmount point. The
// client's vehicle body is kinematic and only follows these statuses.
using System.Collections.Generic;
using System.Linq;
using CS;
using UnityEngine;

namespace GameServer
{
    public sealed class ServerVehicle
    {
        public readonly uint Id;
        public readonly VehicleData Data;
        public readonly VehicleCollisionData Collision;
        public readonly BattleUnit[] Seats;
        public Vector3 Position;
        /// <summary>Heading in degrees about the up axis, and the signed speed along it.</summary>
        public float Yaw, Speed;
        public SkinStats Skin;
        public bool Forward, Back, Left, Right, Moving;

        public ServerVehicle(uint id, VehicleData data, VehicleCollisionData collision)
        {
            Id = id;
            Data = data;
            Collision = collision;
            Seats = new BattleUnit[collision.mSeats.Length];
        }

        public Quaternion Rotation => Quaternion.Euler(0f, Yaw, 0f);
        /// <summary>A point of the collision data (vehicle space) in the world.</summary>
        public Vector3 Point(Vector3 local) => Position + Rotation * local;
    }

    public sealed partial class ServerBattle
    {
        public readonly List<ServerVehicle> Vehicles = new List<ServerVehicle>();
    }

    public sealed partial class BattleUnit
    {
        public ServerVehicle Mount;
        public ushort Seat;
    }

    public sealed partial class BattleServer
    {
        /// <summary>A vehicle stands beside a player at the begin, its driver's mount point this far to the player's +x.</summary>
        const float VEHICLE_DISTANCE = 1.5f;
        const float DRIVE_TICK = 0.1f;

        /// <summary>A vehicle beside the player (the kinds of VehicleData in turn), facing +z, its driver's seat within
        /// mount reach (so F mounts it rather than looting); none in the tutorial.</summary>
        void SpawnVehicle(ServerBattle b, BattlePlayer p)
        {
            VehicleData[] kinds = VehicleDataManager.Instance.GetDataList().Values.ToArray();
            if (kinds.Length == 0 || b.Mode == BattleMode.BM_TUTORIAL) return;
            VehicleData data = kinds[b.Vehicles.Count % kinds.Length];
            VehicleCollisionData collision = VehicleDataManager.Instance.GetCollisionData(data.mKind);   // loaded by Tables
            Vector3 at = p.Unit.Position + new Vector3(VEHICLE_DISTANCE, 0f, 0f) - collision.mMountPoints[Defines.VEHICLE_SEAT_DRIVER];
            ServerVehicle v = new ServerVehicle(b.NewId(), data, collision) { Position = new Vector3(at.x, b.Map.mHeight, at.z) };
            b.Vehicles.Add(v);
            Packet spawn = new Packet(NetMessage.MSG_VEHICLE_SPAWN).Vehicle(v);
            foreach (BattlePlayer o in b.Players.Where(x => x.Begun)) Send(o, spawn);
        }

        void SendVehicles(ServerBattle b, BattlePlayer p)
        {
            Packet all = new Packet(NetMessage.MSG_VEHICLES_SPAWN).U32((uint)(NetPacketBatchFlags.NPBF_HEAD | NetPacketBatchFlags.NPBF_TAIL)).U32((uint)b.Vehicles.Count, "n");
            foreach (ServerVehicle v in b.Vehicles) all.Vehicle(v);
            Send(p, all);
        }

        /// <summary>u32 vehicle, u16 seat: a free seat whose mount point is within reach, of a vehicle whose riders are
        /// not hostile; the echo to all carries the rider's skin for this vehicle kind, if any (Unit.Mount reads it).</summary>
        [Handler(NetMessage.MSG_MOUNT_VEHICLE)]
        void HandleMountVehicle(Session s, Reader r)
        {
            uint id = r.U32("vehicle");
            ushort seat = r.U16("seat");
            BattleUnit u = ActingUnit(s);
            ServerVehicle v = u?.Battle.Vehicles.Find(x => x.Id == id);
            if (v != null) Settle(v);
            if (v == null || seat >= v.Seats.Length || v.Seats[seat] != null || v.Seats.Any(x => x != null && x.Team != u.Team)
                || Vector3.Distance(u.Position, v.Point(v.Collision.mMountPoints[seat])) > Defines.MOUNT_RANGE + 1f) return;
            v.Seats[seat] = u;
            u.Mount = v;
            u.Seat = seat;
            u.Position = v.Point(v.Collision.mSeats[seat]);
            u.Casting = null;
            u.Reloading = null;
            if (seat == Defines.VEHICLE_SEAT_DRIVER) v.Forward = v.Back = v.Left = v.Right = false;
            SkinStats skin = SkinFor(u, SkinApplicableType.SAT_VEHICLE, v.Data.mKind);
            if (skin != null) v.Skin = skin;
            Packet echo = new Packet(NetMessage.MSG_MOUNT_VEHICLE).U32(u.Id, "unit").U32(v.Id, "vehicle").U16(seat, "seat").Bool(skin != null, "skin");
            if (skin != null) echo.SkinStats(skin);
            Broadcast(u.Battle, echo);
        }

        /// <summary>The passenger gets off at its seat's unmount point; a driver leaving stops the engine.</summary>
        [Handler(NetMessage.MSG_UNMOUNT_VEHICLE)]
        void HandleUnmountVehicle(Session s, Reader r)
        {
            BattleUnit u = PlayerOf(s)?.Unit;
            if (u?.Mount == null || !u.Standing) return;
            Unmount(u);
            Broadcast(u.Battle, new Packet(NetMessage.MSG_UNMOUNT_VEHICLE).U32(u.Id, "unit"));
        }

        /// <summary>A rider knocked down or killed is off its seat (the client's Unit unmounts it then).</summary>
        static void Settle(ServerVehicle v)
        {
            foreach (BattleUnit rider in v.Seats.Where(x => x != null && !x.Standing).ToArray()) Unmount(rider);
        }

        internal static void Unmount(BattleUnit u)
        {
            ServerVehicle v = u.Mount;
            u.Position = v.Point(v.Collision.mUnmountPoints[u.Seat]);
            v.Seats[u.Seat] = null;
            if (u.Seat == Defines.VEHICLE_SEAT_DRIVER) v.Forward = v.Back = v.Left = v.Right = false;
            u.Mount = null;
            u.Seat = 0;
        }

        [Handler(NetMessage.MSG_DRIVE_FORWARD_START)] void HandleDriveForwardStart(Session s, Reader r) => Drive(s, NetMessage.MSG_DRIVE_FORWARD_START);
        [Handler(NetMessage.MSG_DRIVE_FORWARD_END)] void HandleDriveForwardEnd(Session s, Reader r) => Drive(s, NetMessage.MSG_DRIVE_FORWARD_END);
        [Handler(NetMessage.MSG_DRIVE_BACK_START)] void HandleDriveBackStart(Session s, Reader r) => Drive(s, NetMessage.MSG_DRIVE_BACK_START);
        [Handler(NetMessage.MSG_DRIVE_BACK_END)] void HandleDriveBackEnd(Session s, Reader r) => Drive(s, NetMessage.MSG_DRIVE_BACK_END);
        [Handler(NetMessage.MSG_DRIVE_LEFT_START)] void HandleDriveLeftStart(Session s, Reader r) => Drive(s, NetMessage.MSG_DRIVE_LEFT_START);
        [Handler(NetMessage.MSG_DRIVE_LEFT_END)] void HandleDriveLeftEnd(Session s, Reader r) => Drive(s, NetMessage.MSG_DRIVE_LEFT_END);
        [Handler(NetMessage.MSG_DRIVE_RIGHT_START)] void HandleDriveRightStart(Session s, Reader r) => Drive(s, NetMessage.MSG_DRIVE_RIGHT_START);
        [Handler(NetMessage.MSG_DRIVE_RIGHT_END)] void HandleDriveRightEnd(Session s, Reader r) => Drive(s, NetMessage.MSG_DRIVE_RIGHT_END);

        /// <summary>A driver's key: the echo (u32 vehicle) to all, and the vehicle moves while any key is held or it
        /// still rolls.</summary>
        void Drive(Session s, NetMessage op)
        {
            BattleUnit u = PlayerOf(s)?.Unit;
            ServerVehicle v = u?.Mount;
            if (v == null || !u.Standing || u.Seat != Defines.VEHICLE_SEAT_DRIVER || u.Battle.Phase != BattlePhase.Running) return;
            bool on = op == NetMessage.MSG_DRIVE_FORWARD_START || op == NetMessage.MSG_DRIVE_BACK_START || op == NetMessage.MSG_DRIVE_LEFT_START
                || op == NetMessage.MSG_DRIVE_RIGHT_START;
            if (op <= NetMessage.MSG_DRIVE_FORWARD_END) v.Forward = on;
            else if (op <= NetMessage.MSG_DRIVE_BACK_END) v.Back = on;
            else if (op <= NetMessage.MSG_DRIVE_LEFT_END) v.Left = on;
            else v.Right = on;
            Broadcast(u.Battle, new Packet(op).U32(v.Id, "vehicle"));
            if (!v.Moving)
            {
                v.Moving = true;
                Server.After(DRIVE_TICK, () => DriveStep(u.Battle, v));
            }
        }

        /// <summary>One step: the engine's power (a tenth of it, in m/s²) speeds it up to the top speed forward or back,
        /// the damping slows it when no key is held; it turns at its turn speed (scaled by its speed up to 5 m/s) and
        /// moves on its heading; its riders ride along; the status goes to all.</summary>
        void DriveStep(ServerBattle b, ServerVehicle v)
        {
            VehicleData d = v.Data;
            float dt = DRIVE_TICK;
            if (b.Phase != BattlePhase.Running) { v.Moving = false; return; }
            Settle(v);
            if (v.Forward && !v.Back) v.Speed = Mathf.Min(d.mMaxForwardSpeed, v.Speed + d.mEngineForwardPower * 0.1f * dt);
            else if (v.Back && !v.Forward) v.Speed = Mathf.Max(-d.mMaxBackSpeed, v.Speed - d.mEngineBackPower * 0.1f * dt);
            else v.Speed = Mathf.MoveTowards(v.Speed, 0f, (d.mEngineBackPower * 0.1f + d.mBaseDamping * Mathf.Abs(v.Speed)) * dt);
            float turn = (v.Right ? 1f : 0f) - (v.Left ? 1f : 0f);
            v.Yaw = Mathf.Repeat(v.Yaw + turn * d.mMaxTurnSpeed * Mathf.Clamp(v.Speed / 5f, -1f, 1f) * dt, 360f);
            v.Position += v.Rotation * Vector3.forward * v.Speed * dt;
            for (ushort i = 0; i < v.Seats.Length; i++)
                if (v.Seats[i] != null) v.Seats[i].Position = v.Point(v.Collision.mSeats[i]);
            Broadcast(b, new Packet(NetMessage.MSG_VEHICLES_STATUS).U16(1).U32(v.Id, "vehicle").VehicleStatus(v), null, true);
            v.Moving = v.Speed != 0f || v.Forward || v.Back || v.Left || v.Right;
            if (v.Moving) Server.After(DRIVE_TICK, () => DriveStep(b, v));
        }
    }

    public static class VehicleRecords
    {
        /// <summary>VehicleStatus: position, rotation w x y z, speed.</summary>
        public static Packet VehicleStatus(this Packet p, ServerVehicle v)
        {
            Quaternion q = v.Rotation;
            return p.Begin("Status", v.Position.x.ToString("0.0") + "," + v.Position.z.ToString("0.0")).F32(v.Position.x).F32(v.Position.y).F32(v.Position.z)
                .F32(q.w).F32(q.x).F32(q.y).F32(q.z).F32(v.Speed).End();
        }

        /// <summary>u32 id, u32 kind, VehicleStats (its skin), VehicleStatus.</summary>
        public static Packet Vehicle(this Packet p, ServerVehicle v)
        {
            p.Begin("Vehicle", v.Id + ":" + v.Data.mKind).U32(v.Id).U32(v.Data.mKind).Bool(v.Skin != null);
            if (v.Skin != null) p.SkinStats(v.Skin);
            return p.VehicleStatus(v).End();
        }
    }
}
