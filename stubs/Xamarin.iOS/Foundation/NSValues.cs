// Stand-in for Xamarin.iOS Foundation value classes: NSString, NSNumber, NSDate, NSData, NSUrl, NSError, NSIndexPath and friends, holding plain .NET values.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Foundation
{
	/// <summary>
	/// Wraps plain .NET values in Foundation types. NSNumber keeps the boxed value and compares by
	/// its double value, so true equals 1. NSDate stores seconds since 2001-01-01 UTC and converts
	/// to and from DateTime through that reference. NSData copies arrays in and out; Bytes makes an
	/// unmanaged copy on first read, which Dispose or the finalizer frees. NSString.CreateNative
	/// keeps the new string in a static table until ReleaseNative, so the object stays alive while
	/// the handle is in use.
	/// </summary>
	public enum NSComparisonResult { Ascending = -1, Same = 0, Descending = 1 }

	[Flags]
	public enum NSStringCompareOptions { CaseInsensitiveSearch = 1, LiteralSearch = 2, BackwardsSearch = 4, AnchoredSearch = 8, NumericSearch = 64 }

	public struct NSRange
	{
		public nint Location;
		public nint Length;
		public NSRange(nint location, nint length) { Location = location; Length = length; }
	}

	public class NSCoder : NSObject { }

	public class NSString : NSObject
	{
		static readonly Dictionary<IntPtr, NSString> natives = new Dictionary<IntPtr, NSString>();
		readonly string value;

		public NSString(string str) { value = str ?? throw new ArgumentNullException(nameof(str)); }

		public static implicit operator string(NSString s) => s?.value;
		public static explicit operator NSString(string s) => s == null ? null : new NSString(s);

		public nint Length => value.Length;
		public override string Description => value;
		public override string ToString() => value;
		public override bool Equals(NSObject other) => other is NSString s && s.value == value;
		public override int GetHashCode() => value.GetHashCode();

		public NSComparisonResult Compare(NSString other, NSStringCompareOptions options)
		{
			var ignoreCase = (options & NSStringCompareOptions.CaseInsensitiveSearch) != 0;
			int r = (options & NSStringCompareOptions.NumericSearch) != 0
				? NumericCompare(value, other.value, ignoreCase)
				: string.Compare(value, other.value, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
			return r < 0 ? NSComparisonResult.Ascending : r > 0 ? NSComparisonResult.Descending : NSComparisonResult.Same;
		}

		// Runs of digits compare by their numeric value, the rest character by character.
		static int NumericCompare(string a, string b, bool ignoreCase)
		{
			int i = 0, j = 0;
			while (i < a.Length && j < b.Length)
			{
				if (char.IsDigit(a[i]) && char.IsDigit(b[j]))
				{
					int si = i, sj = j;
					while (i < a.Length && char.IsDigit(a[i])) i++;
					while (j < b.Length && char.IsDigit(b[j])) j++;
					var na = a.Substring(si, i - si).TrimStart('0');
					var nb = b.Substring(sj, j - sj).TrimStart('0');
					int c = na.Length != nb.Length ? na.Length.CompareTo(nb.Length) : string.CompareOrdinal(na, nb);
					if (c != 0) return c;
				}
				else
				{
					char ca = ignoreCase ? char.ToUpperInvariant(a[i]) : a[i];
					char cb = ignoreCase ? char.ToUpperInvariant(b[j]) : b[j];
					if (ca != cb) return ca.CompareTo(cb);
					i++; j++;
				}
			}
			return (a.Length - i).CompareTo(b.Length - j);
		}

		public static IntPtr CreateNative(string str)
		{
			if (str == null) return IntPtr.Zero;
			var s = new NSString(str);
			lock (natives) natives[s.Handle] = s;
			return s.Handle;
		}

		public static void ReleaseNative(IntPtr handle)
		{
			lock (natives) natives.Remove(handle);
		}

		public static string FromHandle(IntPtr handle) => (Lookup(handle) as NSString)?.value;
	}

	public class NSValue : NSObject { }

	public class NSNumber : NSValue
	{
		internal readonly object Value;

		public NSNumber(bool value) { Value = value; }
		public NSNumber(int value) { Value = value; }
		public NSNumber(long value) { Value = value; }
		public NSNumber(float value) { Value = value; }
		public NSNumber(double value) { Value = value; }

		public bool BoolValue => Value is bool b ? b : Convert.ToDouble(Value, CultureInfo.InvariantCulture) != 0;
		public double DoubleValue => Value is bool b ? (b ? 1 : 0) : Convert.ToDouble(Value, CultureInfo.InvariantCulture);

		public override string Description => Value is bool b ? (b ? "1" : "0") : Convert.ToString(Value, CultureInfo.InvariantCulture);
		public override bool Equals(NSObject other) => other is NSNumber n && n.DoubleValue == DoubleValue;
		public override int GetHashCode() => DoubleValue.GetHashCode();
	}

	public struct NSDecimal
	{
		internal decimal Value;
		NSDecimal(decimal value) { Value = value; }
		public static explicit operator NSDecimal(float value) => new NSDecimal((decimal)value);
		public override string ToString() => Value.ToString(CultureInfo.InvariantCulture);
	}

	public class NSDecimalNumber : NSNumber
	{
		readonly NSDecimal value;
		public NSDecimalNumber(NSDecimal value) : base((double)value.Value) { this.value = value; }
		public override string Description => value.ToString();
	}

	public class NSDate : NSObject
	{
		static readonly DateTime reference = new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		public double SecondsSinceReferenceDate { get; }

		public NSDate() : this((DateTime.UtcNow - reference).TotalSeconds) { }
		internal NSDate(double secondsSinceReferenceDate) { SecondsSinceReferenceDate = secondsSinceReferenceDate; }

		public static NSDate Now => new NSDate();
		internal NSDate AddSeconds(double seconds) => new NSDate(SecondsSinceReferenceDate + seconds);

		// Unspecified kinds are taken as local time.
		public static explicit operator NSDate(DateTime dt) =>
			new NSDate(((dt.Kind == DateTimeKind.Utc ? dt : DateTime.SpecifyKind(dt, DateTimeKind.Local).ToUniversalTime()) - reference).TotalSeconds);

		public static explicit operator DateTime(NSDate d) => reference.AddSeconds(d.SecondsSinceReferenceDate);

		public override string Description => ((DateTime)this).ToString("yyyy-MM-dd HH:mm:ss +0000", CultureInfo.InvariantCulture);
		public override bool Equals(NSObject other) => other is NSDate d && d.SecondsSinceReferenceDate == SecondsSinceReferenceDate;
		public override int GetHashCode() => SecondsSinceReferenceDate.GetHashCode();
	}

	public class NSData : NSObject
	{
		internal byte[] Data;
		IntPtr native;

		public NSData() { Data = new byte[0]; }
		internal NSData(byte[] data) { Data = data; }

		public static NSData FromArray(byte[] buffer) => new NSData((byte[])buffer.Clone());
		public static NSData FromString(string s) => new NSData(Encoding.UTF8.GetBytes(s));
		public static NSData FromFile(string path) => File.Exists(path) ? new NSData(File.ReadAllBytes(path)) : null;

		public nuint Length => (nuint)Data.Length;
		public byte[] ToArray() => (byte[])Data.Clone();

		public IntPtr Bytes
		{
			get
			{
				if (native == IntPtr.Zero && Data.Length > 0)
				{
					native = Marshal.AllocHGlobal(Data.Length);
					Marshal.Copy(Data, 0, native, Data.Length);
				}
				return native;
			}
		}

		public override string ToString() => Encoding.UTF8.GetString(Data);
		public override string Description =>
			"<" + string.Join(" ", Enumerable.Range(0, (Data.Length + 3) / 4).Select(i => Convert.ToHexString(Data, i * 4, Math.Min(4, Data.Length - i * 4)).ToLowerInvariant())) + ">";

		protected override void Dispose(bool disposing)
		{
			if (native != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(native);
				native = IntPtr.Zero;
			}
			base.Dispose(disposing);
		}

		~NSData() { Dispose(false); }
	}

	public class NSUrl : NSObject
	{
		public NSUrl(string urlString) { AbsoluteString = urlString; }
		public NSUrl(string path, bool isDir) { AbsoluteString = new Uri(System.IO.Path.GetFullPath(path)).AbsoluteUri + (isDir && !path.EndsWith("/") ? "/" : ""); }

		public string AbsoluteString { get; }
		public string Path => Uri.TryCreate(AbsoluteString, UriKind.Absolute, out var u) ? Uri.UnescapeDataString(u.AbsolutePath) : AbsoluteString;
		public override string Description => AbsoluteString;
	}

	public class NSUrlRequest : NSObject
	{
		public NSUrlRequest(NSUrl url) { Url = url; }
		public NSUrl Url { get; }
	}

	public class NSError : NSObject
	{
		public NSError(NSString domain, nint code) : this(domain, code, null) { }
		public NSError(NSString domain, nint code, NSDictionary userInfo)
		{
			Domain = domain;
			Code = code;
			this.userInfo = userInfo ?? new NSDictionary();
		}

		readonly NSDictionary userInfo;
		public string Domain { get; }
		public nint Code { get; }
		public string LocalizedDescription => userInfo["NSLocalizedDescription"]?.ToString() ?? "The operation couldn't be completed. (" + Domain + " error " + Code + ".)";
		public string LocalizedFailureReason => userInfo["NSLocalizedFailureReason"]?.ToString();
		public override string Description => "Error Domain=" + Domain + " Code=" + Code + " \"" + LocalizedDescription + "\"";
	}

	public class NSErrorException : Exception
	{
		public NSErrorException(NSError error) : base(error.LocalizedDescription) { Error = error; }
		public NSError Error { get; }
	}

	public class NSIndexPath : NSObject
	{
		NSIndexPath(nint row, nint section) { Row = row; Section = section; }
		public static NSIndexPath FromRowSection(nint row, nint section) => new NSIndexPath(row, section);
		public nint Row { get; }
		public nint Section { get; }
		public override bool Equals(NSObject other) => other is NSIndexPath p && p.Row == Row && p.Section == Section;
		public override int GetHashCode() => Row * 7919 + Section;
		public override string Description => "<NSIndexPath: {" + Section + ", " + Row + "}>";
	}
}
