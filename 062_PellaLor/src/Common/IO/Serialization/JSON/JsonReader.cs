using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;

namespace PellaLor.Common.IO.Serialization.JSON
{
	/// <summary>
	/// Reads standard JSON text (RFC 8259) and hands the attributes of its objects to the
	/// objects that read themselves through <see cref="IJSONReadableObject"/> and the extension
	/// methods of <see cref="JsonReaderExtensions"/>. The text is parsed whole on first use; the
	/// reader then stands on the top-level value, and on each nested object while that object
	/// reads itself.
	/// </summary>
	/// <remarks>
	/// <para>
	/// A value is turned into the type asked for by the rules the <see cref="JsonWriter"/>
	/// writes by; in addition, numbers and booleans are also read from strings and the other
	/// way round, enumerations from their names, and attribute names are matched without regard
	/// to case when no attribute has the exact name.
	/// </para>
	/// <para>
	/// For each attribute read by <see cref="Deserialize(JsonAttributeDeserializer[])"/>: when
	/// the JSON object lacks it, the setter gets the default value (unless deserializeDefault is
	/// false, then the setter is not called); when its value is null, the setter gets the
	/// default value (or null with allowedToBeNull); otherwise the setter gets the value turned
	/// into the setter's type. A value that cannot be turned into that type throws a
	/// <see cref="JsonDeserializationException"/>, or with nothrow gives the default value.
	/// </para>
	/// </remarks>
	[System.Runtime.InteropServices.ComVisible(false)]
	public sealed class JsonReader
	{
		#region Fields

		private readonly string _json;
		private readonly bool _webSerialization;
		private bool _parsed;
		private object _root;
		private int _position;

		/// <summary>
		/// The JSON values the reader stands on, innermost on top.
		/// </summary>
		private readonly Stack<object> _current = new Stack<object>();

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a reader of the given JSON text.
		/// </summary>
		/// <param name="json">JSON text.</param>
		/// <param name="webSerialization">True when the JSON comes from the browser of a web site.</param>
		public JsonReader(string json, bool webSerialization = false)
		{
			if (json == null)
			{
				throw new ArgumentNullException("json");
			}

			_json = json;
			_webSerialization = webSerialization;
		}

		/// <summary>
		/// Initializes a reader of all JSON text the text reader holds.
		/// </summary>
		/// <param name="reader">Text reader; it is read to its end.</param>
		/// <param name="webSerialization">True when the JSON comes from the browser of a web site.</param>
		public JsonReader(TextReader reader, bool webSerialization = false)
			: this(reader.ReadToEnd(), webSerialization)
		{
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Reads the attributes from the current JSON object, in the given order. Null entries
		/// are skipped.
		/// </summary>
		/// <param name="attributes">The attributes.</param>
		public void Deserialize(params JsonAttributeDeserializer[] attributes)
		{
			if (attributes == null)
			{
				return;
			}

			foreach (JsonAttributeDeserializer attribute in attributes)
			{
				if (attribute != null)
				{
					attribute.Deserialize(this);
				}
			}
		}

		/// <summary>
		/// Reads the attributes of a first group (for example those a base class supplies; null
		/// for none) and then the others from the current JSON object.
		/// </summary>
		/// <param name="firstAttributes">Attributes read first, or null.</param>
		/// <param name="attributes">The other attributes.</param>
		public void Deserialize(JsonAttributeDeserializer[] firstAttributes, params JsonAttributeDeserializer[] attributes)
		{
			Deserialize(firstAttributes);
			Deserialize(attributes);
		}

		/// <summary>
		/// Creates an attribute of type T.
		/// </summary>
		/// <param name="name">Attribute name.</param>
		/// <param name="setter">Receives the value.</param>
		/// <param name="defaultValue">Value given when the attribute is missing or null.</param>
		/// <param name="deserializeDefault">False: a missing attribute does not call the setter.</param>
		/// <param name="nothrow">A value of the wrong form gives the default value instead of an exception.</param>
		/// <param name="allowedToBeNull">A null value is handed on as null rather than as the default value.</param>
		[System.Runtime.CompilerServices.OverloadResolutionPriority(1)]
		public JsonAttributeDeserializer CreateAttributeDeserializer<T>(string name, Action<T> setter, T defaultValue = default(T),
			bool deserializeDefault = true, bool nothrow = false, bool allowedToBeNull = false)
		{
			return CreateAttributeDeserializerCore(name, setter, defaultValue, deserializeDefault, nothrow, allowedToBeNull);
		}

		/// <summary>
		/// Creates an attribute that holds a JSON array of T, read as a list.
		/// </summary>
		public JsonAttributeDeserializer CreateAttributeDeserializer<T>(string name, Action<List<T>> setter, List<T> defaultValue = null,
			bool deserializeDefault = true, bool nothrow = false, bool allowedToBeNull = false)
		{
			return CreateAttributeDeserializerCore(name, setter, defaultValue, deserializeDefault, nothrow, allowedToBeNull);
		}

		/// <summary>
		/// Creates an attribute of type T whose default value is given as an integer (for
		/// example a literal 0 for an unsigned or enumeration setter); the default is converted
		/// to T.
		/// </summary>
		public JsonAttributeDeserializer CreateAttributeDeserializer<T>(string name, Action<T> setter, int defaultValue,
			bool deserializeDefault = true, bool nothrow = false, bool allowedToBeNull = false)
		{
			T converted = (T)ConvertValue(new JsonNumber(defaultValue.ToString(CultureInfo.InvariantCulture)), typeof(T));
			return CreateAttributeDeserializerCore(name, setter, converted, deserializeDefault, nothrow, allowedToBeNull);
		}

		/// <summary>
		/// Creates a string attribute.
		/// </summary>
		public JsonAttributeDeserializer CreateAttributeDeserializer(string name, Action<string> setter, string defaultValue = null,
			bool deserializeDefault = true, bool nothrow = false, bool allowedToBeNull = false)
		{
			return CreateAttributeDeserializerCore(name, setter, defaultValue, deserializeDefault, nothrow, allowedToBeNull);
		}

		/// <summary>
		/// Creates an attribute that holds a JSON array of T, read as an array. It is offered as
		/// an extension method only (<see cref="JsonReaderExtensions"/>), so that a setter that
		/// takes either a list or an array binds to the list form of this class.
		/// </summary>
		internal JsonAttributeDeserializer CreateArrayAttributeDeserializer<T>(string name, Action<T[]> setter, T[] defaultValue,
			bool deserializeDefault, bool nothrow, bool allowedToBeNull)
		{
			return CreateAttributeDeserializerCore(name, setter, defaultValue, deserializeDefault, nothrow, allowedToBeNull);
		}

		private JsonAttributeDeserializer CreateAttributeDeserializerCore<TVALUE>(string name, Action<TVALUE> setter, TVALUE defaultValue,
			bool deserializeDefault, bool nothrow, bool allowedToBeNull)
		{
			if (setter == null)
			{
				throw new ArgumentNullException("setter");
			}

			return new JsonAttributeDeserializer(this, name, delegate(JsonReader source, bool found, object value)
			{
				if (!found)
				{
					if (deserializeDefault)
					{
						setter(defaultValue);
					}
					return;
				}

				if (value == null)
				{
					setter(allowedToBeNull ? default(TVALUE) : defaultValue);
					return;
				}

				TVALUE converted;
				try
				{
					converted = (TVALUE)source.ConvertValue(value, typeof(TVALUE));
				}
				catch (Exception ex)
				{
					if (nothrow)
					{
						converted = defaultValue;
					}
					else if (ex is FormatException || ex is OverflowException || ex is InvalidCastException || ex is ArgumentException)
					{
						throw new JsonDeserializationException(string.Format("Attribute \"{0}\" cannot be read as {1}.", name, typeof(TVALUE).FullName), ex);
					}
					else
					{
						throw;
					}
				}
				setter(converted);
			});
		}

		#endregion

		#region Internal methods

		internal bool WebSerialization
		{
			get { return _webSerialization; }
		}

		/// <summary>
		/// The JSON value the reader stands on: a dictionary for an object, a list for an array,
		/// a string, a <see cref="JsonNumber"/>, a boolean or null.
		/// </summary>
		internal object Current
		{
			get
			{
				EnsureParsed();
				return _current.Peek();
			}
		}

		/// <summary>
		/// Finds an attribute of the current object; the exact name first, then the name in any
		/// case. Returns false when the reader does not stand on an object or it lacks the
		/// attribute.
		/// </summary>
		internal bool TryGetAttribute(string name, out object value)
		{
			value = null;
			object current = Current;
			if (current == null)
			{
				return false;
			}

			Dictionary<string, object> attributes = current as Dictionary<string, object>;
			if (attributes == null)
			{
				throw new JsonDeserializationException(string.Format("Attribute \"{0}\" cannot be read: the JSON value is no object.", name));
			}

			if (attributes.TryGetValue(name, out value))
			{
				return true;
			}

			foreach (KeyValuePair<string, object> attribute in attributes)
			{
				if (string.Equals(attribute.Key, name, StringComparison.OrdinalIgnoreCase))
				{
					value = attribute.Value;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Turns a JSON value into the given type.
		/// </summary>
		internal object ConvertValue(object value, Type type)
		{
			if (value == null)
			{
				return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
			}

			Type underlying = Nullable.GetUnderlyingType(type);
			if (underlying != null)
			{
				type = underlying;
			}

			if (type == typeof(object))
			{
				return ToPlainValue(value);
			}

			string text = value as string;
			JsonNumber number = value as JsonNumber;
			string scalar = text ?? (number != null ? number.Text : (value is bool ? ((bool)value ? "true" : "false") : null));

			if (type == typeof(string))
			{
				if (scalar == null)
				{
					throw new JsonDeserializationException("A JSON object or array cannot be read as a string.");
				}
				return scalar;
			}

			if (scalar != null)
			{
				object result;
				if (TryParseScalar(scalar, text != null, type, out result))
				{
					return result;
				}
			}

			if (type == typeof(byte[]) && text != null)
			{
				return Convert.FromBase64String(text);
			}

			JsonConverter converter = JSONSerializerConfiguration.FindConverter(type);
			Type objectType = ResolveObjectType(value, type);
			if (converter != null && objectType == type)
			{
				return ReadInside(value, delegate { return converter.ReadJson(this, type); });
			}

			if (typeof(IJSONReadableObject).IsAssignableFrom(objectType) || typeof(IJSONReadableObjectWithSurrogate).IsAssignableFrom(objectType))
			{
				if (!(value is Dictionary<string, object>))
				{
					throw new JsonDeserializationException(string.Format("A JSON object is needed for {0}.", objectType.FullName));
				}

				if (objectType.IsAbstract || objectType.IsInterface)
				{
					throw new JsonDeserializationException(string.Format("The JSON object names no type that can be created for {0}.", objectType.FullName));
				}

				object instance = CreateInstance(objectType);
				return ReadInside(value, delegate
				{
					IJSONReadableObject readable = instance as IJSONReadableObject;
					if (readable != null)
					{
						readable.JsonDeserialize(this);
					}
					else
					{
						((IJSONReadableObjectWithSurrogate)instance).JsonDeserialize(this);
					}
					return instance;
				});
			}

			Dictionary<string, object> attributes = value as Dictionary<string, object>;
			List<object> elements = value as List<object>;

			if (attributes != null && typeof(IDictionary).IsAssignableFrom(type))
			{
				return ConvertDictionary(attributes, type);
			}

			if (elements != null)
			{
				return ConvertCollection(elements, type);
			}

			if (attributes != null && !type.IsAbstract && !type.IsInterface && !type.IsPrimitive)
			{
				return ConvertPublicMembers(attributes, type);
			}

			throw new JsonDeserializationException(string.Format("The JSON value cannot be read as {0}.", type.FullName));
		}

		#endregion

		#region Private methods

		private void EnsureParsed()
		{
			if (_parsed)
			{
				return;
			}

			_position = 0;
			SkipWhitespace();
			_root = ParseValue();
			SkipWhitespace();
			if (_position < _json.Length)
			{
				throw new JsonParseException("Unexpected text after the JSON value", _position);
			}

			_current.Push(_root);
			_parsed = true;
		}

		/// <summary>
		/// Lets the reader stand on a nested value while it is read.
		/// </summary>
		private object ReadInside(object value, Func<object> read)
		{
			EnsureParsed();
			_current.Push(value);
			try
			{
				return read();
			}
			finally
			{
				_current.Pop();
			}
		}

		/// <summary>
		/// The type to create for a JSON object: the type named by its type attribute when that
		/// type can stand for the declared one, else the declared type.
		/// </summary>
		private static Type ResolveObjectType(object value, Type declaredType)
		{
			Dictionary<string, object> attributes = value as Dictionary<string, object>;
			object typeName;
			if (attributes == null || !attributes.TryGetValue(JsonWriter.TYPE_ATTRIBUTE_NAME, out typeName) || !(typeName is string))
			{
				return declaredType;
			}

			Type named = FindType((string)typeName);
			// Only a readable type that can stand for the declared one is created, whatever the
			// JSON names.
			if (named == null || named.IsAbstract || !declaredType.IsAssignableFrom(named)
				|| !(typeof(IJSONReadableObject).IsAssignableFrom(named) || typeof(IJSONReadableObjectWithSurrogate).IsAssignableFrom(named)))
			{
				return declaredType;
			}
			return named;
		}

		private static Type FindType(string assemblyQualifiedName)
		{
			Type type = Type.GetType(assemblyQualifiedName, false);
			if (type != null)
			{
				return type;
			}

			int comma = assemblyQualifiedName.IndexOf(',');
			string fullName = comma < 0 ? assemblyQualifiedName : assemblyQualifiedName.Substring(0, comma).Trim();
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				type = assembly.GetType(fullName, false);
				if (type != null)
				{
					return type;
				}
			}
			return null;
		}

		private static object CreateInstance(Type type)
		{
			try
			{
				return Activator.CreateInstance(type, true);
			}
			catch (MissingMethodException ex)
			{
				throw new JsonDeserializationException(string.Format("{0} has no parameterless constructor.", type.FullName), ex);
			}
		}

		private static bool TryParseScalar(string scalar, bool isString, Type type, out object result)
		{
			result = null;
			CultureInfo invariant = CultureInfo.InvariantCulture;

			// A class enumeration (ExEnum) is read as its value and turned into the class by the
			// conversion operator it declares.
			Type valueType = JsonWriter.GetExEnumValueType(type);
			if (valueType != null)
			{
				object value;
				TryParseScalar(scalar, isString, valueType, out value);
				foreach (MethodInfo conversion in type.GetMethods(BindingFlags.Public | BindingFlags.Static))
				{
					if ((conversion.Name == "op_Implicit" || conversion.Name == "op_Explicit") && conversion.ReturnType == type && conversion.GetParameters()[0].ParameterType == valueType)
					{
						result = conversion.Invoke(null, new object[] { value });
						return true;
					}
				}
				throw new JsonDeserializationException(string.Format("{0} has no conversion from {1}.", type.FullName, valueType.Name));
			}

			if (type.IsEnum)
			{
				long integer;
				if (long.TryParse(scalar, NumberStyles.Integer, invariant, out integer))
				{
					result = Enum.ToObject(type, integer);
				}
				else
				{
					result = Enum.Parse(type, scalar, true);
				}
				return true;
			}

			if (type == typeof(Guid))
			{
				result = new Guid(scalar);
				return true;
			}
			if (type == typeof(DateTime))
			{
				result = DateTime.Parse(scalar, invariant, DateTimeStyles.RoundtripKind);
				return true;
			}
			if (type == typeof(DateTimeOffset))
			{
				result = DateTimeOffset.Parse(scalar, invariant, DateTimeStyles.RoundtripKind);
				return true;
			}
			if (type == typeof(TimeSpan))
			{
				result = TimeSpan.Parse(scalar, invariant);
				return true;
			}

			switch (Type.GetTypeCode(type))
			{
				case TypeCode.Boolean:
					if (string.Equals(scalar, "true", StringComparison.OrdinalIgnoreCase) || scalar == "1")
					{
						result = true;
					}
					else if (string.Equals(scalar, "false", StringComparison.OrdinalIgnoreCase) || scalar == "0" || scalar.Length == 0)
					{
						result = false;
					}
					else
					{
						throw new FormatException(string.Format("\"{0}\" is no boolean.", scalar));
					}
					return true;
				case TypeCode.Char:
					if (scalar.Length != 1)
					{
						throw new FormatException(string.Format("\"{0}\" is no single character.", scalar));
					}
					result = scalar[0];
					return true;
				case TypeCode.SByte:
				case TypeCode.Byte:
				case TypeCode.Int16:
				case TypeCode.UInt16:
				case TypeCode.Int32:
				case TypeCode.UInt32:
				case TypeCode.Int64:
				case TypeCode.UInt64:
					// An integer may come as "5.0" or "5e0" from a script; it is read when it is
					// whole.
					decimal whole;
					if (!IsInteger(scalar) && decimal.TryParse(scalar, NumberStyles.Float, invariant, out whole) && whole == decimal.Truncate(whole))
					{
						scalar = whole.ToString("0", invariant);
					}
					result = Convert.ChangeType(ParseInteger(scalar, type), type, invariant);
					return true;
				case TypeCode.Single:
					result = float.Parse(scalar, NumberStyles.Float, invariant);
					return true;
				case TypeCode.Double:
					result = double.Parse(scalar, NumberStyles.Float, invariant);
					return true;
				case TypeCode.Decimal:
					result = decimal.Parse(scalar, NumberStyles.Float, invariant);
					return true;
			}
			return false;
		}

		private static bool IsInteger(string scalar)
		{
			for (int i = 0; i < scalar.Length; i++)
			{
				if (!char.IsDigit(scalar[i]) && !(i == 0 && scalar[i] == '-'))
				{
					return false;
				}
			}
			return scalar.Length > 0;
		}

		private static object ParseInteger(string scalar, Type type)
		{
			TypeCode code = Type.GetTypeCode(type);
			if (code == TypeCode.UInt64 || code == TypeCode.UInt32 || code == TypeCode.UInt16 || code == TypeCode.Byte)
			{
				return ulong.Parse(scalar, NumberStyles.Integer, CultureInfo.InvariantCulture);
			}
			return long.Parse(scalar, NumberStyles.Integer, CultureInfo.InvariantCulture);
		}

		private object ConvertCollection(List<object> elements, Type type)
		{
			if (type.IsArray)
			{
				Type elementType = type.GetElementType();
				Array array = Array.CreateInstance(elementType, elements.Count);
				for (int i = 0; i < elements.Count; i++)
				{
					array.SetValue(ConvertValue(elements[i], elementType), i);
				}
				return array;
			}

			Type itemType = JsonWriter.GetElementType(type) ?? typeof(object);
			Type listType = type;
			if (type.IsInterface || type.IsAbstract)
			{
				// IList<T>, ICollection<T>, IEnumerable<T> and the like are read as a List<T>.
				listType = typeof(List<>).MakeGenericType(itemType);
				if (!type.IsAssignableFrom(listType))
				{
					throw new JsonDeserializationException(string.Format("The JSON array cannot be read as {0}.", type.FullName));
				}
			}

			object list = CreateInstance(listType);
			IList plainList = list as IList;
			MethodInfo add = plainList == null ? listType.GetMethod("Add", new Type[] { itemType }) : null;
			if (plainList == null && add == null)
			{
				throw new JsonDeserializationException(string.Format("The JSON array cannot be read as {0}.", type.FullName));
			}

			foreach (object element in elements)
			{
				object item = ConvertValue(element, itemType);
				if (plainList != null)
				{
					plainList.Add(item);
				}
				else
				{
					add.Invoke(list, new object[] { item });
				}
			}
			return list;
		}

		private object ConvertDictionary(Dictionary<string, object> attributes, Type type)
		{
			Type keyType = typeof(string);
			Type valueType = typeof(object);
			foreach (Type implemented in type.GetInterfaces())
			{
				if (implemented.IsGenericType && implemented.GetGenericTypeDefinition() == typeof(IDictionary<,>))
				{
					keyType = implemented.GetGenericArguments()[0];
					valueType = implemented.GetGenericArguments()[1];
					break;
				}
			}

			Type dictionaryType = type.IsInterface || type.IsAbstract ? typeof(Dictionary<,>).MakeGenericType(keyType, valueType) : type;
			IDictionary dictionary = (IDictionary)CreateInstance(dictionaryType);
			foreach (KeyValuePair<string, object> attribute in attributes)
			{
				dictionary[ConvertValue(attribute.Key, keyType)] = ConvertValue(attribute.Value, valueType);
			}
			return dictionary;
		}

		/// <summary>
		/// Fills the public writable properties and fields of a plain object, the counterpart of
		/// the writer's rule for objects that do not write themselves.
		/// </summary>
		private object ConvertPublicMembers(Dictionary<string, object> attributes, Type type)
		{
			object instance = CreateInstance(type);
			foreach (KeyValuePair<string, object> attribute in attributes)
			{
				PropertyInfo property = type.GetProperty(attribute.Key, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
				if (property != null && property.CanWrite && property.GetSetMethod() != null && property.GetIndexParameters().Length == 0)
				{
					property.SetValue(instance, ConvertValue(attribute.Value, property.PropertyType), null);
					continue;
				}

				FieldInfo field = type.GetField(attribute.Key, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
				if (field != null && !field.IsInitOnly)
				{
					field.SetValue(instance, ConvertValue(attribute.Value, field.FieldType));
				}
			}
			return instance;
		}

		/// <summary>
		/// A JSON value as plain .NET values: Dictionary&lt;string, object&gt;, List&lt;object&gt;,
		/// string, long, decimal or double, bool, null.
		/// </summary>
		private static object ToPlainValue(object value)
		{
			JsonNumber number = value as JsonNumber;
			if (number != null)
			{
				long integer;
				if (long.TryParse(number.Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out integer))
				{
					return integer;
				}
				decimal fraction;
				if (decimal.TryParse(number.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out fraction))
				{
					return fraction;
				}
				return double.Parse(number.Text, NumberStyles.Float, CultureInfo.InvariantCulture);
			}

			Dictionary<string, object> attributes = value as Dictionary<string, object>;
			if (attributes != null)
			{
				Dictionary<string, object> plain = new Dictionary<string, object>(attributes.Count);
				foreach (KeyValuePair<string, object> attribute in attributes)
				{
					plain[attribute.Key] = ToPlainValue(attribute.Value);
				}
				return plain;
			}

			List<object> elements = value as List<object>;
			if (elements != null)
			{
				List<object> plain = new List<object>(elements.Count);
				foreach (object element in elements)
				{
					plain.Add(ToPlainValue(element));
				}
				return plain;
			}

			return value;
		}

		#endregion

		#region Parsing

		private object ParseValue()
		{
			if (_position >= _json.Length)
			{
				throw new JsonParseException("Unexpected end of the JSON text", _position);
			}

			char c = _json[_position];
			switch (c)
			{
				case '{':
					return ParseObject();
				case '[':
					return ParseArray();
				case '"':
					return ParseString();
				case 't':
					ParseLiteral("true");
					return true;
				case 'f':
					ParseLiteral("false");
					return false;
				case 'n':
					ParseLiteral("null");
					return null;
				default:
					if (c == '-' || (c >= '0' && c <= '9'))
					{
						return ParseNumber();
					}
					throw new JsonParseException(string.Format("Unexpected character '{0}'", c), _position);
			}
		}

		private Dictionary<string, object> ParseObject()
		{
			Dictionary<string, object> attributes = new Dictionary<string, object>(StringComparer.Ordinal);
			_position++;
			SkipWhitespace();
			if (Peek() == '}')
			{
				_position++;
				return attributes;
			}

			while (true)
			{
				SkipWhitespace();
				if (Peek() != '"')
				{
					throw new JsonParseException("An attribute name is expected", _position);
				}
				string name = ParseString();
				SkipWhitespace();
				Expect(':');
				SkipWhitespace();
				// A name given twice keeps the last value, as in a browser.
				attributes[name] = ParseValue();
				SkipWhitespace();

				char c = Peek();
				_position++;
				if (c == '}')
				{
					return attributes;
				}
				if (c != ',')
				{
					throw new JsonParseException("',' or '}' is expected", _position - 1);
				}
			}
		}

		private List<object> ParseArray()
		{
			List<object> elements = new List<object>();
			_position++;
			SkipWhitespace();
			if (Peek() == ']')
			{
				_position++;
				return elements;
			}

			while (true)
			{
				SkipWhitespace();
				elements.Add(ParseValue());
				SkipWhitespace();

				char c = Peek();
				_position++;
				if (c == ']')
				{
					return elements;
				}
				if (c != ',')
				{
					throw new JsonParseException("',' or ']' is expected", _position - 1);
				}
			}
		}

		private string ParseString()
		{
			_position++;
			StringBuilder builder = new StringBuilder();
			while (true)
			{
				if (_position >= _json.Length)
				{
					throw new JsonParseException("Unterminated string", _position);
				}

				char c = _json[_position++];
				if (c == '"')
				{
					return builder.ToString();
				}
				if (c < ' ')
				{
					throw new JsonParseException("Control character in a string", _position - 1);
				}
				if (c != '\\')
				{
					builder.Append(c);
					continue;
				}

				if (_position >= _json.Length)
				{
					throw new JsonParseException("Unterminated string", _position);
				}
				char escape = _json[_position++];
				switch (escape)
				{
					case '"':
					case '\\':
					case '/':
						builder.Append(escape);
						break;
					case 'b':
						builder.Append('\b');
						break;
					case 'f':
						builder.Append('\f');
						break;
					case 'n':
						builder.Append('\n');
						break;
					case 'r':
						builder.Append('\r');
						break;
					case 't':
						builder.Append('\t');
						break;
					case 'u':
						int code;
						if (_position + 4 > _json.Length
							|| !int.TryParse(_json.Substring(_position, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out code))
						{
							throw new JsonParseException("Invalid \\u escape", _position);
						}
						builder.Append((char)code);
						_position += 4;
						break;
					default:
						throw new JsonParseException(string.Format("Invalid escape '\\{0}'", escape), _position - 1);
				}
			}
		}

		private JsonNumber ParseNumber()
		{
			int start = _position;
			if (PeekOrEnd() == '-')
			{
				_position++;
			}
			if (!SkipDigits())
			{
				throw new JsonParseException("A digit is expected", _position);
			}
			if (PeekOrEnd() == '.')
			{
				_position++;
				if (!SkipDigits())
				{
					throw new JsonParseException("A digit is expected", _position);
				}
			}
			if (PeekOrEnd() == 'e' || PeekOrEnd() == 'E')
			{
				_position++;
				if (PeekOrEnd() == '+' || PeekOrEnd() == '-')
				{
					_position++;
				}
				if (!SkipDigits())
				{
					throw new JsonParseException("A digit is expected", _position);
				}
			}
			return new JsonNumber(_json.Substring(start, _position - start));
		}

		private bool SkipDigits()
		{
			int start = _position;
			while (_position < _json.Length && _json[_position] >= '0' && _json[_position] <= '9')
			{
				_position++;
			}
			return _position > start;
		}

		private void ParseLiteral(string literal)
		{
			if (string.CompareOrdinal(_json, _position, literal, 0, literal.Length) != 0)
			{
				throw new JsonParseException(string.Format("\"{0}\" is expected", literal), _position);
			}
			_position += literal.Length;
		}

		private void Expect(char c)
		{
			if (Peek() != c)
			{
				throw new JsonParseException(string.Format("'{0}' is expected", c), _position);
			}
			_position++;
		}

		private char Peek()
		{
			if (_position >= _json.Length)
			{
				throw new JsonParseException("Unexpected end of the JSON text", _position);
			}
			return _json[_position];
		}

		/// <summary>
		/// The next character, or '\0' at the end of the text.
		/// </summary>
		private char PeekOrEnd()
		{
			return _position < _json.Length ? _json[_position] : '\0';
		}

		private void SkipWhitespace()
		{
			while (_position < _json.Length)
			{
				char c = _json[_position];
				if (c != ' ' && c != '\t' && c != '\n' && c != '\r')
				{
					return;
				}
				_position++;
			}
		}

		#endregion
	}
}
