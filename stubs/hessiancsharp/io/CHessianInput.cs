// Stand-in for HessianCSharp hessiancsharp.io.CHessianInput: Hessian 1.0 reader of calls and replies into the expected C# types.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

namespace hessiancsharp.io
{
	public class CHessianInput
	{
		private static readonly ConcurrentDictionary<string, Type> types = new ConcurrentDictionary<string, Type>();
		private readonly Stream stream;
		private readonly List<object> refs = new List<object>();

		public CHessianInput(Stream stream)
		{
			this.stream = new BufferedStream(stream);
		}

		// Reads a call to a method of the service type (looked up by name), with its arguments as the parameter types.
		public MethodInfo ReadCall(Type service, out object[] args)
		{
			Expect('c');
			Read();
			Read();
			// No header ('H') may stand between the version and 'm' here, although Hessian 1.0
			// allows headers there and the library reads them.
			Expect('m');
			string name = ReadChars(Read() << 8 | Read());
			MethodInfo method = service.GetMethod(name) ?? throw new MissingMethodException(service.FullName, name);
			ParameterInfo[] parameters = method.GetParameters();
			args = new object[parameters.Length];
			for (int i = 0; i < args.Length; i++)
			{
				args[i] = ReadObject(Read(), parameters[i].ParameterType);
			}
			Expect('z');
			return method;
		}

		internal object ReadReply(Type expected)
		{
			Expect('r');
			Read();
			Read();
			// A reply header ('H') is not skipped here: it reaches ReadObject as an unknown tag
			// and throws, while Hessian 1.0 replies may carry headers before the value.
			int tag = Read();
			if (tag == 'f')
			{
				var fault = new Dictionary<string, object>();
				for (tag = Read(); tag != 'z'; tag = Read())
				{
					fault[(string)ReadObject(tag, typeof(string))] = ReadObject(Read(), typeof(object));
				}
				fault.TryGetValue("code", out object code);
				fault.TryGetValue("message", out object message);
				throw new InvalidOperationException("Hessian fault " + code + ": " + message);
			}
			object value = ReadObject(tag, expected == typeof(void) ? typeof(object) : expected);
			Expect('z');
			return value;
		}

		private object ReadObject(int tag, Type expected)
		{
			Type type = Nullable.GetUnderlyingType(expected) ?? expected;
			switch (tag)
			{
				case 'N': return type == expected && type.IsValueType ? Activator.CreateInstance(type) : null;
				case 'T': return true;
				case 'F': return false;
				case 'I': return Number(ReadInt32(), type);
				case 'L': return Number(ReadInt64(), type);
				case 'D': return Number(BitConverter.Int64BitsToDouble(ReadInt64()), type);
				case 'd': return DateTime.UnixEpoch.AddTicks(ReadInt64() * TimeSpan.TicksPerMillisecond).ToLocalTime();
				case 'S':
				case 's':
					var s = new StringBuilder();
					for (; ; tag = Read())
					{
						s.Append(ReadChars(Read() << 8 | Read()));
						if (tag == 'S') return s.ToString();
					}
				case 'B':
				case 'b':
					var bytes = new MemoryStream();
					for (; ; tag = Read())
					{
						var chunk = new byte[Read() << 8 | Read()];
						stream.ReadExactly(chunk);
						bytes.Write(chunk);
						if (tag == 'B') return bytes.ToArray();
					}
				case 'V': return ReadList(type);
				case 'M': return ReadMap(type);
				case 'R': return refs[ReadInt32()];
				default: throw new InvalidDataException("Hessian: unexpected tag 0x" + tag.ToString("x2"));
			}
		}

		private static object Number(object value, Type type)
		{
			if (type == typeof(object)) return value;
			return type.IsEnum ? Enum.ToObject(type, value) : Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
		}

		private object ReadList(Type type)
		{
			// A list's optional 't' type is not read here, so a list sent with one throws on the
			// 't' tag, where a Hessian 1.0 reader takes the type and reads on.
			int tag = Read();
			if (tag == 'l')
			{
				ReadInt32();
				tag = Read();
			}
			Type element = type.IsArray ? type.GetElementType() : type.GetInterfaces().Append(type)
				.FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>))?.GetGenericArguments()[0] ?? typeof(object);
			var list = (IList)(type.IsArray || type.IsAbstract || type == typeof(object) ? Activator.CreateInstance(typeof(List<>).MakeGenericType(element)) : New(type));
			int index = refs.Count;
			refs.Add(list);
			for (; tag != 'z'; tag = Read())
			{
				list.Add(ReadObject(tag, element));
			}
			if (!type.IsArray) return list;
			Array array = Array.CreateInstance(element, list.Count);
			list.CopyTo(array, 0);
			refs[index] = array;
			return array;
		}

		private object ReadMap(Type type)
		{
			int tag = Read();
			if (tag == 't')
			{
				type = Resolve(ReadChars(Read() << 8 | Read()), type);
				tag = Read();
			}
			object obj = New(type);
			refs.Add(obj);
			List<KeyValuePair<string, FieldInfo>> fields = CHessianOutput.Fields(type);
			for (; tag != 'z'; tag = Read())
			{
				var key = (string)ReadObject(tag, typeof(string));
				FieldInfo field = fields.Find(f => f.Key == key).Value;
				object value = ReadObject(Read(), field?.FieldType ?? typeof(object));
				field?.SetValue(obj, value);
			}
			return obj;
		}

		// The class named on the wire if it is loaded and fits the expected type, else the expected type.
		private static Type Resolve(string name, Type expected)
		{
			if (name.Length == 0 || expected.FullName == name) return expected;
			if (!types.TryGetValue(name, out Type found))
			{
				found = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null);
				if (found != null) types[name] = found;
			}
			return found != null && expected.IsAssignableFrom(found) ? found : expected;
		}

		private static object New(Type type)
		{
			return type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
				? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type);
		}

		private string ReadChars(int length)
		{
			var s = new StringBuilder(length);
			while (s.Length < length)
			{
				int b = Read();
				if (b < 0x80) s.Append((char)b);
				else if (b < 0xe0) s.Append((char)((b & 0x1f) << 6 | Read() & 0x3f));
				else if (b < 0xf0) s.Append((char)((b & 0x0f) << 12 | (Read() & 0x3f) << 6 | Read() & 0x3f));
				else s.Append(char.ConvertFromUtf32((b & 0x07) << 18 | (Read() & 0x3f) << 12 | (Read() & 0x3f) << 6 | Read() & 0x3f));
			}
			return s.ToString();
		}

		private void Expect(char tag)
		{
			int b = Read();
			if (b != tag) throw new InvalidDataException("Hessian: expected '" + tag + "', got 0x" + b.ToString("x2"));
		}

		private int Read()
		{
			int b = stream.ReadByte();
			return b >= 0 ? b : throw new EndOfStreamException();
		}

		private int ReadInt32()
		{
			return Read() << 24 | Read() << 16 | Read() << 8 | Read();
		}

		private long ReadInt64()
		{
			return (long)ReadInt32() << 32 | (uint)ReadInt32();
		}
	}
}
