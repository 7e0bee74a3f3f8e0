/*
 * Defines an exception class that adds no members and only forwards a message, and optionally an
 * error code and a flag for inserting that code into the message, to the ESecureBlackboxError
 * constructors.
 */
namespace SBAlgorithmIdentifier
{
	using SBUtils;
	using SBASN1Tree;
	using SBASN1;
	using System.Runtime.InteropServices;

	#region Class EElAlgorithmIdentifierError

	public class EElAlgorithmIdentifierError : SBUtils.ESecureBlackboxError
	{
		#region Constructors and destructors

		public EElAlgorithmIdentifierError(string Message) : base(Message)
		{
		}

		public EElAlgorithmIdentifierError(string Message, int Code, [DefaultParameterValue(0)] int Fake) : base(Message, Code, Fake)
		{
		}

		public EElAlgorithmIdentifierError(string Message, int Code, bool InsertCodeToErrorMessage, [DefaultParameterValue(0)] int Fake) : base(Message, Code, InsertCodeToErrorMessage, Fake)
		{
		}
		#endregion
	}

	#endregion

}
