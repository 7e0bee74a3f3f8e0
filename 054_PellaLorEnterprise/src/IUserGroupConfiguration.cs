using System.Data;
using PellaLor.Enterprise.MailServer;

using Alias = PellaLor.Enterprise.MailServer.POSTPROCESSING_ACTION;

namespace PellaLor.Enterprise
{
	/// <summary>
	/// Settings for one user group. Blocked-message handling is configured separately for normal,
	/// POP3 and mobile delivery, each with its own action and redirect mailbox.
	/// </summary>
	public interface IUserGroupConfiguration
	{
		DataSet GetPostProcessing();

		void SetPostProcessing(DataSet ds);

		/// <summary>
		/// The language ID from this user group that should be used for default
		/// language in translation.
		/// 
		/// Individual settings for a user/email update the default value.
		/// </summary>
		int DefaultLanguage
		{
			get; set;
		}

		/// <summary>
		/// The action that should be carried out when a user blocks a pMessage. Only informational for outbound set.
		/// </summary>
		Alias PostProcessingAction
		{
			get; set;
		}

		/// <summary>
		/// The action that should be carried out when a user blocks a pMessage using well-known POP3 protocol.
		/// </summary>
		Alias Pop3PostProcessingAction
		{
			get; set;
		}

		/// <summary>
		/// The action that should be carried out when a user blocks a pMessage using well-known WAP type mobile mail service.
		/// </summary>
		Alias MobilePostProcessingAction
		{
			get; set;
		}

		/// <summary>
		/// The mailbox that all blocked pMessages will be sent to.
		/// </summary>
		string PostProcessingRedirectMailboxUserID
		{
			get; set;
		}

		/// <summary>
		/// The subject of POP3 sink block notification emails.
		/// </summary>
		string Pop3PostProcessingSinkBlockSubject
		{
			get; set;
		}

		/// <summary>
		/// The redirect mailbox to be used when POSTPROCESSING_ACTION.adSINK_MESSAGE action mail is processed
		/// by POP3 server.
		/// </summary>
		string Pop3PostProcessingRedirectMailboxUserID
		{
			get; set;
		}

		/// <summary>
		/// The subject of notification emails.
		/// </summary>
		string MobilePostProcessingSinkBlockSubject
		{
			get; set;
		}

		/// <summary>
		/// The mailbox that all blocked pMessages will be sent to.
		/// </summary>
		string MobilePostProcessingRedirectMailboxUserID
		{
			get; set;
		}

		/// <summary>
		/// Gets all filter configurations currently in the database.
		/// </summary> 
		DataSet GetFilterConfiguration(string MODULE_GUID);

		
		/// <summary>
		/// The one-argument overload above takes no shallow flag, so callers who want to choose
		/// must use this one.
		/// </summary>
		DataSet GetFilterConfiguration(string MODULE_GUID, bool shallow);


		/// <summary>
		/// Updates the filter configurtion with the specified settings.
		/// </summary>
		void SetFilterConfiguration(string MODULE_GUID, DataSet ds);

        byte[] GetSEMToolbarImage();

		/// <summary>
		/// Base64 text grows to 4 characters for every 3 bytes, so a 3000-byte image becomes 4000
		/// characters.
		/// </summary>
		string GetSEMToolbarImageBase64();
        
        void SetSEMToolbarImage(byte[] data);


        string ToolbarImageUrl
        {
            get;
            set;
        }

        string ToolbarMessage
        {
            get;
            set;
        }

        string ToolbarMessageUrl
        {
            get;
            set;
        }

        /// <summary>
        /// MoneySaveRatio is a float, so amounts derived from it carry binary rounding; round them
        /// before showing them.
        /// </summary>
        float MoneySaveRatio
        {
            get; set;
        }

        string MoneySavedCurrencySymbol
        {
            get; set;
        }
	}
}
