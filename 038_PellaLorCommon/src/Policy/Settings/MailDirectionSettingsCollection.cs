using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.Common.Policy.Settings
{
  /// <summary>
  /// One list of items (e.g. the information providers of the installed filters) per mail
  /// direction: inbound, outbound and internal.
  /// </summary>
  [Serializable]
  public class MailDirectionSettingsCollection<T> : FastSerializableObject
    where T : class
  {
    private List<T>[] _items;

    public MailDirectionSettingsCollection()
    {
      _items = new List<T>[MailDirectionEnumIndexMapper.COUNT];
      for (int i = 0; i < _items.Length; i++)
      {
        _items[i] = new List<T>();
      }
    }

    protected MailDirectionSettingsCollection(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
    }

    /// <summary>
    /// The list of the direction (the list itself).
    /// </summary>
    public List<T> this[MailDirectionEnum mailDirection]
    {
      get { return _items[MailDirectionEnumIndexMapper.GetIndex(mailDirection)]; }
    }

    public override void SerializeObjectData(SerializationWriter writer)
    {
      for (int i = 0; i < MailDirectionEnumIndexMapper.COUNT; i++)
      {
        writer.Write(_items[i].Count);
        foreach (T item in _items[i])
        {
          // Each item carries its type, so derived types read back as themselves.
          writer.WriteObject(item);
        }
      }
    }

    public override void DeserializeObjectData(SerializationReader reader)
    {
      _items = new List<T>[MailDirectionEnumIndexMapper.COUNT];
      for (int i = 0; i < _items.Length; i++)
      {
        int count = reader.ReadInt32();
        _items[i] = new List<T>(count);
        for (int j = 0; j < count; j++)
        {
          _items[i].Add(reader.ReadObject() as T);
        }
      }
    }
  }
}
