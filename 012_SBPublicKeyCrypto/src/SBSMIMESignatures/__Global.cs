/*
 * Public integer result codes for a message digest error and a warning.
 */
namespace SBSMIMESignatures
{
	public partial class __Global
	{
		public const int SB_MESSAGE_ERROR_INVALID_MESSAGE_DIGEST = 8272;
		
		public const int SB_MESSAGE_WARNING_OMITTED_MESSAGE_DIGEST = 8273;
	}
}
