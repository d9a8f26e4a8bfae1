/*
 * Builds an outgoing packet. The constructor and Clear reserve a zeroed length header, the Push
 * overloads append values in BinaryWriter's little-endian form, and UpdateHeader writes the total
 * byte count, header included, into that header once the content is complete.
 */
using System.IO;
using System.Text;

namespace CS {
    public class NetPacket : NetBuffer {

        /// <summary>
        /// 网络包头大小
        /// </summary>
        public static int NetPacketHeaderSize = 2;

        public NetPacket() {
            byte[] header = new byte[NetPacketHeaderSize];
            Push(header, NetPacketHeaderSize);
        }

        /// <summary>
        /// This hides rather than overrides the base method, so a Clear called through a NetBuffer
        /// reference drops the header as well.
        /// </summary>
        public new void Clear() {
            base.Clear();

            byte[] header = new byte[NetPacketHeaderSize];
            Push(header, NetPacketHeaderSize);
        }

        /// <summary>
        /// A bool takes one byte; each overload writes through a buffer of exactly sizeof(type)
        /// bytes.
        /// </summary>
        public void Push(bool v) {
            int len = sizeof(bool);
            byte[] buffer = new byte[len];

            MemoryStream ms = new MemoryStream(buffer);
            BinaryWriter bw = new BinaryWriter(ms);
            bw.Write(v);
            bw.Close();
            ms.Close();

            Push(buffer, len);
        }

        public void Push(ushort v) {
            int len = sizeof(ushort);
            byte[] buffer = new byte[len];

            MemoryStream ms = new MemoryStream(buffer);
            BinaryWriter bw = new BinaryWriter(ms);
            bw.Write(v);
            bw.Close();
            ms.Close();

            Push(buffer, len);
        }

        public void Push(uint v) {
            int len = sizeof(uint);
            byte[] buffer = new byte[len];

            MemoryStream ms = new MemoryStream(buffer);
            BinaryWriter bw = new BinaryWriter(ms);
            bw.Write(v);
            bw.Close();
            ms.Close();

            Push(buffer, len);
        }

        public void Push(ulong v) {
            int len = sizeof(ulong);
            byte[] buffer = new byte[len];

            MemoryStream ms = new MemoryStream(buffer);
            BinaryWriter bw = new BinaryWriter(ms);
            bw.Write(v);
            bw.Close();
            ms.Close();

            Push(buffer, len);
        }

        public void Push(long v) {
            int len = sizeof(long);
            byte[] buffer = new byte[len];

            MemoryStream ms = new MemoryStream(buffer);
            BinaryWriter bw = new BinaryWriter(ms);
            bw.Write(v);
            bw.Close();
            ms.Close();

            Push(buffer, len);
        }

        public void Push(float v) {
            int len = sizeof(float);
            byte[] buffer = new byte[len];

            MemoryStream ms = new MemoryStream(buffer);
            BinaryWriter bw = new BinaryWriter(ms);
            bw.Write(v);
            bw.Close();
            ms.Close();

            Push(buffer, len);
        }

        /// <summary>
        /// Strings go out as UTF-16 little-endian preceded by their byte count as a ushort; for
        /// example "ab" gives the prefix 4 followed by four bytes.
        /// </summary>
        public void Push(string v) {
            byte[] buffer = Encoding.Unicode.GetBytes(v);
            int len = buffer.Length;

            Push((ushort)len);
            Push(buffer, len);
        }

        /// <summary>
        /// Same layout with a named encoding; Encoding.GetEncoding throws for a name it does not
        /// know.
        /// </summary>
        public void Push(string v, string e) {
            byte[] buffer = Encoding.GetEncoding(e).GetBytes(v);
            int len = buffer.Length;

            Push((ushort)len);
            Push(buffer, len);
        }

        /// <summary>
        /// Call after the last Push, because the header takes mSize at that moment: for example 2
        /// header bytes plus a uint and a ushort give 8.
        /// </summary>
        public void UpdateHeader() {
            MemoryStream ms = new MemoryStream(mBuffer);
            BinaryWriter bw = new BinaryWriter(ms);
            bw.Write((ushort)mSize);
            bw.Close();
            ms.Close();
        }
    }
}
