// Stand-in for the game servers' packet codec (no server code exists here): replies are built on the client's own
// NetPacket (u16 total length, u16 opcode, little-endian body) and requests are read as the client writes them.
// Both keep a short "name=value" summary of the top-level fields for the message log.
using System;
using System.IO;
using System.Text;
using CS;

namespace GameServer
{
    /// <summary>An outgoing message. Methods are named by wire type (no overloads, so an int never widens to i64).</summary>
    public sealed class Packet
    {
        public readonly NetMessage Id;
        readonly NetPacket mPacket = new NetPacket();
        readonly StringBuilder mFields = new StringBuilder();
        int mDepth;

        public Packet(NetMessage id)
        {
            Id = id;
            mPacket.Push((ushort)id);
        }

        public string Fields => mFields.ToString();

        public Packet Bool(bool v, string name = null) { mPacket.Push(v); return Note(name, v ? 1 : 0); }
        public Packet U16(ushort v, string name = null) { mPacket.Push(v); return Note(name, v); }
        public Packet U32(uint v, string name = null) { mPacket.Push(v); return Note(name, v); }
        public Packet I32(int v, string name = null) { mPacket.Push((uint)v); return Note(name, v); }
        public Packet U64(ulong v, string name = null) { mPacket.Push(v); return Note(name, v); }
        public Packet I64(long v, string name = null) { mPacket.Push(v); return Note(name, v); }
        public Packet F32(float v, string name = null) { mPacket.Push(v); return Note(name, v); }
        public Packet Ec(NetErrorCode v) { mPacket.Push((ushort)v); return Note("ec", v); }

        /// <summary>str: u16 byte count + UTF-16LE (NetPacket.Push(string)).</summary>
        public Packet Str(string v, string name = null) { mPacket.Push(v ?? string.Empty); return Note(name, "\"" + v + "\""); }

        /// <summary>astr: u16 length + ASCII (host addresses).</summary>
        public Packet AStr(string v, string name = null) { mPacket.Push(v ?? string.Empty, "us-ascii"); return Note(name, v); }

        /// <summary>wstr[max+1]: a fixed block of max+1 UTF-16 units, zero-padded (text cut at max units).</summary>
        public Packet WStr(string v, int max, string name = null)
        {
            byte[] b = new byte[(max + 1) * 2];
            v = v ?? string.Empty;
            Encoding.Unicode.GetBytes(v, 0, Math.Min(v.Length, max), b, 0);
            mPacket.Push(b, b.Length);
            return Note(name, "\"" + v + "\"");
        }

        /// <summary>Records call Begin/End around their fields: the log shows "Name{label}" instead of every field.</summary>
        public Packet Begin(string record, object label = null)
        {
            if (mDepth++ == 0) Append(record + "{" + label + "}");
            return this;
        }

        public Packet End() { mDepth--; return this; }

        public byte[] ToBytes()
        {
            mPacket.UpdateHeader();
            byte[] b = new byte[mPacket.Size];
            Buffer.BlockCopy(mPacket.Base, 0, b, 0, b.Length);
            return b;
        }

        Packet Note(string name, object v)
        {
            if (mDepth == 0) Append(name == null ? Convert.ToString(v) : name + "=" + v);
            return this;
        }

        void Append(string s)
        {
            if (mFields.Length > 240) return;
            if (mFields.Length > 0) mFields.Append(' ');
            mFields.Append(mFields.Length + s.Length > 240 ? "..." : s);
        }
    }

    /// <summary>An incoming message body (after len and opcode), read in the client's push order.</summary>
    public sealed class Reader
    {
        readonly BinaryReader mBr;
        readonly StringBuilder mFields = new StringBuilder();

        public Reader(byte[] packet)
        {
            mBr = new BinaryReader(new MemoryStream(packet, 4, packet.Length - 4));
        }

        public string Fields => mFields.ToString();

        public bool Bool(string name = null) { bool v = mBr.ReadBoolean(); Note(name, v); return v; }
        public ushort U16(string name = null) { ushort v = mBr.ReadUInt16(); Note(name, v); return v; }
        public uint U32(string name = null) { uint v = mBr.ReadUInt32(); Note(name, v); return v; }
        public ulong U64(string name = null) { ulong v = mBr.ReadUInt64(); Note(name, v); return v; }
        public long I64(string name = null) { long v = mBr.ReadInt64(); Note(name, v); return v; }
        public float F32(string name = null) { float v = mBr.ReadSingle(); Note(name, v); return v; }

        /// <summary>str: u16 byte count + UTF-16LE.</summary>
        public string Str(string name = null)
        {
            int n = mBr.ReadUInt16();
            byte[] b = mBr.ReadBytes(n);
            if (b.Length < n) throw new EndOfStreamException();
            string v = Encoding.Unicode.GetString(b);
            Note(name, "\"" + v + "\"");
            return v;
        }

        void Note(string name, object v)
        {
            if (name == null || mFields.Length > 240) return;
            if (mFields.Length > 0) mFields.Append(' ');
            mFields.Append(name).Append('=').Append(v);
        }
    }
}
