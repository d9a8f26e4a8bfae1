/*
 * A two-part identifier made of a 16-bit main value and a 32-bit sub value that compares by value
 * rather than by reference. Equals, == and != all look only at those two fields, and so does
 * GetHashCode, so two separately built instances with matching parts count as equal. Read fills
 * both parts from a binary stream, main first.
 */
using System.IO;

namespace CS
{
	public class DUID
	{
		protected ushort mMain;
		protected uint mSub;

		public DUID()
		{
			this.mMain = 0;
			this.mSub = 0;
			return;
		}

		public DUID(ushort m, uint s)
		{
			this.mMain = m;
			this.mSub = s;
			return;
		}

		public ushort GetMain()
		{
			return this.mMain;
		}

		public void SetMain(ushort m)
		{
			this.mMain = m;
			return;
		}

		public uint GetSub()
		{
			return this.mSub;
		}

		public void SetSub(uint s)
		{
			this.mSub = s;
			return;
		}

		public override bool Equals(object o)
		{
			if (o == null)
			{
				return false;
			}
			CS.DUID other = o as CS.DUID;
			if (object.ReferenceEquals(other, null))
			{
				return false;
			}
			return this.mMain == other.mMain && this.mSub == other.mSub;
		}

		public bool Equals(CS.DUID d)
		{
			if (object.ReferenceEquals(d, null))
			{
				return false;
			}
			return this.mMain == d.mMain && this.mSub == d.mSub;
		}

		public override int GetHashCode()
		{
			int mainHash = this.mMain.GetHashCode();
			int subHash = this.mSub.GetHashCode();
			// XOR of the two part hashes. Different identifiers can collide: main 1 with sub 1
			// hashes to 1^1 = 0, the same as main 0 with sub 0. That only slows hashed lookups and
			// never makes them wrong.
			return (mainHash ^ subHash);
		}

		public static bool operator ==(CS.DUID a, CS.DUID b)
		{
			// The reference check comes first, so two nulls or the same object compare equal
			// before any field is read.
			if (object.ReferenceEquals(a, b))
			{
				return true;
			}
			if (object.ReferenceEquals(a, null) || object.ReferenceEquals(b, null))
			{
				return false;
			}
			return a.mMain == b.mMain && a.mSub == b.mSub;
		}

		public static bool operator !=(CS.DUID a, CS.DUID b)
		{
			return !(a == b);
		}

		public void Read(System.IO.BinaryReader br)
		{
			// Consumes six bytes, a UInt16 then a UInt32, in stream order.
			this.mMain = br.ReadUInt16();
			this.mSub = br.ReadUInt32();
			return;
		}
	}
}
