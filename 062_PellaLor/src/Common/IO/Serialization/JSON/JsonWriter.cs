using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace PellaLor.Common.IO.Serialization.JSON
{
	/// <summary>
	/// Writes standard JSON text (RFC 8259, as read by a browser's JSON.parse) to a text writer.
	/// Objects write themselves through <see cref="IJSONWritableObject"/> and the extension
	/// methods of <see cref="JsonWriterExtensions"/>; the structure methods serve output that is
	/// built step by step. Commas and the nesting of objects and arrays are kept by the writer.
	/// </summary>
	/// <remarks>
	/// Values are written as follows: strings, characters, Guids ("D"), DateTime and
	/// DateTimeOffset (round-trip "o" format), TimeSpan ("c") as strings; numbers with the
	/// invariant culture; enumerations as their number; byte arrays as Base64 strings;
	/// dictionaries as objects; other collections as arrays; any other object by its public
	/// properties and fields.
	/// </remarks>
	[System.Runtime.InteropServices.ComVisible(false)]
	public sealed class JsonWriter
	{
		#region Constants

		/// <summary>
		/// Attribute that names the type of an object written in place of an abstract declared
		/// type (an interface or an abstract class); the <see cref="JsonReader"/> reads it.
		/// </summary>
		internal const string TYPE_ATTRIBUTE_NAME = "__type";

		/// <summary>
		/// Attribute written first in array elements with <see cref="JSONSerializationOptions.AppendInternalIndex"/>.
		/// </summary>
		internal const string INTERNAL_INDEX_ATTRIBUTE_NAME = "InternalIndex";

		#endregion

		#region Fields

		private readonly TextWriter _writer;
		private readonly bool _webSerialization;
		private readonly int _languageID;
		private readonly JsonSerializationFlagsEnum _flags;
		private readonly JSONSerializationOptions _options;
		private readonly bool _serializeNullValues;

		/// <summary>
		/// One entry per open object or array: true for an array.
		/// </summary>
		private readonly Stack<bool> _scopeIsArray = new Stack<bool>();

		/// <summary>
		/// One entry per open object or array: the number of attributes or elements written.
		/// </summary>
		private readonly Stack<int> _scopeItemCount = new Stack<int>();

		/// <summary>
		/// True after a property name, until its value is written.
		/// </summary>
		private bool _propertyNamePending;

		/// <summary>
		/// Number of values begun so far; tells whether a nested writer wrote anything.
		/// </summary>
		private long _valueCount;

		/// <summary>
		/// Type name to write as first attribute of the next object begun.
		/// </summary>
		private string _pendingTypeName;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new writer.
		/// </summary>
		/// <param name="writer">Text writer the JSON text goes to.</param>
		/// <param name="webSerialization">True when the JSON goes to the browser of a web
		/// site; objects leave out what must not leave the server (see
		/// <see cref="IsWebSerialization"/>).</param>
		public JsonWriter(TextWriter writer, bool webSerialization = false)
			: this(writer, webSerialization, 0, JsonSerializationFlagsEnum.NONE, JSONSerializationOptions.None, true)
		{
		}

		internal JsonWriter(TextWriter writer, bool webSerialization, int languageID, JsonSerializationFlagsEnum flags, JSONSerializationOptions options, bool serializeNullValues)
		{
			if (writer == null)
			{
				throw new ArgumentNullException("writer");
			}

			_writer = writer;
			_webSerialization = webSerialization;
			_languageID = languageID;
			_flags = flags;
			_options = options;
			_serializeNullValues = serializeNullValues;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Language of the request the JSON answers, as given to <see cref="JSONSerializerConfiguration"/>.
		/// </summary>
		internal int LanguageID
		{
			get { return _languageID; }
		}

		internal JsonSerializationFlagsEnum Flags
		{
			get { return _flags; }
		}

		#endregion

		#region Public methods

		/// <summary>
		/// True when the JSON goes to the browser of a web site rather than to storage or
		/// another process of the product.
		/// </summary>
		public bool IsWebSerialization()
		{
			return _webSerialization;
		}

		/// <summary>
		/// Begins a JSON object.
		/// </summary>
		public void WriteStartObject()
		{
			string typeName = _pendingTypeName;
			int index = BeginValue();
			_writer.Write('{');
			_scopeIsArray.Push(false);
			_scopeItemCount.Push(0);

			if (index >= 0 && (_options & JSONSerializationOptions.AppendInternalIndex) != 0)
			{
				WritePropertyName(INTERNAL_INDEX_ATTRIBUTE_NAME);
				WriteRawValue(index.ToString(CultureInfo.InvariantCulture));
			}

			if (typeName != null)
			{
				WritePropertyName(TYPE_ATTRIBUTE_NAME);
				WriteString(typeName);
			}
		}

		/// <summary>
		/// Ends the JSON object begun last.
		/// </summary>
		public void WriteEndObject()
		{
			EndScope(false);
			_writer.Write('}');
		}

		/// <summary>
		/// Begins a JSON array.
		/// </summary>
		public void WriteStartArray()
		{
			BeginValue();
			_writer.Write('[');
			_scopeIsArray.Push(true);
			_scopeItemCount.Push(0);
		}

		/// <summary>
		/// Ends the JSON array begun last.
		/// </summary>
		public void WriteEndArray()
		{
			EndScope(true);
			_writer.Write(']');
		}

		/// <summary>
		/// Writes the name of the next attribute of the current object; its value follows.
		/// </summary>
		/// <param name="name">Attribute name.</param>
		public void WritePropertyName(string name)
		{
			if (name == null)
			{
				throw new ArgumentNullException("name");
			}
			if (_scopeIsArray.Count == 0 || _scopeIsArray.Peek() || _propertyNamePending)
			{
				throw new InvalidOperationException("A property name can only be written inside an object, before a value.");
			}

			int count = _scopeItemCount.Pop();
			if (count > 0)
			{
				_writer.Write(',');
			}
			_scopeItemCount.Push(count + 1);

			WriteQuoted(name);
			_writer.Write(':');
			_propertyNamePending = true;
		}

		/// <summary>
		/// Writes the attributes as one JSON object. Null entries are skipped, so an attribute
		/// left out by <see cref="CreateAttributeSerializer{T}"/> is not written.
		/// </summary>
		/// <param name="attributes">The attributes, in the order they are written.</param>
		public void Serialize(params JsonAttributeSerializer[] attributes)
		{
			Serialize((IEnumerable<JsonAttributeSerializer>)attributes);
		}

		/// <summary>
		/// Writes the attributes of a first group (for example those a base class or a callback
		/// supplies; null for none) and then the others, as one JSON object.
		/// </summary>
		/// <param name="firstAttributes">Attributes written first, or null.</param>
		/// <param name="attributes">The other attributes.</param>
		public void Serialize(JsonAttributeSerializer[] firstAttributes, params JsonAttributeSerializer[] attributes)
		{
			List<JsonAttributeSerializer> all = new List<JsonAttributeSerializer>();
			if (firstAttributes != null)
			{
				all.AddRange(firstAttributes);
			}
			if (attributes != null)
			{
				all.AddRange(attributes);
			}
			Serialize(all);
		}

		/// <summary>
		/// Writes the attributes as one JSON object.
		/// </summary>
		/// <param name="attributes">The attributes, in the order they are written.</param>
		public void Serialize(IEnumerable<JsonAttributeSerializer> attributes)
		{
			WriteStartObject();
			if (attributes != null)
			{
				foreach (JsonAttributeSerializer attribute in attributes)
				{
					if (attribute != null)
					{
						attribute.Serialize(this);
					}
				}
			}
			WriteEndObject();
		}

		/// <summary>
		/// Creates an attribute to be written by Serialize, or null when the attribute is left
		/// out.
		/// </summary>
		/// <typeparam name="T">Declared type of the value. An object written in place of an
		/// interface or abstract class carries its type name.</typeparam>
		/// <param name="name">Attribute name.</param>
		/// <param name="value">Attribute value (see the remarks of this class for how values are written).</param>
		/// <param name="serialize">False leaves the attribute out, for values that only some
		/// writers may see (for example not the browser, see <see cref="IsWebSerialization"/>).</param>
		/// <param name="serializeDefault">False leaves the attribute out while its value is null or
		/// the default of its type (see <see cref="JsonSerializationFlagsEnum.ZEROS_TREAT_AS_ASSIGNED_PROPERTIES"/>).</param>
		/// <param name="quote">Write numbers, booleans and enumerations as JSON strings.</param>
		/// <param name="nothrow">A value whose writing fails is written as null instead of
		/// failing the whole JSON.</param>
		/// <param name="ignoreEmpty">Leaves the attribute out when its value is null, an empty
		/// string or an empty collection.</param>
		/// <returns>The attribute, or null when it is left out.</returns>
		public JsonAttributeSerializer CreateAttributeSerializer<T>(string name, T value,
			bool serialize = true, bool serializeDefault = true, bool quote = false, bool nothrow = false, bool ignoreEmpty = false)
		{
			if (!serialize)
			{
				return null;
			}
			if (!serializeDefault && IsUnassigned(value))
			{
				return null;
			}
			if (ignoreEmpty && IsEmpty(value))
			{
				return null;
			}

			return new JsonAttributeSerializer(this, name, delegate(JsonWriter target) { target.WriteValue(value, typeof(T), quote); }, nothrow);
		}

		#endregion

		#region Internal methods

		/// <summary>
		/// Writes any value by the rules in the remarks of this class.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="declaredType">The type the value is declared as; objects written in
		/// place of an abstract declared type carry their type name.</param>
		/// <param name="quote">Write numbers, booleans and enumerations as strings.</param>
		internal void WriteValue(object value, Type declaredType, bool quote)
		{
			if (value == null)
			{
				WriteRawValue("null");
				return;
			}

			Type type = value.GetType();
			string text;
			if (TryFormatScalar(value, type, out text))
			{
				if (text == null)
				{
					WriteString(value is string ? (string)value : Convert.ToString(value, CultureInfo.InvariantCulture));
				}
				else if (quote)
				{
					WriteString(text);
				}
				else
				{
					WriteRawValue(text);
				}
				return;
			}

			if (TryFormatString(value, out text))
			{
				WriteString(text);
				return;
			}

			JsonConverter converter = JSONSerializerConfiguration.FindConverter(type);
			if (converter != null)
			{
				WriteNested(delegate { converter.WriteJson(this, value); });
				return;
			}

			IJSONWritableObject writable = value as IJSONWritableObject;
			IJSONWritableObjectWithSurrogate writableWithSurrogate = value as IJSONWritableObjectWithSurrogate;
			if (writable != null || writableWithSurrogate != null)
			{
				bool abstractDeclared = declaredType != null && declaredType != type && (declaredType.IsInterface || declaredType.IsAbstract);
				if ((abstractDeclared && JSONSerializerConfiguration.FindConverter(declaredType) == null)
					|| (writableWithSurrogate != null && (_options & JSONSerializationOptions.SurrogateMode) != 0))
				{
					_pendingTypeName = type.FullName + ", " + type.Assembly.GetName().Name;
				}

				try
				{
					WriteNested(delegate
					{
						if (writable != null)
						{
							writable.JsonSerialize(this);
						}
						else
						{
							writableWithSurrogate.JsonSerialize(this);
						}
					});
				}
				finally
				{
					_pendingTypeName = null;
				}
				return;
			}

			IDictionary dictionary = value as IDictionary;
			if (dictionary != null)
			{
				Type valueType = GetDictionaryValueType(type);
				WriteStartObject();
				foreach (DictionaryEntry entry in dictionary)
				{
					if (entry.Value == null && !_serializeNullValues)
					{
						continue;
					}
					WritePropertyName(Convert.ToString(entry.Key, CultureInfo.InvariantCulture));
					WriteValue(entry.Value, valueType, false);
				}
				WriteEndObject();
				return;
			}

			IEnumerable enumerable = value as IEnumerable;
			if (enumerable != null)
			{
				Type elementType = GetElementType(declaredType) ?? GetElementType(type);
				WriteStartArray();
				foreach (object element in enumerable)
				{
					WriteValue(element, elementType, quote);
				}
				WriteEndArray();
				return;
			}

			WritePublicMembers(value, type);
		}

		/// <summary>
		/// Writes an already formatted JSON value.
		/// </summary>
		internal void WriteRawValue(string json)
		{
			BeginValue();
			_writer.Write(json);
		}

		/// <summary>
		/// Writes a string value.
		/// </summary>
		internal void WriteString(string value)
		{
			if (value == null)
			{
				WriteRawValue("null");
				return;
			}
			BeginValue();
			WriteQuoted(value);
		}

		/// <summary>
		/// Creates a writer with the same settings whose text goes to the given writer.
		/// </summary>
		internal JsonWriter CreateBufferWriter(TextWriter buffer)
		{
			return new JsonWriter(buffer, _webSerialization, _languageID, _flags, _options, _serializeNullValues);
		}

		/// <summary>
		/// Runs a nested writer callback; when it wrote no value at all, an empty object is
		/// written, so the JSON stays well-formed.
		/// </summary>
		internal void WriteNested(Action write)
		{
			long before = _valueCount;
			write();
			if (_valueCount == before)
			{
				_pendingTypeName = null;
				WriteStartObject();
				WriteEndObject();
			}
		}

		/// <summary>
		/// True for null, an empty string and an empty collection.
		/// </summary>
		private static bool IsEmpty(object value)
		{
			if (value == null)
			{
				return true;
			}

			string text = value as string;
			if (text != null)
			{
				return text.Length == 0;
			}

			ICollection collection = value as ICollection;
			if (collection != null)
			{
				return collection.Count == 0;
			}

			IEnumerable enumerable = value as IEnumerable;
			if (enumerable != null)
			{
				return !enumerable.GetEnumerator().MoveNext();
			}

			return false;
		}

		/// <summary>
		/// True for values a writer leaves out with serializeDefault false: null, and unless
		/// <see cref="JsonSerializationFlagsEnum.ZEROS_TREAT_AS_ASSIGNED_PROPERTIES"/> is set,
		/// the default of a value type.
		/// </summary>
		private bool IsUnassigned<T>(T value)
		{
			if (value == null)
			{
				return true;
			}
			if ((_flags & JsonSerializationFlagsEnum.ZEROS_TREAT_AS_ASSIGNED_PROPERTIES) != 0)
			{
				return false;
			}
			return EqualityComparer<T>.Default.Equals(value, default(T));
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Writes the comma before a value where one is due and counts the value. Returns the
		/// index of the value in its array, or -1 when it is no array element.
		/// </summary>
		private int BeginValue()
		{
			_valueCount++;
			// A type name is meant for the object begun next; any other value ends it.
			_pendingTypeName = null;

			if (_propertyNamePending)
			{
				_propertyNamePending = false;
				return -1;
			}

			if (_scopeIsArray.Count == 0)
			{
				return -1;
			}

			if (!_scopeIsArray.Peek())
			{
				throw new InvalidOperationException("A value inside an object needs a property name first.");
			}

			int count = _scopeItemCount.Pop();
			if (count > 0)
			{
				_writer.Write(',');
			}
			_scopeItemCount.Push(count + 1);
			return count;
		}

		private void EndScope(bool isArray)
		{
			if (_scopeIsArray.Count == 0 || _scopeIsArray.Peek() != isArray || _propertyNamePending)
			{
				throw new InvalidOperationException(isArray ? "No array is open." : "No object is open, or a property has no value.");
			}
			_scopeIsArray.Pop();
			_scopeItemCount.Pop();
		}

		private void WriteQuoted(string value)
		{
			_writer.Write('"');
			foreach (char c in value)
			{
				switch (c)
				{
					case '"':
						_writer.Write("\\\"");
						break;
					case '\\':
						_writer.Write("\\\\");
						break;
					case '\b':
						_writer.Write("\\b");
						break;
					case '\f':
						_writer.Write("\\f");
						break;
					case '\n':
						_writer.Write("\\n");
						break;
					case '\r':
						_writer.Write("\\r");
						break;
					case '\t':
						_writer.Write("\\t");
						break;
					default:
						// Control characters must be escaped; U+2028/U+2029 and '<' are escaped
						// too, so the text is safe inside a script block of a page.
						if (c < ' ' || c == '\u2028' || c == '\u2029' || c == '<')
						{
							_writer.Write("\\u");
							_writer.Write(((int)c).ToString("x4", CultureInfo.InvariantCulture));
						}
						else
						{
							_writer.Write(c);
						}
						break;
				}
			}
			_writer.Write('"');
		}

		/// <summary>
		/// The value type T when the type is a class enumeration derived from ExEnum&lt;T&gt;, else null.
		/// </summary>
		internal static Type GetExEnumValueType(Type type)
		{
			for (Type baseType = type; baseType != null; baseType = baseType.BaseType)
			{
				if (baseType.IsGenericType && baseType.GetGenericTypeDefinition() == typeof(ExEnum<>))
				{
					return baseType.GetGenericArguments()[0];
				}
			}
			return null;
		}

		/// <summary>
		/// Formats numbers, booleans and enumerations as JSON text. Returns true with a null
		/// text for the values that are written as strings.
		/// </summary>
		private static bool TryFormatScalar(object value, Type type, out string text)
		{
			text = null;

			// A class enumeration (ExEnum) is written as its value.
			Type valueType = GetExEnumValueType(type);
			if (valueType != null)
			{
				return TryFormatScalar(type.GetProperty("Value").GetValue(value, null), valueType, out text);
			}

			if (type.IsEnum)
			{
				text = Convert.ToString(Convert.ChangeType(value, Enum.GetUnderlyingType(type), CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
				return true;
			}

			switch (Type.GetTypeCode(type))
			{
				case TypeCode.String:
				case TypeCode.Char:
					return true;
				case TypeCode.Boolean:
					text = (bool)value ? "true" : "false";
					return true;
				case TypeCode.SByte:
				case TypeCode.Byte:
				case TypeCode.Int16:
				case TypeCode.UInt16:
				case TypeCode.Int32:
				case TypeCode.UInt32:
				case TypeCode.Int64:
				case TypeCode.UInt64:
				case TypeCode.Decimal:
					text = Convert.ToString(value, CultureInfo.InvariantCulture);
					return true;
				case TypeCode.Single:
				case TypeCode.Double:
					double number = Convert.ToDouble(value, CultureInfo.InvariantCulture);
					// JSON has no NaN or infinity; they are written as strings, which the
					// reader parses back.
					if (double.IsNaN(number) || double.IsInfinity(number))
					{
						return true;
					}
					text = type == typeof(float) ? ((float)value).ToString("R", CultureInfo.InvariantCulture) : number.ToString("R", CultureInfo.InvariantCulture);
					return true;
			}
			return false;
		}

		/// <summary>
		/// Formats the values that JSON carries as strings: byte arrays (Base64), Guids, dates
		/// and times.
		/// </summary>
		private static bool TryFormatString(object value, out string text)
		{
			if (value is byte[])
			{
				text = Convert.ToBase64String((byte[])value);
			}
			else if (value is Guid)
			{
				text = ((Guid)value).ToString("D");
			}
			else if (value is DateTime)
			{
				text = ((DateTime)value).ToString("o", CultureInfo.InvariantCulture);
			}
			else if (value is DateTimeOffset)
			{
				text = ((DateTimeOffset)value).ToString("o", CultureInfo.InvariantCulture);
			}
			else if (value is TimeSpan)
			{
				text = ((TimeSpan)value).ToString("c", CultureInfo.InvariantCulture);
			}
			else
			{
				text = null;
				return false;
			}
			return true;
		}

		private void WritePublicMembers(object value, Type type)
		{
			WriteStartObject();
			foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				if (!property.CanRead || property.GetIndexParameters().Length > 0 || property.GetGetMethod() == null)
				{
					continue;
				}
				WriteMember(property.Name, property.GetValue(value, null), property.PropertyType);
			}
			foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
			{
				WriteMember(field.Name, field.GetValue(value), field.FieldType);
			}
			WriteEndObject();
		}

		private void WriteMember(string name, object memberValue, Type memberType)
		{
			if (memberValue == null && !_serializeNullValues)
			{
				return;
			}
			WritePropertyName(name);
			WriteValue(memberValue, memberType, false);
		}

		/// <summary>
		/// The element type of a collection type, from its IEnumerable&lt;T&gt;; null if none.
		/// </summary>
		internal static Type GetElementType(Type collectionType)
		{
			if (collectionType == null)
			{
				return null;
			}
			if (collectionType.IsArray)
			{
				return collectionType.GetElementType();
			}
			if (collectionType.IsGenericType && collectionType.GetGenericTypeDefinition() == typeof(IEnumerable<>))
			{
				return collectionType.GetGenericArguments()[0];
			}
			foreach (Type implemented in collectionType.GetInterfaces())
			{
				if (implemented.IsGenericType && implemented.GetGenericTypeDefinition() == typeof(IEnumerable<>))
				{
					return implemented.GetGenericArguments()[0];
				}
			}
			return null;
		}

		private static Type GetDictionaryValueType(Type dictionaryType)
		{
			foreach (Type implemented in dictionaryType.GetInterfaces())
			{
				if (implemented.IsGenericType && implemented.GetGenericTypeDefinition() == typeof(IDictionary<,>))
				{
					return implemented.GetGenericArguments()[1];
				}
			}
			return null;
		}

		#endregion
	}
}
