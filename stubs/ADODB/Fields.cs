// Stands in for ADO's Fields and Field (ADODB): the named properties of a record (the Exchange store's schema names such
// as urn:schemas:mailheader:subject) that the Exchange edition (058) reads and sets, kept by name in the order appended.
using System;
using System.Collections;
using System.Collections.Generic;

namespace ADODB
{
	public class Field
	{
		internal Field(string name, DataTypeEnum type, int definedSize, FieldAttributeEnum attributes, object value)
		{
			Name = name;
			Type = type;
			DefinedSize = definedSize;
			Attributes = (int)attributes;
			Value = value;
		}

		public string Name { get; private set; }

		public DataTypeEnum Type { get; private set; }

		public int DefinedSize { get; private set; }

		public int Attributes { get; private set; }

		public object Value { get; set; }
	}

	public class Fields : IEnumerable
	{
		private readonly List<Field> _fields = new List<Field>();

		public int Count
		{
			get { return _fields.Count; }
		}

		/// <summary>The field of this name (the case of its letters aside) or at this position; ADO fails on an unknown one.</summary>
		public Field this[object Index]
		{
			get
			{
				if (Index is string)
				{
					foreach (Field field in _fields)
					{
						if (String.Equals(field.Name, (string)Index, StringComparison.OrdinalIgnoreCase))
						{
							return field;
						}
					}
				}
				else if (Index is int && (int)Index >= 0 && (int)Index < _fields.Count)
				{
					return _fields[(int)Index];
				}
				throw new System.Runtime.InteropServices.COMException("Item cannot be found in the collection corresponding to the requested name or ordinal.", unchecked((int)0x800A0CC1));
			}
		}

		public void Append(string Name, DataTypeEnum Type, int DefinedSize, FieldAttributeEnum Attrib, object FieldValue)
		{
			_fields.Add(new Field(Name, Type, DefinedSize, Attrib, FieldValue));
		}

		public void Delete(object Index)
		{
			_fields.Remove(this[Index]);
		}

		public void Update()
		{
		}

		public void Refresh()
		{
		}

		public IEnumerator GetEnumerator()
		{
			return _fields.GetEnumerator();
		}
	}
}
