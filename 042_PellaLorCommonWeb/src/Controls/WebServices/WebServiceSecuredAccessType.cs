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
    }
}
