using System;
using System.Collections.Generic;

namespace PellaLor.Common.Web.Controls
{
  /// <summary>Provides map between strings and Types.</summary>
  public static class BaseTypeProvider
  {
    /// <summary>Key for mailbox search control.</summary>
    public const string MAILBOX_SEARCHCONTROL = "MAILBOX_SEARCHCONTROL";

    /// <summary>
    /// Static, so it is shared by every request in the application domain; it is filled by
    /// bootstrappers.
    /// </summary>
    private static readonly Dictionary<string, Type> _typeMap = new Dictionary<string, Type>();

    internal static void Add(string key, Type type)
    {
      // A duplicate key throws ArgumentException, and a null key throws ArgumentNullException.
      _typeMap.Add(key, type);
    }

    /// <summary>Gets the type by the specified key.</summary>
    /// <param name="key">The key.</param>
    /// <returns>the type mapped to this key.</returns>
    public static Type GetType(string key)
    {
      Type resultType;

      // An unknown key gives null instead of throwing.
      return _typeMap.TryGetValue(key, out resultType) ? resultType : null;
    }

    /// <summary>Gets an instance of the mapped type by the given key.</summary>
    /// <param name="key">The key.</param>
    /// <returns>An instance of a type mapped to this key.</returns>
    public static object CreateObject(string key)
    {
      return CreateObject(GetType(key));
    }

    /// <summary>Gets an instance of the given type.</summary>
    /// <param name="type">The type.</param>
    /// <returns> An instance of the given type.</returns>
    public static object CreateObject(Type type)
    {
      // A null type gives null; otherwise the type needs a public parameterless constructor.
      return (type != null ? Activator.CreateInstance(type) : null);
    }
  }
}
