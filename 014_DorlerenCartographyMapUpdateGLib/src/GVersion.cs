/*
 * Represents a two-part version number, major then minor, with ordering, equality, hashing and
 * text form all driven by those two integers. Comparison orders by the major part and only falls
 * back to the minor part on a tie. The < and > operators and the object overloads delegate to
 * CompareTo(GVersion), where null ranks below any version. Serialize and Deserialize use matching
 * child element names, so a written version can be read back.
 */
using System;
using System.Xml.Linq;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Serialization;

namespace Dorleren.Cartography.MapUpdate.GLib
{
	public class GVersion: IEquatable<GVersion>, IComparable, IComparable<GVersion>, IGSerializable, IGLoggable
	{
		#region Public members

		#region Accessors

		public int MajorPart { get; set; }

		public int MinorPart { get; set; }

		#endregion

		#region Operators

		public static bool operator <(GVersion left, GVersion right)
		{
			// A null left is less than any non-null right, but null < null is false.
			if( left == null )
			{
				return null != right;
			}
			return left.CompareTo(right) < 0;
		}

		public static bool operator >(GVersion left, GVersion right)
		{
			// A null left is never greater, while a non-null left against a null right is greater
			// because CompareTo returns 1.
			if( left == null )
			{
				return false;
			}
			return left.CompareTo(right) > 0;
		}

		#endregion

		#region Construction

		public GVersion()
		{
			this.MajorPart = 0;
			this.MinorPart = 0;
		}

		public GVersion(int majorPart, int minorPart)
		{
			this.MajorPart = majorPart;
			this.MinorPart = minorPart;
		}

		public GVersion(GVersion other)
		{
			this.MajorPart = other.MajorPart;
			this.MinorPart = other.MinorPart;
		}

		#endregion

		#region IGSerializable

		public XElement Serialize(string elementName)
		{
			return new XElement(elementName)
					.AddElement("MajorPart", this.MajorPart)
					.AddElement("MinorPart", this.MinorPart);
		}

		public void Deserialize(XElement xml)
		{
			// Reads the same element names that Serialize writes.
			this.MajorPart = xml.ParseElementAnyNS<int>("MajorPart");
			this.MinorPart = xml.ParseElementAnyNS<int>("MinorPart");
		}

		#endregion

		#region IGLoggable

		public void Log(GLogWriter writer)
		{
			writer.Log(this.MajorPart, "MajorPart");
			writer.Log(this.MinorPart, "MinorPart");
		}

		#endregion

		#region Frameworks

		public override bool Equals(object other)
		{
			// Non-GVersion objects become null here, so they compare unequal.
			return Equals(other as GVersion);
		}

		public bool Equals(GVersion other)
		{
			if( other != null )
			{
				if( this.MajorPart.Equals(other.MajorPart) )
				{
					return this.MinorPart.Equals(other.MinorPart);
				}
			}
			return false;
		}

		public int CompareTo(object other)
		{
			return CompareTo(other as GVersion);
		}

		public int CompareTo(GVersion other)
		{
			// Null sorts before every version.
			if (other == null)
			{
				return 1;
			}
			// The major part decides first, so comparing 1.9 with 2.0 gives -1 without looking at
			// the minor parts.
			int ret = this.MajorPart.CompareTo(other.MajorPart);
			if (ret == 0)
			{
				ret = this.MinorPart.CompareTo(other.MinorPart);
			}
			return ret;
		}

		public override int GetHashCode() 
		{
			const int HashingBase = 31;
			const int HashingMultiplier = 1;

			int ret = HashingMultiplier;
			// Int hashes are the values themselves, so 1.2 hashes to 31*(31*1+1)+2 = 994;
			// unchecked lets large parts wrap instead of throwing.
			ret = unchecked(HashingBase * ret + this.MajorPart.GetHashCode());
			ret = unchecked(HashingBase * ret + this.MinorPart.GetHashCode());
			return ret;
		}

		public override string ToString() 
		{
			// For example, major 1 and minor 2 give "1.2".
			return String.Format("{0}.{1}", this.MajorPart, this.MinorPart);
		}

		#endregion
		#endregion
	}
}
