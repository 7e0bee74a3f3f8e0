/*
 * Maps quarantine unlock and browse URLs to page controls. RewriteUrl receives the index of a
 * pattern from UrlRewriteList together with that pattern's captured groups. It stores mail and
 * user IDs, or an encoded data value plus a token, in client cookie data. It then returns either a
 * control name or the result of LoginAssistant for the decoded user. The short QU forms are
 * decoded and passed to the d/h handling, and the stored token is what the unlock web method later
 * checks.
 */
using System;
using System.Web;

using PellaLor.Common.IO;
using PellaLor.Common.Net.Http;
using PellaLor.Common.Plugin.v1.Client.Web.Controls;
using PellaLor.Common.Policy.PolicyAction.Quarantine.Service.Security;
using PellaLor.Common.Security;
using PellaLor.Common.Web.Controls.ClientCookieData;
using PellaLor.Common.Web.Plugins.UrlRewrite;

namespace PellaLor.Common.Web.Plugins.PageControl.QuarantineUnlock
{
	#region QuarantineUrlRewriteConfig
	/// <summary>
	/// QuarantineUrlRewriteConfig provides url rewrite settings for Quarantine/Unlock/Browse.
	/// </summary>
	public struct QuarantineUrlRewriteConfig : IPluginUrlRewriteConfig
	{
		#region Public
		/// <summary>
		/// Gets a string array containing all the legal URL rewrite expressions. The order of the array's indexes has to fit the returned value of the rewriting 
		/// method, so that legal expression requires a higher index. In case a legal expression requires the same functionallity just a different 
		/// set of parameters the rewrite method should handle it instead of adding separate regex to the list.
		/// </summary>
		public string[] UrlRewriteList
		{
			get
			{
				// Indexes are the rewriteIndex values handled in RewriteUrl, so reordering breaks
				// the switch. The patterns are not anchored and overlap: 3 matches any URL that 2
				// matches, and 4 any URL that 1 matches. The longer forms therefore sit before the
				// shorter ones.
				return
					new string[] {
						@"Quarantine/Unlock.aspx\?m=(.*?)&u=(.*)" //QU/?m=[mailID]&u=[uniqueUserID]
						, @"Quarantine/Browse.aspx\?u=(.*)" //QB/?u=[uniqueUserID] - quarantine!
						, @"Quarantine/Unlock.aspx\?d=(.*?)&h=(.*)" //QU/?d=[data]&h=[hash]
						, @"Quarantine/Unlock.aspx\?d=(.*)" //QU/?d=[data]
						, @"Quarantine/Browse.aspx" //QB - quarantine!
						, @"QU.aspx\?d=(.*)" //QU.aspx?d=[data]
						, @"QU/\?d=(.*)" //QU/?d=[data]
					};
			}
		}

		/// <summary>
		/// Rewrites the provided URL based on the specific implementation using the given parameters.
		/// Note that the index for the according regex is provided too refer to the effected regex expression.
		/// </summary>
		/// <param name="clientDataManager">The client cookie data manager.</param>
		/// <param name="rewriteIndex">The index of the regex used to parse the URL. The index is equivalent to the returned index
		/// of the <see cref="UrlRewriteList"/> array elements.</param>
		/// <param name="parameters">Parameters resolved from the regex parsing the original URL. Due to the children index of the regex groups the parameters
		/// are sequential indexed starting with 0, which matches the first regex group which not necessarily is the first group.</param>
		public string RewriteUrl(ClientCookieDataManager clientDataManager, int rewriteIndex, params string[] parameters)
		{
			switch(rewriteIndex)
			{
				// QU/?m=[mailID]&u=[uniqueUserID]
				case 0:
					{
						clientDataManager.WriteString("_nQuarantineMailID", parameters[0], false);
						clientDataManager.WriteString("_nQuarantineUserID", parameters[1], false);
						// new Guid throws FormatException when the u value is not a GUID.
						return LoginAssistant.AssistLoginOfUser("QuarantineUnlock", new Guid(parameters[1]));
					}

				//QB/?u=[uniqueuserID] - quarantine!
				case 1:
					{
						clientDataManager.WriteString("_nQuarantineUserID", parameters[0], false);
						return LoginAssistant.AssistLoginOfUser("QuarantineUnlock", new Guid(parameters[0]));
					}

				//QU/?d=[data]&h=[hash]
				case 2:
					{
						// Get the bytes ...
						byte[] hexBytes = Conversion.ConvertHexToBytes(parameters[0]);
						// ... to retrieve ..
						byte[] byteArr = new byte[16];

						// ... the two guids
						Buffer.BlockCopy(hexBytes, 0, byteArr, 0, 16);
						// The hex data must decode to at least 32 bytes: bytes 0 to 15 form the
						// mail ID and bytes 16 to 31 the user ID. Fewer bytes make
						// Buffer.BlockCopy throw.
						Guid mailId = new Guid(byteArr);
						Buffer.BlockCopy(hexBytes, 16, byteArr, 0, 16);
						Guid userId = new Guid(byteArr);							
						
						// If we're supplied with a hash and the hash fits the calculated
						// we know we have a full formatted request, otherwise we have to
						// to issue a unlock request as we can't receive a validated hash
						if(parameters.Length == 2)
						{
							// supplied hash
							string cHash = parameters[1];
							// The login route is taken only when a non-empty hash is given and it
							// differs, ignoring case, from the SHA-256 hash of the decoded bytes.
							// A missing hash or a matching one falls through to the token route
							// below.
							if(!String.IsNullOrEmpty(cHash))
							{
								if(!Functions.StringCompareIgnoreCase(cHash, Hashing.SHA256Hash(hexBytes, 0, hexBytes.Length)))
								{
									// store guids into the request cache to identify
									// the request in the query string handler when the
									// request is handled after the login redirection.
									clientDataManager.WriteGuid("_nQuarantineUserID", userId, false);
									clientDataManager.WriteGuid("_nQuarantineMailID", mailId, false);
									return LoginAssistant.AssistLoginOfUser("QuarantineUnlock", userId);
								}
							}
						}

						// Supply the data as session to be fetched when the request
						// is handled. The data is validated afterwards
						clientDataManager.WriteString("_nQuarantineData", parameters[0], false);
						// The raw data and a token created from it are kept together. The unlock
						// web method accepts a request without login only when ValidateToken
						// confirms that the token belongs to that same data.
						clientDataManager.WriteString("_nQuarantineSec", UnauthenticatedValidator.CreateToken(parameters[0]), false);
						// Returns the control name directly, with no login redirection.
						return "QuarantineUnlock";
					}

				// QU/?d=[data]
				case 3:
					{
						// Get the bytes ...
						byte[] hexBytes = Conversion.ConvertHexToBytes(parameters[0]);
						// ... to retrieve ..
						byte[] byteArr = new byte[16];
						
						// ... the two guids
						Buffer.BlockCopy(hexBytes, 0, byteArr, 0, 16);
						Guid mailId = new Guid(byteArr);
						Buffer.BlockCopy(hexBytes, 16, byteArr, 0, 16);
						Guid userId = new Guid(byteArr);

						// store guids into the request cache to identify
						// the request in the query string handler when the
						// request is handled after the login redirection.
						clientDataManager.WriteGuid("_nQuarantineUserID", userId, false);
						clientDataManager.WriteGuid("_nQuarantineMailID", mailId, false);
						// A data value without a hash always goes through login for the decoded
						// user.
						return LoginAssistant.AssistLoginOfUser("QuarantineUnlock", userId);
					}

				//QB - quarantine!
				case 4:
					{
						// The plain browse URL carries no user ID and maps straight to the
						// quarantine control.
						return "Quarantine";
					}

				//QU.aspx?d=[data] or QU/?d=[data]
				case 5:
				case 6:
					{
						//Convert Base64 to HEX-Encoded String before parsing further
						parameters[0] = Conversion.ConvertToHexString(Convert.FromBase64String((HttpUtility.UrlDecode(parameters[0]))));
						string[] data = new string[2];

						// 64 characters are passed on as data only, which leads case 2 to the
						// token route. 128 characters split into 64 of data and 64 taken as the
						// hash. Any other length leaves data[0] null.
						switch (parameters[0].Length)
						{
							//MailID || UserID
							case 64:
								data[0] = parameters[0];
								break;
							//Combined MailID && UserID
							case 128:
								data[0] = parameters[0].Substring(0, 64);
								data[1] = parameters[0].Substring(64);
								break;
						}

						// Recursing with index 2 reuses its handling. data always has two entries,
						// so the hash check there runs, with data[1] null when no hash was
						// present.
						return RewriteUrl(clientDataManager, 2, data);
					}
			}
			// Indexes outside 0 to 6 produce an empty string.
			return string.Empty;
		}
		#endregion Public
	}
	#endregion QuarantineUnlockPluginUrlRewriteConfig
}
