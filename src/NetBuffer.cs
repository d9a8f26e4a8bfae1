/*
 * A growable byte queue: Push appends bytes at the end, Pop discards bytes from the front, and
 * Size counts the valid bytes, which can be fewer than the length of the Base array.
 */
using System;

namespace CS {
    public class NetBuffer {
        protected int mSize = 0;
        protected byte[] mBuffer = new byte[0];

        public NetBuffer() {
        }

        public byte[] Base {
            get {
                return mBuffer;
            }
        }

        public int Size {
            get {
                return mSize;
            }
        }

        public void Clear() {
            mBuffer = new byte[0];
            mSize = 0;
        }

        public void Push(byte[] bytes, int len) {
            int size = mSize + len;
            // Storage grows to exactly the needed size, so each Push that outgrows it copies the
            // whole buffer.
            if (size > mBuffer.Length) {
                byte[] buf = new byte[size];
                Buffer.BlockCopy(mBuffer, 0, buf, 0, mSize);
                mBuffer = buf;
            }
            Buffer.BlockCopy(bytes, 0, mBuffer, mSize, len);
            mSize = size;
        }

        public void Pop(int len) {
            len = Math.Min(len, mSize);
            int size = mSize - len;
            // Example: with Size 10, Pop(4) shifts bytes 4 to 9 down to 0 to 5 and leaves Size 6;
            // a length above Size is clamped and empties the buffer.
            Buffer.BlockCopy(mBuffer, len, mBuffer, 0, size);
            mSize = size;
        }
    }
}
