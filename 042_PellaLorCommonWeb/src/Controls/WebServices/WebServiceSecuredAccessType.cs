namespace PellaLor.Common.Web.Controls.WebServices
{
    /// <summary>
    /// How a secured call is authenticated. The values are stored as a byte.
    /// </summary>
    public enum WebServiceSecuredAccessType : byte
	{
		None,
		Token,
		PKI,
		/// <summary>
		/// The name the Mail Gateway's web service security tool gives <see cref="PKI"/>.
		/// </summary>
		Pki = PKI,
    }
}
