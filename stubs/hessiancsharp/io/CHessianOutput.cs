// Stand-in for HessianCSharp hessiancsharp.io.CHessianOutput: Hessian 1.0 writer of calls, replies and faults.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace hessiancsharp.io
{
	public class CHessianOutput
	{
		private const int CHUNK = 0x8000;
		private static readonly ConcurrentDictionary<Type, List<KeyValuePair<string, FieldInfo>>> fieldCache = new ConcurrentDictionary<Type, List<KeyValuePair<string, FieldInfo>>>();
		private readonly Stream target;
		private readonly MemoryStream buffer = new MemoryStream();
		private readonly Dictionary<object, int> refs = new Dictionary<object, int>(ReferenceEqualityComparer.Instance);

		public CHessianOutput(Stream stream)
		{
			target = stream;
		}

		internal void WriteCall(string method, object[] args)
		{
			Start('c');
			Tag('m');
			Chars(method, 0, method.Length);
			foreach (object arg in args ?? new object[0])
			{
				WriteObject(arg);
			}
			End();
		}

		public void WriteReply(object value)
		{
			Start('r');
			WriteObject(value);
			End();
		}

		public void WriteFault(string code, string message)
		{
			Start('r');
			Tag('f');
			WriteObject("code");
			WriteObject(code);
			WriteObject("message");
			WriteObject(message);
			Tag('z');
			End();
		}

		// Instance fields of the type and its base types, keyed by wire name (backing fields by property name).
		internal static List<KeyValuePair<string, FieldInfo>> Fields(Type type)
		{
			return fieldCache.GetOrAdd(type, t =>
			{
				var fields = new List<KeyValuePair<string, FieldInfo>>();
				for (Type c = t; c != null && c != typeof(object); c = c.BaseType)
				{
					foreach (FieldInfo f in c.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						string name = f.Name.StartsWith("<") ? f.Name.Substring(1, f.Name.IndexOf('>') - 1) : f.Name;
						if (!f.IsDefined(typeof(NonSerializedAttribute), false) && !fields.Exists(p => p.Key == name))
						{
							fields.Add(new KeyValuePair<string, FieldInfo>(name, f));
						}
					}
				}
				return fields;
			});
		}

		private void WriteObject(object value)
		{
			switch (value)
			{
				case null: Tag('N'); return;
				case string s: WriteString(s); return;
				case bool b: Tag(b ? 'T' : 'F'); return;
				case int i: Tag('I'); Int32(i); return;
				case Enum e: Tag('I'); Int32(Convert.ToInt32(e)); return;
				case long l: Tag('L'); Int64(l); return;
				case float f: Tag('D'); Int64(BitConverter.DoubleToInt64Bits(f)); return;
				case double d: Tag('D'); Int64(BitConverter.DoubleToInt64Bits(d)); return;
				case DateTime date: Tag('d'); Int64((date.ToUniversalTime().Ticks - DateTime.UnixEpoch.Ticks) / TimeSpan.TicksPerMillisecond); return;
				case byte[] bytes: WriteBytes(bytes); return;
			}
			// Values of types not matched above, short and byte among them, go on to be written as
			// lists or as maps of their fields, where the library writes short and byte as 'I'
			// ints.
			if (refs.TryGetValue(value, out int index))
			{
				Tag('R');
				Int32(index);
				return;
			}
			refs.Add(value, refs.Count);
			if (value is IEnumerable list)
			{
				var items = new List<object>();
				foreach (object item in list)
				{
					items.Add(item);
				}
				Tag('V');
				Tag('l');
				Int32(items.Count);
				items.ForEach(WriteObject);
			}
			else
			{
				Tag('M');
				Tag('t');
				string type = value.GetType().FullName;
				Chars(type, 0, type.Length);
				foreach (KeyValuePair<string, FieldInfo> field in Fields(value.GetType()))
				{
					WriteString(field.Key);
					WriteObject(field.Value.GetValue(value));
				}
			}
			Tag('z');
		}

		private void WriteString(string s)
		{
			int start = 0;
			for (; s.Length - start > CHUNK; start += CHUNK)
			{
				Tag('s');
				Chars(s, start, CHUNK);
			}
			Tag('S');
			Chars(s, start, s.Length - start);
		}

		private void WriteBytes(byte[] bytes)
		{
			int start = 0;
			for (; bytes.Length - start > CHUNK; start += CHUNK)
			{
				Tag('b');
				Int16(CHUNK);
				buffer.Write(bytes, start, CHUNK);
			}
			Tag('B');
			Int16(bytes.Length - start);
			buffer.Write(bytes, start, bytes.Length - start);
		}

		// Length in UTF-16 chars, then each char as 1-3 UTF-8 bytes (as Java's Hessian does).
		private void Chars(string s, int start, int length)
		{
			Int16(length);
			for (int i = start; i < start + length; i++)
			{
				char ch = s[i];
				if (ch < 0x80)
				{
					buffer.WriteByte((byte)ch);
				}
				else if (ch < 0x800)
				{
					buffer.WriteByte((byte)(0xc0 | ch >> 6));
					buffer.WriteByte((byte)(0x80 | ch & 0x3f));
				}
				else
				{
					buffer.WriteByte((byte)(0xe0 | ch >> 12));
					buffer.WriteByte((byte)(0x80 | (ch >> 6) & 0x3f));
					buffer.WriteByte((byte)(0x80 | ch & 0x3f));
				}
			}
		}

		private void Start(char tag)
		{
			Tag(tag);
			buffer.WriteByte(1);
			buffer.WriteByte(0);
		}

		private void End()
		{
			Tag('z');
			buffer.WriteTo(target);
			buffer.SetLength(0);
			target.Flush();
		}

		private void Tag(char tag)
		{
			buffer.WriteByte((byte)tag);
		}

		private void Int16(int value)
		{
			buffer.WriteByte((byte)(value >> 8));
			buffer.WriteByte((byte)value);
		}

		private void Int32(int value)
		{
			Int16(value >> 16);
			Int16(value);
		}

		private void Int64(long value)
		{
			Int32((int)(value >> 32));
			Int32((int)value);
		}
	}
}
