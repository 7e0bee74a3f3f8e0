/*
 * Extends the grid data request with the owning user's ID and the mail direction. Both are read
 * either from plain request values or from JSON. Either route leaves Guid.Empty and the incoming
 * direction when a value is absent.
 */
using System;

using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Web.Controls.Datagrid.JSON;

namespace PellaLor.Common.Web.Plugins.PageControl.Quarantine.JSON
{
  /// <summary>
  /// Represents a quarantine page control grid data request.
  /// </summary>
  public sealed class QuarantinePageControlGridDataRequest : DataGridDataRequest
  {
	  #region Constants
	  private const MailDirectionEnum DEFAULT_MAILDIRECTION = MailDirectionEnum.Incomming;
	  #endregion

	  #region Fields
	  private System.Guid _uniqueUserID;
	  /// <summary>
	  /// Initialized so that a request which never carries MailDirection still reports incoming.
	  /// </summary>
	  private MailDirectionEnum _mailDirection = DEFAULT_MAILDIRECTION;
	  #endregion

    #region Internals
    //This properties should not be publicly exposed

    internal System.Guid UniqueUserID { get { return _uniqueUserID; } set { _uniqueUserID = value; } }
	  internal MailDirectionEnum MailDirection { get { return _mailDirection; } }
    #endregion
    
	  #region Overrides of DataGridDataRequest
    
    /// <summary>
	  /// Performs method in which the inheriting class has to deserialize the instance from
	  /// the <see cref="context"/> provided value.
	  /// </summary>
	  protected override void WebDeserialize(RequestHandlerContext context)
	  {
		  // The base reads its own fields first; this override then adds the two quarantine
		  // values.
		  base.WebDeserialize(context);

		  _uniqueUserID = context.GetRequestValue("UniqueUserID", Guid.Empty);
	    // The int is narrowed through byte before the enum cast, so values above 255 wrap; for
	    // example, 258 becomes 2.
	    _mailDirection = (MailDirectionEnum) (byte) context.GetRequestValue("MailDirection", (int) DEFAULT_MAILDIRECTION);
	  }

	  /// <summary>
	  /// Gets the attribute deserializers for the JSON object.
	  /// </summary>
	  protected override JsonAttributeDeserializer[] GetAttributeDeserializers(JsonReader reader)
	  {
		  // These are the JSON counterpart of WebDeserialize and use the same names and defaults,
		  // so both routes give the same result for the same input.
		  return
			  new JsonAttributeDeserializer[]
			    {
				    reader.CreateAttributeDeserializer<Guid>("UniqueUserID", delegate(Guid value) { _uniqueUserID = value; }, Guid.Empty, true),
				    reader.CreateAttributeDeserializer<int>("MailDirection", delegate(int value) { _mailDirection = (MailDirectionEnum)(byte) value; }, (int) DEFAULT_MAILDIRECTION, true)
			    };
	  }

	  #endregion
  }
}
