/*
 * Serializable byte codes passed to IProxyExchangeServer.Acknowledge.
 */
using System;

namespace PellaLor.Enterprise.MailServer
{
	/// <summary>
	/// Summary for ACKNOWLEDGE_STATE.
	/// </summary>
	[Serializable()]
	public enum ACKNOWLEDGE_STATE : byte
	{
		/// <summary>
		/// Even values say a check passed, and the next odd value says the same check needs action.
		/// </summary>
		CREDENTIALS_OK                              = 0,
		CREDENTIALS_UPDATE_NEEDED                   = 1,
		VERSION_CHECK_OK                            = 2,
		VERSION_CHECK_UPDATE_NEEDED                 = 3,
		INTEGRATION_CHECK_OK                        = 4,
		INTEGRATION_CHECK_INTEGRATION_STATE_NEEDED  = 5
	}
}
