namespace PellaLor.Enterprise.ConnectivityTest
{
	/// <summary>
	/// The texts the line's wizards share (their buttons), by id in the text resources' common section; the array holds
	/// the default of each id that the connectivity test asks for (4 to 7).
	/// </summary>
	internal sealed class CommonText
	{
		public const string TEXT_SECTION = "SEM_Common";

		public static readonly string[] TEXT =
			{
			null,			//0
			null,			//1
			null,			//2
			null,			//3
			"Cancel",		//4
			"Back",			//5
			"Next",			//6
			"Finish"		//7
			};

		private CommonText()
		{
		}
	}
}
