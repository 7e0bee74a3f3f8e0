/*
 * Holds the result of a mailbox search: a count, the user ID and a data string. It writes them as
 * the ResultCount, UniqueUserID and Data attributes. The values are fixed at construction, which
 * only this assembly can call.
 */
using PellaLor.Common.IO.Serialization.JSON;

using System;

namespace PellaLor.Common.Web.Plugins.PageControl.Quarantine.JSON
{
  /// <summary>
  /// Represents the JSON response when a call to SearchMailbox is executed.
  /// </summary>
  public sealed class QuarantineSearchMailboxResponseData : IJSONWritableObject
  {
    private readonly int _resultCount;
    private readonly Guid _uniqueUserID;
    private readonly string _data;

    internal QuarantineSearchMailboxResponseData(int resultCount, Guid uniqueUserID, string data)
    {
      _resultCount = resultCount;
      _uniqueUserID = uniqueUserID;
      _data = data;
    }

    /// <summary>
    /// Writes the current instance to the JSON response.
    /// </summary>
    public void JsonSerialize(JsonWriter writer)
    {
      // Attribute names are written exactly as given, so renaming one changes the JSON key.
      writer.Serialize
      (
        writer.CreateAttributeSerializer("ResultCount", _resultCount, true),
        writer.CreateAttributeSerializer("UniqueUserID", _uniqueUserID, true),
        writer.CreateAttributeSerializer("Data", _data, true)
      );
    }
  }
}
