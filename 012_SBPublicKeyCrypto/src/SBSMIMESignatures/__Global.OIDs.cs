/*
 * Internal OID buffer constants for the S/MIME signatures unit, each converted from a string
 * literal to TBufferTypeConst when the class is initialized.
 */
using SBUtils;

namespace SBSMIMESignatures
{
	public partial class __Global
	{
		
		internal static TBufferTypeConst OID_DES_EDE3_CBC = (TBufferTypeConst)"";
		
		internal static TBufferTypeConst OID_RC2_CBC = (TBufferTypeConst)"";
		
		internal static TBufferTypeConst OID_CONTENT_TYPE = (TBufferTypeConst)"";
		
		internal static TBufferTypeConst OID_SIGNING_TIME = (TBufferTypeConst)"";
		
		internal static TBufferTypeConst OID_MESSAGE_DIGEST = (TBufferTypeConst)"";
		
		internal static TBufferTypeConst OID_SMIME_CAPABILITIES = (TBufferTypeConst)"";
		
		internal static TBufferTypeConst OID_DES_CBC = (TBufferTypeConst)"";
	}
}
