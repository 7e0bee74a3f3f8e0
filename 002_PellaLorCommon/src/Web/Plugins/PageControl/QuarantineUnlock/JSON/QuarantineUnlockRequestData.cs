using PellaLor.Common.IO.Serialization.JSON;

namespace PellaLor.Common.Web.Plugins.PageControl.QuarantineUnlock.JSON
{
	/// <summary>
	/// The request of the quarantine unlock page: either the data of a mail's unlock link (the mail's
	/// and user's IDs as hex) with the security token the page was given for it, or, for a signed-in
	/// user, the IDs of the mail and the user.
	/// </summary>
	public sealed class QuarantineUnlockRequestData : IJSONReadableObject
	{
		private string _data;
		private string _sec;
		private string _mailID;
		private string _userID;

		public string Data { get { return _data; } }
		public string Sec { get { return _sec; } }
		public string MailID { get { return _mailID; } }
		public string UserID { get { return _userID; } }

		public void JsonDeserialize(JsonReader reader)
		{
			reader.Deserialize
			(
				reader.CreateAttributeDeserializer<string>("Data", delegate(string value) { _data = value; }, null, true),
				reader.CreateAttributeDeserializer<string>("Sec", delegate(string value) { _sec = value; }, null, true),
				reader.CreateAttributeDeserializer<string>("MailID", delegate(string value) { _mailID = value; }, null, true),
				reader.CreateAttributeDeserializer<string>("UserID", delegate(string value) { _userID = value; }, null, true)
			);
		}
	}
}
