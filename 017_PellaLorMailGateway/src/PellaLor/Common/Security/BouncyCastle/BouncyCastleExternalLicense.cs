namespace PellaLor.Common.Security.BouncyCastle
{
	/// <summary>
	/// We use Bouncy Castle.
	/// </summary>
	public struct BouncyCastleExternalLicense : Resources.IExternalLicense
	{
		#region IExternalLicense Members

		/// <summary>
		/// Gets  license text.
		/// </summary>
		public string LicenseText
		{
			// The string is rebuilt on each get; callers should not rely on getting the same
			// instance back each time.
			get
			{
				// Keep the "|BR|" token exactly as written, because it is part of the returned
				// license text.
				return "This product uses Bouncy Castle|BR|" +

					"Bouncy Castle is licensed under an adaptation of the MIT X11 License, " +
					"Copyright 2000 - 2011 The Legion Of The Bouncy Castle";
			}
		}
		#endregion
	}
}
