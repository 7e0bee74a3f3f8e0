namespace PellaLor.Enterprise.Administration.WebMethods {
    using PellaLor.Common.Web.WebMethods;

    /// <summary>
    /// Base class for web method request handler, dedicated to the Enterprise administration
    /// </summary>
    public abstract class EnterpriseWebMethodRequestHandler : WebMethodRequestHandler<EnterpriseWebMethodContext> {
    }
}
