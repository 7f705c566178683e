// Stand-in for Xamarin.iOS System.nfloat: the native float as a plain struct over a double.
using System.Globalization;

namespace System
{
	public struct nfloat : IComparable<nfloat>, IEquatable<nfloat>
	{
		/// <summary>
		/// Always a double in this stub, whereas Xamarin's nfloat holds a 32-bit float in 32-bit
		/// processes and a double only in 64-bit ones.
		/// </summary>
		readonly double v;

		public nfloat(float value) { v = value; }
		public nfloat(double value) { v = value; }

		public static implicit operator nfloat(int value) => new nfloat((double)value);
		public static implicit operator nfloat(long value) => new nfloat((double)value);
		public static implicit operator nfloat(float value) => new nfloat((double)value);
		public static explicit operator nfloat(double value) => new nfloat(value);
		public static implicit operator double(nfloat value) => value.v;
		public static explicit operator float(nfloat value) => (float)value.v;
		public static explicit operator int(nfloat value) => (int)value.v;
		public static explicit operator long(nfloat value) => (long)value.v;

		public static nfloat operator +(nfloat a, nfloat b) => new nfloat(a.v + b.v);
		public static nfloat operator -(nfloat a, nfloat b) => new nfloat(a.v - b.v);
		public static nfloat operator *(nfloat a, nfloat b) => new nfloat(a.v * b.v);
		public static nfloat operator /(nfloat a, nfloat b) => new nfloat(a.v / b.v);
		public static nfloat operator -(nfloat a) => new nfloat(-a.v);
		public static bool operator ==(nfloat a, nfloat b) => a.v == b.v;
		public static bool operator !=(nfloat a, nfloat b) => a.v != b.v;
		public static bool operator <(nfloat a, nfloat b) => a.v < b.v;
		public static bool operator >(nfloat a, nfloat b) => a.v > b.v;
		public static bool operator <=(nfloat a, nfloat b) => a.v <= b.v;
		public static bool operator >=(nfloat a, nfloat b) => a.v >= b.v;

		public int CompareTo(nfloat other) => v.CompareTo(other.v);
		public bool Equals(nfloat other) => v == other.v;
		public override bool Equals(object obj) => obj is nfloat f && f.v == v;
		public override int GetHashCode() => v.GetHashCode();
		public override string ToString() => v.ToString(CultureInfo.CurrentCulture);
	}
}
