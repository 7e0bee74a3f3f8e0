/*
 * Carries an action requested on a set of quarantined emails: the action type, the mail IDs, the
 * owning user and the mail direction. It can be read from a JSON body, or from a "req" query
 * string value holding the same JSON as Base64. Its values are exposed only inside this assembly.
 */
using System;
using System.Text;

using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.IO.Serialization.QueryString;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.IO.Serialization.Web;
using PellaLor.Common.Policy.PolicyAction.Quarantine;

namespace PellaLor.Common.Web.Plugins.PageControl.Quarantine.JSON
{
  /// <summary>
  /// Represents a quarantine page control email action request.
  /// </summary>
  public sealed class QuarantinePageControlEmailActionRequest : IWebReadableObject
  {
	  #region Constants
	  private const MailDirectionEnum DEFAULT_MAILDIRECTION = MailDirectionEnum.Incomming;
	  #endregion

	  #region Fields
    private QuarantinePageControlEmailActionTypeEnum _actionType;
    private string[] _mailIDs;
    private Guid _uniqueUserID;
	  /// <summary>
	  /// Starts at the incoming direction, so an instance whose input omits MailDirection still has
	  /// a defined value.
	  /// </summary>
	  private MailDirectionEnum _mailDirection = DEFAULT_MAILDIRECTION;
	  #endregion

    #region Internals
    //This properties should not be publicly exposed
    internal QuarantinePageControlEmailActionTypeEnum ActionType { get { return _actionType; } }
    internal string[] MailIDs { get { return _mailIDs; } }
    /// <summary>
    /// Unlike the other properties, this one can be replaced after deserialization.
    /// </summary>
    internal Guid UniqueUserID { get { return _uniqueUserID; } set { _uniqueUserID = value; } }
	  internal MailDirectionEnum MailDirection { get { return _mailDirection; } }
    #endregion

    #region Implementation of IJsonReadableObject

    public void JsonDeserialize(JsonReader reader)
    {
      // Each attribute is given a fallback value: 2 for ActionType, an empty array, Guid.Empty and
      // the incoming direction. MailDirection is narrowed through byte, so only its low eight bits
      // count; 257 becomes 1.
      reader.Deserialize
      (
        reader.CreateAttributeDeserializer<int>("ActionType", delegate(int value) { _actionType = (QuarantinePageControlEmailActionTypeEnum)value; }, 2, true),
        reader.CreateAttributeDeserializer<string>("MailIDs", delegate(string[] value) { _mailIDs = value; }, new string[]{}, true),
        reader.CreateAttributeDeserializer<Guid>("UniqueUserID", delegate(Guid value) { _uniqueUserID = value; }, Guid.Empty, true),
	      reader.CreateAttributeDeserializer<int>("MailDirection", delegate(int value) { _mailDirection = (MailDirectionEnum) (byte) value; }, (int) DEFAULT_MAILDIRECTION, true)
      );
    }
    #endregion

    #region Implementation of IQueryStringReadableObject

    /// <summary>
    /// Loads the object using a <see cref="QueryStringReader"/>.
    /// </summary>
    /// <param name="reader">The instance of the <see cref="QueryStringReader"/> to read the object from.</param>
    public void QueryStringDeserialize(QueryStringReader reader)
    {
      // The query value is Base64 text of UTF-8 JSON, and text that is not valid Base64 makes
      // Convert.FromBase64String throw FormatException. FromJSON returns a new instance rather
      // than filling this one, so its four fields are copied over.
      var json = Encoding.UTF8.GetString(Convert.FromBase64String(reader.ReadString("req", string.Empty)));
      var qpecar = JSONHelper.FromJSON<QuarantinePageControlEmailActionRequest>(json);
      
      _actionType = qpecar._actionType;
      _mailIDs = qpecar._mailIDs;
      _uniqueUserID = qpecar._uniqueUserID;
      _mailDirection = qpecar._mailDirection;
    }

    #endregion
  }
}
